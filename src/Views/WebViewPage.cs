/*
 * Content page whose layout comes from its XAML, loaded by InitializeComponent in the constructor.
 */
using CalvoLia.Custom;
using Prism.Mvvm;
using Xamarin.Forms;

namespace CalvoLia.Views
{
    public partial class WebViewPage : ContentPage
    {
        public WebViewPage()
        {
            InitializeComponent();
        }

    }
}
