/*
 * Code-behind for a login content page whose XAML is compiled at build time; the constructor only
 * loads that markup.
 */
using CalvoLia.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvoLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            InitializeComponent();
        }
    }
}
