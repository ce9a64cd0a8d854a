using Prism;
using Prism.Logging;
using Prism.Modularity;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvoLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfficePage : ContentPage
    {
        public OfficePage()
        {
			// Must run first: it builds the XAML tree whose bindings read icono, nombreArchivo and
			// EnviarCommand.
			InitializeComponent();
        }  
    }

    /// <summary>
    /// Declares no members of its own; any PDF-specific display must come from platform renderers
    /// registered for this type.
    /// </summary>
    public class PdfWebView : WebView
    {
        public PdfWebView() : base()
        {
        }
    }
}
