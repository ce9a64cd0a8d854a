/*
 * Builds the page from its XAML markup and passes any failure during loading back to the caller.
 */
using Xamarin.Forms.Xaml;
using CalvoLia.Resx;

namespace CalvoLia.Views
{
    public partial class EnviarPage
    {
        public EnviarPage()
        {
            try
            {
                // Creates the controls declared in the XAML, so named elements exist only after
                // this call.
                InitializeComponent();
            }
            catch (System.Exception e)
            {

                throw e;
            }
        }
    }
}
