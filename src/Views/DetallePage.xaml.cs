/*
 * Code-behind whose constructor builds the page from its compiled XAML markup.
 */
using Xamarin.Forms.Xaml;

namespace CalvoLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DetallePage
    {
        public DetallePage()
        {
            InitializeComponent();
        }
    }
}
