/*
 * Starts a Prism app on the Unity container, registers each page with its view model for
 * navigation, opens the QR login page first, and sends a document shared into the app to a page
 * chosen by its extension. Both sharing entry points pass the same three navigation parameters,
 * "nombreArchivo", "streamArchivo" and "extension", so the target pages' view models must read
 * those keys. The leading slash in "/OfficePage" and "/EnviarPage" makes the navigation absolute,
 * so it replaces the current stack instead of pushing onto it.
 */
using System;
using CalvoLia.Resx;
using CalvoLia.Services;
using CalvoLia.ViewModels;
using CalvoLia.Views;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Unity;
using Xamarin.Forms.Xaml;
using System.IO;
using Xamarin.Forms;

namespace CalvoLia
{
    public partial class App : PrismApplication
    {
        public App(IPlatformInitializer platformInitializer) : base(platformInitializer)
        {
            // Unspecified lets the app follow the device's light or dark setting instead of
            // forcing one.
            Application.Current.UserAppTheme = OSAppTheme.Unspecified;
        }

        protected override async void OnInitialized()
        {
            InitializeComponent();

            // The page name must match one of the RegisterForNavigation entries below, or
            // navigation fails.
            await NavigationService.NavigateAsync("QrLoginPage");
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // These two pages are registered without an explicit view model type, unlike the ones
            // that follow.
            containerRegistry.RegisterForNavigation<NavPage>();
            containerRegistry.RegisterForNavigation<TabsPage>();
            containerRegistry.RegisterForNavigation<ImprimirPage, ImprimirPageViewModel>();
            containerRegistry.RegisterForNavigation<EnviarPage, EnviarPageViewModel>();
            containerRegistry.RegisterForNavigation<QrLoginPage, QrLoginViewModel>();
            containerRegistry.RegisterForNavigation<LoginPage, LoginViewModel>();
            containerRegistry.RegisterForNavigation<WebViewPage, WebViewViewModel>();
            containerRegistry.RegisterForNavigation<AjustesPage, AjustesPageViewModel>();
            containerRegistry.RegisterForNavigation<DetallePage, DetallePageViewModel>();
            containerRegistry.RegisterForNavigation<DesbloquearPage, DesbloquearPageViewModel>();
            containerRegistry.RegisterForNavigation<OfficePage, OfficePageViewModel>();
        }

        /// <summary>
        /// Routes a shared document by extension. Anything other than ".pdf", in any case, goes to
        /// the Office page.
        /// </summary>
        public async void sendArchivo(Stream sArchivo, string extension){
            NavigationParameters navigationParams = new NavigationParameters();
            navigationParams.Add("nombreArchivo", AppResources.DocCompartido);
            navigationParams.Add("streamArchivo", sArchivo);
            navigationParams.Add("extension", extension);
            // A null extension gives null here, which differs from ".pdf", so it also goes to the
            // Office page.
            if(extension?.ToLowerInvariant()!=".pdf")
                await NavigationService.NavigateAsync("/OfficePage", navigationParams);
            else 
                await NavigationService.NavigateAsync("/EnviarPage", navigationParams);
            
        }

        
        public void SendiosArchivo(string url, string extension){
            // The stream is opened here and travels in the navigation parameters; this method
            // never closes it.
            Stream sArchivo = new FileStream(url,FileMode.Open,FileAccess.Read);
            NavigationParameters navigationParams = new NavigationParameters();
            sArchivo.Seek(0, SeekOrigin.Begin);
            navigationParams.Add("nombreArchivo", AppResources.DocCompartido);
            navigationParams.Add("streamArchivo", sArchivo);
            navigationParams.Add("extension", extension);
            if(extension?.ToLowerInvariant()!=".pdf"){
                // Navigation is posted to the UI thread, so this method returns before the page
                // opens and can be called from a background thread.
                Device.BeginInvokeOnMainThread(async() => {
                    await NavigationService.NavigateAsync("/OfficePage", navigationParams);
                });
            }else{
                 Device.BeginInvokeOnMainThread(async() => {
                      await NavigationService.NavigateAsync("/EnviarPage", navigationParams);
                 });
            }
           
            
        }

    }
}
