/*
 * Xamarin.Forms page displaying its XAML-declared layout.
 */
using Xamarin.Forms;

namespace CalvoLia
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            // Named XAML elements are null before this call.
            InitializeComponent();
        }
    }
}
