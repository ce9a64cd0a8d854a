using System.ComponentModel;
using Xamarin.Forms;

namespace CalvoLia.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [DesignTimeVisible(false)]
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            // Loading the XAML triggers Prism's AutowireViewModel, which sets BindingContext by
            // naming convention.
            InitializeComponent();
        }
    }
}
