/*
 * Code-behind for a navigation page with build-time compiled XAML; constructing it only loads the
 * markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvoLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavPage : NavigationPage
    {
        public NavPage()
        {
            InitializeComponent();
        }


    }
}
