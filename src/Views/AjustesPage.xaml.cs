/*
 * A Xamarin.Forms page with no logic of its own; its layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvoLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AjustesPage : ContentPage
    {
        public AjustesPage()
        {
            // Builds the controls declared in the XAML; without it the page shows nothing.
            InitializeComponent();
        }
    }
}
