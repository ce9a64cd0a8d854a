using CalvoLia.Modelos;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvoLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AjustesPage : ContentPage
    {
        /// <summary>
        /// Binds to its view model by ViewModelLocator autowiring in the XAML, not here.
        /// </summary>
        public AjustesPage ()
        {
            // Must run first; it builds the controls and bindings declared in XAML.
            InitializeComponent ();
        }
    }
}
