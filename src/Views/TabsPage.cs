/*
 * Tabbed page whose layout comes from XAML compiled at build time, loaded when the constructor
 * runs InitializeComponent.
 */
using CalvoLia.Custom;
using CalvoLia.Resx;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvoLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TabsPage : TabbedPage
    {
        public TabsPage()
        {
            InitializeComponent();
        }

    }
}
