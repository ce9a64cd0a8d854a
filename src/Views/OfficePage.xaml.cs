/*
 * Pairs a page that only loads its compiled XAML with a web view whose bindable string Uri, once
 * changed, is copied into Source, so binding an address loads it.
 */
using Prism;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvoLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfficePage : ContentPage
    {
        public OfficePage()
        {
			// Builds the controls declared in the XAML.
			InitializeComponent();
        }  
    }
}

namespace CalvoLia.Custom
{
    /// <summary>
    /// A web view whose address is bound through Uri; setting it shows that address.
    /// </summary>
    public class CustomWebView : WebView
    {
        /// <summary>
        /// The callback runs only when the value changes, and the string becomes a web source
        /// through its implicit conversion.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri), typeof(string),
            typeof(CustomWebView), propertyChanged: (bindable, oldValue, newValue) =>
                ((CustomWebView)bindable).Source = (string)newValue);

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }

        public CustomWebView() : base()
        {
        }
    }
}
