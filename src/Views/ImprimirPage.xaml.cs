/*
 * Xamarin.Forms page whose context-action handler shows an alert naming the tapped menu item's
 * command parameter; it also exposes a FileResult field for others to set.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;


using Prism.Unity;

namespace CalvoLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImprimirPage : ContentPage
    {
        public  FileResult fResult;

        public ImprimirPage()
        {
            InitializeComponent();
        }

        public void OnBorrar(object sender, EventArgs e)
        {
            // The cast throws if the handler is wired to anything but a MenuItem.
            var mi = ((MenuItem)sender);
            DisplayAlert("Delete Context Action:", mi.CommandParameter + " delete context action", "OK");
        }
     }
}
