/*
 * Code-behind for a Xamarin.Forms page. Its constructor only loads the page's XAML-compiled
 * layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvoLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DesbloquearPage : ContentPage
    {
        public DesbloquearPage()
        {
            InitializeComponent();
        }
    }
}
