/*
 * Scans a QR code with the device camera and sends the last path segment of the scanned URL to the
 * unlock endpoint, along with the stored token and domain. It then reports the reply with a short
 * loading spinner, a toast or an alert. The constructor reads the token and the user index from
 * preferences once. PostDesbloquearCommand wraps PostDesbloquear, and DesbloquearCommand just runs
 * that command. Each rejected step returns before any request is made: no camera permission, an
 * empty scan, a code that is not a web URL, or a scanner exception. So the server only receives a
 * code taken from an http or https URL.
 */
using Acr.UserDialogs;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using CalvoLia.Models;
using Prism.Mvvm;
using System.Windows.Input;
using CalvoLia.Resx;
using ZXing;
using ZXing.Net.Mobile;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using ZXing.QrCode;
using ZXing.QrCode.Internal;
using ZXing.PDF417.Internal;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Essentials;
using ImageSource = Xamarin.Forms.ImageSource;
using FormsApplication = Xamarin.Forms.Application;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace CalvoLia.ViewModels
{
    public class DesbloquearPageViewModel : BaseViewModel, IActiveAware
    {
        private readonly INavigationService _navigationService;
        private CalvoLia.Models.ConfiguracionGeneral _ConfigGeneral;
        private string _title;
        private string _nombreArchivo;
        private string _jwt;
        private string _llave;
        private string _idTrabajo;
        private long _indice;
        private long? _indiceTrabajo;
        private int _paginas;
        private bool _isActive;
        public ICommand PostDesbloquearCommand { get; set; }
        public DelegateCommand DesbloquearCommand { get; }
        public CalvoLia.Models.ConfiguracionGeneral ConfigGeneral
        {
            get { return _ConfigGeneral; }
            set { SetProperty(ref _ConfigGeneral, value); }
        }
        public string Title
        {
            get { return _title; }
            set { SetProperty(ref _title, value); }
        }
        public string nombreArchivo
        {
            get { return _nombreArchivo; }
            set { SetProperty(ref _nombreArchivo, value); }
        }
        public string jwt
        {
            get { return _jwt; }
            set { SetProperty(ref _jwt, value); }
        }
        public string llave
        {
            get { return _llave; }
            set { SetProperty(ref _llave, value); }
        }
        public string idTrabajo
        {
            get { return _idTrabajo; }
            set { SetProperty(ref _idTrabajo, value); }
        }
        public long indice
        {
            get { return _indice; }
            set { SetProperty(ref _indice, value); }
        }
        public long? indiceTrabajo
        {
            get { return _indiceTrabajo; }
            set { SetProperty(ref _indiceTrabajo, value); }
        }
        public int paginas
        {
            get { return _paginas; }
            set { SetProperty(ref _paginas, value); }
        }
        public event System.EventHandler IsActiveChanged;
        public bool IsActive
        {
            get { return _isActive; }
            // SetProperty calls RaiseIsActiveChanged only when the value actually changes, so
            // setting the same IsActive value twice raises IsActiveChanged once.
            set { SetProperty(ref _isActive, value, RaiseIsActiveChanged); }
        }
        protected virtual void RaiseIsActiveChanged() => IsActiveChanged?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// The loading spinner and toasts come from this shared instance, while alerts go through
        /// the main page's DisplayAlert instead.
        /// </summary>
        IUserDialogs _userDialogs = UserDialogs.Instance;
        public DesbloquearPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            // nombreArchivo has not been set yet at this point, so Title starts out null.
            Title = nombreArchivo;
            // The scan and request run inside RunSafe; Desbloquear reaches this same path through
            // Execute. A tap while an unlock is running starts no second scan.
            PostDesbloquearCommand = new Command(async () => { if (!IsBusy) await RunSafe(PostDesbloquear()); });
            DesbloquearCommand = new DelegateCommand(Desbloquear);
            // The token is read once here, so a token stored later is not picked up by this
            // instance.
            jwt = Utilidades.ObtenerToken();
            // Falls back to 1 when "indiceUsuario" has never been stored.
            indice = Preferences.Get("indiceUsuario", 1L);
        }

        /// <summary>
        /// Runs permission, scan, code check and request in that order, and each of the first three
        /// can end the method early after showing its own message.
        /// </summary>
        public async Task PostDesbloquear()
        {
            // Without a granted camera permission the scanner is never opened.
            PermissionStatus status = await Permissions.RequestAsync<Permissions.Camera>();
            if (status != PermissionStatus.Granted)
            {
                await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.AvisoPermisoCámara, AppResources.Ok);
                return;
            }
            string qr = "";
            try
            {
                var qrScanner = DependencyService.Get<CalvoLia.Services.IQrScanningService>();
                // The try covers only resolving the scanner and scanning; the HTTP request further
                // down is outside it.
                string result = await qrScanner.ScanAsync();
                // A null or empty scan result ends the method silently, with no alert.
                if (result != null && result != "")
                {
                    Uri uriResult;
                    bool esURL = Uri.TryCreate(result, UriKind.Absolute, out uriResult)
                                  && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                    if (esURL)
                    {                      
                            qr = uriResult.Segments[uriResult.Segments.Length - 1];                      
                    }
                    else
                    {
                        await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.CodigoNoValido, AppResources.Ok);
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            catch (Exception e)
            {
                await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ErrorSolicitud, AppResources.Ok);
                // The alert is the only message, and nothing is sent.
                System.Console.WriteLine(e.Message);
                return;
            }
            
            // Reached only with a qr taken from a valid URL; the domain object and token are
            // passed as they are.
            HttpResponseMessage response = await ApiManager.PostDesbloquear(qr, Utilidades.ObtenerDominio(), jwt);
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                // Deserialization runs on the thread pool, and the flag checks continue once it
                // completes.
                var respuesta = await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<PanelDesbloqueado>(content);
                });                
                // The flags are tested in this order and only the first true one is reported; a
                // reply with none of them set shows nothing at all.
                if (respuesta.panelDesbloqueado){
                    // Success shows only a one-second spinner, and the page stays where it is.
                    _userDialogs.ShowLoading(AppResources.EnProceso);
                    await Task.Delay(1000);
                    _userDialogs.HideLoading();                    
                }else if (respuesta.errorDesbloqueo){
                    _userDialogs.Toast(AppResources.ErrorSolicitud, TimeSpan.FromSeconds(3));                    
                }else if (respuesta.noExiste){
                    await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoExisteDispositivo + AppResources.ContactarAdmin, AppResources.Ok);
                }else if (respuesta.accesoDenegado){
                    await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.AccesoDenegado + AppResources.ContactarAdmin, AppResources.Ok);
                }
            }
            else
            {
                // Any non-success status gets the same generic alert, whatever the status code.
                await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.ErrorSolicitud, AppResources.Ok);
                System.Console.WriteLine(AppResources.Error);
            }
        }
        public void Desbloquear()
        {
            PostDesbloquearCommand.Execute(null);            
        }
        /// <summary>
        /// This is async void, so the caller does not wait for the navigation and receives none of
        /// its exceptions. The leading "/" makes the URI absolute, which replaces the navigation
        /// stack with NavPage and TabsPage.
        /// </summary>
        public async void OnNavigatedFrom(INavigationParameters parameters)
        {
            await _navigationService.NavigateAsync("/NavPage/TabsPage");
        }
        public void OnNavigatedTo(INavigationParameters parameters)
        {

        }
    }
}
