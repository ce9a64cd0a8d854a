/*
 * Shows one print job's details and preview, and lets the user print it by scanning a QR code or
 * delete it, with a copy counter. OnNavigatedTo reads the job index, name, colour flag and size
 * from the navigation parameters. It then starts the preview load, resets the counter to 1 and
 * formats the size. Printing and deleting post a single-job Impresion with the stored token and
 * domain, and return to the tab root on any success status. A preview reply marked as a cancelled
 * session clears "autorizado" and goes to the login page.
 */
using Acr.UserDialogs;
using Prism.AppModel;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using FormsApplication = Xamarin.Forms.Application;
using IDialogs = Acr.UserDialogs.IUserDialogs;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using ImageSource = Xamarin.Forms.ImageSource;
using System.Windows.Input;
using CalvoLia.Models;
using CalvoLia.Resx;
using Newtonsoft.Json;
using ZXing.Net.Mobile.Forms;
using ZXing.QrCode;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace CalvoLia.ViewModels
{
    public class DetallePageViewModel : BaseViewModel, INavigationAware, INavigatedAware, IPageLifecycleAware
    {
        private readonly INavigationService _navigationService;
        public Stream sPdf;
        public Stream sPdf2;
        private CalvoLia.Models.ConfiguracionGeneral _ConfigGeneral;
        private ImageSource _ImgSource;
        private bool _mostrarCargando;
        private string _title;
        private string _nombreArchivo;
        private string _jwt;
        private string _llave;
        private string _idTrabajo;
        private long _indice;
        private long? _indiceTrabajo;
        private int _paginas;
        private string _idCifrado;
        private bool _menosCopias;
        private bool _masCopias;
        private int _nCopias;
        private string _nombreTrabajo;
        private bool _convertirBN;
        private bool _esColor;
        /// <summary>
        /// Size in bytes as received in the "tamTrabajo" parameter; the tamTrabajo property holds
        /// its formatted text.
        /// </summary>
        private int _tamArchivo;
        private string _tamTrabajo;
        public ICommand GetVistaCommand { get; set; }
        public ICommand PostImprimirCommand { get; set; }
        public ICommand PostEliminarCommand { get; set; }
        public DelegateCommand ImprimirCommand { get; }
        public DelegateCommand EliminarCommand { get; }
        public DelegateCommand MenosCopiasCommand { get; }
        public DelegateCommand MasCopiasCommand { get; }
        public DelegateCommand CambioCopiasCommand { get; }
        public CalvoLia.Models.ConfiguracionGeneral ConfigGeneral
        {
            get { return _ConfigGeneral; }
            set { SetProperty(ref _ConfigGeneral, value); }
        }
        public ImageSource ImgSource
        {
            get { return _ImgSource; }
            set { SetProperty(ref _ImgSource, value); }
        }
        public bool mostrarCargando
        {
            get { return _mostrarCargando; }
            set { SetProperty(ref _mostrarCargando, value); }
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
        public string idCifrado
        {
            get { return _idCifrado; }
            set { SetProperty(ref _idCifrado, value); }
        }
        public bool menosCopias
        {
            get { return _menosCopias; }
            set { SetProperty(ref _menosCopias, value); }
        }
        public bool masCopias
        {
            get { return _masCopias; }
            set { SetProperty(ref _masCopias, value); }
        }
        public int nCopias
        {
            get { return _nCopias; }
            set { SetProperty(ref _nCopias, value); }
        }
        public string nombreTrabajo
        {
            get { return _nombreTrabajo; }
            set { SetProperty(ref _nombreTrabajo, value); }
        }
        public bool convertirBN
        {
            get { return _convertirBN; }
            set { SetProperty(ref _convertirBN, value); }
        }
        public bool esColor
        {
            get { return _esColor; }
            set { SetProperty(ref _esColor, value); }
        }
        public int tamArchivo
        {
            get { return _tamArchivo; }
            set { SetProperty(ref _tamArchivo, value); }
        }
        public string tamTrabajo
        {
            get { return _tamTrabajo; }
            set { SetProperty(ref _tamTrabajo, value); }
        }
        IUserDialogs _userDialogs = UserDialogs.Instance;
        public DetallePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            // nombreArchivo is still null here, so Title starts null.
            Title = nombreArchivo;            
            GetVistaCommand = new Command(async () => { await RunSafe(GetVista()); });
            PostImprimirCommand = new Command(async () => { await RunSafe(PostImprimir()); });
            PostEliminarCommand = new Command(async () => { await RunSafe(PostEliminar()); });
            MenosCopiasCommand = new DelegateCommand(ReducirCopias);
            MasCopiasCommand = new DelegateCommand(AumentarCopias);
            CambioCopiasCommand = new DelegateCommand(CambioCopias);
            EliminarCommand = new DelegateCommand(Eliminar);
            ImprimirCommand = new DelegateCommand(Imprimir);
            jwt = Utilidades.ObtenerToken();
            // Read once here, then compared in PostImprimir with the id built from the scanned
            // URL.
            idCifrado = Preferences.Get("idCifrado", "");
            mostrarCargando = false;

        }
        
        /// <summary>
        /// Precondition: indiceTrabajo must be set, because the cast in the request call throws on
        /// null. On the paths that reach an alert or the end, mostrarCargando is cleared.
        /// </summary>
        public async Task GetVista(){           
            mostrarCargando = true;
            // The long? job index is cast to int for the preview call.
            HttpResponseMessage response = await ApiManager.GetVPrevia((int)indiceTrabajo, Utilidades.ObtenerDominio(), jwt);
            if (response.IsSuccessStatusCode){
                var content = await response.Content.ReadAsStringAsync();
                var respuesta = await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<VistaPreviaObtenido>(content);
                });
                // After the session is closed, nothing else of the reply is shown.
                if (respuesta.sesionCancelada)
                {
                    // CerrarSesion is async void, so its navigation is not awaited before the
                    // return.
                    CerrarSesion();
                    return;
                }
                if (respuesta.obtenido){
                    // The lambda returns a new stream on every call, so the image source can read
                    // the preview again.
                    ImgSource = ImageSource.FromStream(() => new MemoryStream(respuesta.datosVista));
                }else{
                    // Cleared before the alert, so the loading indicator is not shown behind it.
                    mostrarCargando = false;
                    await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.NoVistaPrevia, AppResources.Ok);
                    System.Console.WriteLine(AppResources.Error);
                }
            }
            else
            {
                mostrarCargando = false;
                await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.NoVistaPrevia, AppResources.Ok);
                System.Console.WriteLine(AppResources.Error);
            }
            // On a successful preview the flag is cleared only here, after ImgSource is set.
            mostrarCargando = false;
        }
        public void Imprimir()
        {
            PostImprimirCommand.Execute(null);
        }

        /// <summary>
        /// Uses the same permission and scan steps as the unlock flow, plus a check that two path
        /// segments of the code match idCifrado. Only then is the job posted with the chosen
        /// copies, black-and-white and duplex settings.
        /// </summary>
        public async Task PostImprimir()
        {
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
                string result = await qrScanner.ScanAsync();
                // A null or empty scan result ends the method silently.
                if (result != null && result != "")
                {                   
                    Uri uriResult;
                    bool esURL = Uri.TryCreate(result, UriKind.Absolute, out uriResult)
                                  && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                    if (esURL)
                    {                      
                        qr = uriResult.Segments[uriResult.Segments.Length - 1];
                        string qrIdCifrado = uriResult.Segments[uriResult.Segments.Length - 2] + uriResult.Segments[uriResult.Segments.Length - 3];
                        // On a mismatch no print request is sent.
                        if (qrIdCifrado != idCifrado)
                        {
                            await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.IdDiferente, AppResources.Ok);
                            return;
                        }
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
                // Unlike the unlock flow, the exception's own message is shown here.
                await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Error, e.Message, AppResources.Ok);
                return;
            }

            // The list holds one job only, and the cast throws if indiceTrabajo is null.
            List<long> trabajos = new List<long>();
            trabajos.Add((long)indiceTrabajo);                        
            // Duplex is requested unless "permisoSimplex" is stored as true, and the cost centre
            // and subject are fixed at 0.
            Impresion impresion = new Impresion()
            {
                qr = qr,
                trabajos = trabajos,
                convertirBN = convertirBN,
                convertirDuplex = !(Preferences.Get("permisoSimplex", false)),
                copias = nCopias,
                indiceCentroCosto = 0,
                indiceAsunto = 0,
                dominio = Utilidades.ObtenerDominio().Id
            };
            HttpResponseMessage response = await ApiManager.PostImprimir(impresion, jwt);
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                var respuesta = await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<TrabajosImpresos>(content);
                });
                // The flags are checked in this order, and only the first true one is reported.
                if (respuesta.impresionCompletada){
                    _userDialogs.ShowLoading(AppResources.Imprimiendo);
                    // Shows a two-second spinner after a completed print.
                    await Task.Delay(2000);
                    _userDialogs.HideLoading();
                }else if (respuesta.errorImpresion){                    
                    // This alert is awaited, so navigation waits until it is dismissed; the toast
                    // below does not hold navigation up.
                    await _userDialogs.AlertAsync(AppResources.NoImprimir, AppResources.Error, AppResources.Aceptar);
                }
                else if (respuesta.noExiste){                    
                    _userDialogs.Toast(AppResources.NoExiste, TimeSpan.FromSeconds(3));
                }
                // Runs on every success status, whichever flag was set, or even if none was.
                await _navigationService.NavigateAsync("/NavPage/TabsPage");
            }
            else
            {
                // A failed status leaves the user on this page.
                await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.NoImprimir, AppResources.Ok);
                System.Console.WriteLine(AppResources.Error);
            }

        }
        /// <summary>
        /// This is async void, so callers continue without waiting. It clears "autorizado", and the
        /// absolute "/QrLoginPage" URI replaces the navigation stack with the login page.
        /// </summary>
        public async void CerrarSesion()
        {
            Preferences.Set("autorizado", false);
            await _navigationService.NavigateAsync("/QrLoginPage");
        }
        public void Eliminar()
        {
            PostEliminarCommand.Execute(null);            
        }
        public async Task PostEliminar()
        {
            // Shown with a null title; declining ends the method with no request.
            bool confirmarEliminacion = await _userDialogs.ConfirmAsync(AppResources.ConfirmarEliminar, null, AppResources.Eliminar, AppResources.Cancelar);
            if (!confirmarEliminacion)
            {
                return;
            }
            List<long> trabajos = new List<long>();
            trabajos.Add((long)indiceTrabajo);
            // Only the job list and domain are set, and the other members keep their defaults.
            Impresion impresion = new Impresion()
            {
                trabajos = trabajos,
                dominio = Utilidades.ObtenerDominio().Id
            };
            HttpResponseMessage response = await ApiManager.PostEliminar(impresion, jwt);
            if (response.IsSuccessStatusCode)
            {
                var content = await response.Content.ReadAsStringAsync();
                var respuesta = await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<TrabajosEliminados>(content);
                });
                if (respuesta.tareaCompletada){
                    _userDialogs.Toast(AppResources.Eliminado, TimeSpan.FromSeconds(3));
                }else if (respuesta.errorTarea){                    
                    _userDialogs.Toast(AppResources.NoEliminar, TimeSpan.FromSeconds(3));
                }
                // Navigates back on any success status, after showing the toast without waiting
                // for it.
                await _navigationService.NavigateAsync("/NavPage/TabsPage");
            }
            else
            {
                await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.NoEliminar, AppResources.Ok);
                System.Console.WriteLine(AppResources.Error);
            }
        }
        /// <summary>
        /// Decrements without a lower bound of its own, and menosCopias turns false once the count
        /// reaches 1. For example, 2 gives 1 with menosCopias false and masCopias true.
        /// </summary>
        private void ReducirCopias()
        {
            nCopias--;
            if (nCopias <= 1)
            {
                menosCopias = false;
            }
            // Any count up to 99999 re-enables increasing, so going from 100000 down to 99999
            // turns masCopias back on.
            if (nCopias <= 99999)
            {
                masCopias = true;
            }                                   
        }
        /// <summary>
        /// For example, 1 gives 2 and sets menosCopias true, while 99999 gives 100000 and sets
        /// masCopias false. That matches the upper limit CambioCopias clamps to.
        /// </summary>
        private void AumentarCopias()
        {
            nCopias++;
            if (nCopias > 1)
            {
                menosCopias = true;
            }
            if (nCopias > 99999)
            {
                masCopias = false;
            }
        }
        /// <summary>
        /// Called after the count is typed in; it clamps to the range 1..100000 and sets both
        /// buttons. For example, 0 or 1 gives 1 with decrease disabled.
        /// </summary>
        private void CambioCopias(){
            if (nCopias < 1)
            {
                nCopias = 1;
                menosCopias = false;
            }else{
                menosCopias = nCopias > 1;
            }
            if (nCopias > 100000){
                nCopias = 100000;
                masCopias = false;
            }else{
                // Exactly 100000 also disables increasing, without changing the value.
                masCopias = nCopias < 100000;
            }            
        }
        
        /// <summary>
        /// This is async void. It shows the message, waits for it to be dismissed, then navigates
        /// to the given page URI.
        /// </summary>
        public async void NavMensaje(string mensaje, string pagina)
        {
            await FormsApplication.Current.MainPage.DisplayAlert(AppResources.Aviso, mensaje , AppResources.Ok);
            await _navigationService.NavigateAsync(pagina);
        }

        public void OnAppearing()
        {
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // "as long?" yields null when the stored value is not a boxed long, such as a boxed
            // int. In that case the later casts of indiceTrabajo throw.
            indiceTrabajo = parameters["indiceTrabajo"] as long?;
            nombreTrabajo = parameters["nombreTrabajo"] as string;
            esColor = parameters.GetValue<bool>("escolorTrabajo");
            convertirBN = false;
            tamArchivo = parameters.GetValue<int>("tamTrabajo");
            // Execute starts the async preview load without waiting, so the lines below run while
            // the request is still pending.
            GetVistaCommand.Execute(null);
            // The counter is reset to 1 on every arrival, with decrease off and increase on.
            nCopias = 1;
            menosCopias = false;
            masCopias = true;
            tamTrabajo = formatearBytes(tamArchivo);
        }

        /// <summary>
        /// i = floor(log(bytes) / log(1024)) picks the unit: 1536 gives i = 1 and "1.50KB", and 500
        /// gives i = 0 and "500.00Bytes". There is no space between number and unit except in the
        /// zero case. The "0.00" format uses the current culture's decimal separator. For a
        /// positive int, i is at most 3, so the unit stays within "GB".
        /// </summary>
        string formatearBytes(int bytes, int decimals = 2)
        {
            if (bytes == 0) { return "0 Bytes"; };
            var k = 1024;
            string[] sizes = { "Bytes", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            var i = Math.Floor(Math.Log(bytes) / Math.Log(k));
            return (bytes / Math.Pow(k, i)).ToString("0.00") + sizes[(int)i];
        }
        public void OnNavigatedFrom(INavigationParameters parameters)
        {            
        }

        public void OnDisappearing()
        {
            
        }
    }
}
