/*
 * Drives a Xamarin.Forms print page through Prism. It loads the user's configuration, the pending
 * print jobs and the locations from ApiManager, shows balances and job cards, and sends print or
 * delete requests. OnAppearing starts three independent requests through ICommand wrappers. The
 * configuration result is kept in ConfigGeneral, which the job-list code checks for a print block,
 * and in Preferences as color and simplex permissions that the print methods read later. Printing
 * needs camera permission and a scanned QR link whose path matches the stored encrypted id, and
 * every authenticated call uses the JWT read once in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CalvoLia.Models;
using CalvoLia.Resx;

using CalvoLia.Services;
using Newtonsoft.Json;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalvoLia.ViewModels
{
    /// <summary>
    /// Prism calls OnAppearing and OnDisappearing through IPageLifecycleAware, so every appearance
    /// of the page reloads configuration, jobs and locations.
    /// </summary>
    public class ImprimirPageViewModel : BaseViewModel, IPageLifecycleAware
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// A new instance is built before each navigation in IrDetalle and Abrir, so parameters
        /// from one navigation never carry into the next.
        /// </summary>
        public NavigationParameters navigationParams;
        /// <summary>
        /// Holds the stream opened from the picked file. It is handed to the next page as a
        /// navigation parameter, and this class never closes or disposes it.
        /// </summary>
        public Stream sPdf;
        /// <summary>
        /// Each async command wraps one Task method in RunSafe. Execute returns as soon as the
        /// request reaches its first await, not when the request finishes.
        /// </summary>
        public ICommand GetTrabajosCommand { get; set; }
        public ICommand GetConfiguracionCommand { get; set; }
        public ICommand PostImprimirCommand { get; set; }
        public ICommand PostImprimir1Command { get; set; }
        public ICommand PostEliminarCommand { get; set; }
        public ICommand CambiarLocalidadCommand { get; set; }
        public ICommand PostQrCommand { get; set; }
        /// <summary>
        /// DelegateCommands bound to the view. Several forward to one of the async commands above,
        /// and the generic ones take the tapped Trabajo as their parameter.
        /// </summary>
        public DelegateCommand LocalidadCommand { get; }


        public DelegateCommand ImprimirCommand { get; }
        public DelegateCommand<object> Imprimir1Command { get; }
        public DelegateCommand<object> EliminarCommand { get; }
        public DelegateCommand AbrirCommand { get; }
        public DelegateCommand RefreshCommand { get; }
        public DelegateCommand EnviarCommand { get; }
        public DelegateCommand NavQrPage { get; }
        /// <summary>
        /// Opens the detail page for the tapped job through IrDetalle.
        /// </summary>
        public DelegateCommand<object> TapCommand { get; }
        // DEFINICION DE BINDINGS
        private ObservableCollection<Trabajo> _Trabajos;
        /// <summary>
        /// Replaced as a whole collection on each successful GetTrabajos, and left unchanged when a
        /// later request fails.
        /// </summary>
        public ObservableCollection<Trabajo> Trabajos
        {
            get => _Trabajos;
            set => SetProperty(ref _Trabajos, value);
        }
        private ConfiguracionGeneral _ConfigGeneral;
        /// <summary>
        /// Null until the first configuration request succeeds. OcultarBotones and MostrarBotones
        /// read it with ?. so they work before it is set.
        /// </summary>
        public ConfiguracionGeneral ConfigGeneral
        {
            get => _ConfigGeneral;
            set => SetProperty(ref _ConfigGeneral, value);
        }
        private ObservableCollection<Localidad> _Localidads;
        public ObservableCollection<Localidad> Localidads
        {
            get => _Localidads;
            set => SetProperty(ref _Localidads, value);
        }
        private Localidad _localidadSeleccionada;
        /// <summary>
        /// Bound to the location picker. PostQrLogin selects it from the saved index, and
        /// EjecutarCambiarLocalidad stores its identificador and its index.
        /// </summary>
        public Localidad localidadSeleccionada
        {
            get => _localidadSeleccionada;
            set => SetProperty(ref _localidadSeleccionada, value);
        }
        private string _jwt;
        /// <summary>
        /// Read once in the constructor and passed to every authenticated ApiManager call. It is
        /// null when no token is stored.
        /// </summary>
        public string jwt
        {
            get => _jwt;
            set => SetProperty(ref _jwt, value);
        }
        private string _llave;
        public string llave
        {
            get => _llave;
            set => SetProperty(ref _llave, value);
        }
        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }
        private string _idCifrado;
        /// <summary>
        /// Compared with the id part of a scanned print QR link, and loaded from Preferences with
        /// an empty default.
        /// </summary>
        public string idCifrado
        {
            get => _idCifrado;
            set => SetProperty(ref _idCifrado, value);
        }
        private bool _mostrarlblusuario;
        public bool mostrarlblusuario
        {
            get => _mostrarlblusuario;
            set => SetProperty(ref _mostrarlblusuario, value);
        }
        private bool _mostrarBtnImprimirT;
        public bool mostrarBtnImprimirT
        {
            get => _mostrarBtnImprimirT;
            set => SetProperty(ref _mostrarBtnImprimirT, value);
        }
        private bool _mostrarBtnAgregar;
        public bool mostrarBtnAgregar
        {
            get => _mostrarBtnAgregar;
            set => SetProperty(ref _mostrarBtnAgregar, value);
        }
        private bool _mostrarBtnGrande;
        public bool mostrarBtnGrande
        {
            get => _mostrarBtnGrande;
            set => SetProperty(ref _mostrarBtnGrande, value);
        }
        private string _txtBtnAbrir;
        public string txtBtnAbrir
        {
            get => _txtBtnAbrir;
            set => SetProperty(ref _txtBtnAbrir, value);
        }
        private string _nombreArchivo;
        public string nombreArchivo
        {
            get => _nombreArchivo;
            set => SetProperty(ref _nombreArchivo, value);
        }
        private string _lblInfo;
        public string lblInfo
        {
            get => _lblInfo;
            set => SetProperty(ref _lblInfo, value);
        }
        private bool _mostrarTarificacion;
        public bool mostrarTarificacion
        {
            get => _mostrarTarificacion;
            set => SetProperty(ref _mostrarTarificacion, value);
        }
        /// <summary>
        /// Balance text built in AjustesConfiguracion according to the quota system in
        /// ConfigGeneral.
        /// </summary>
        private string _saldo1;
        public string saldo1
        {
            get => _saldo1;
            set => SetProperty(ref _saldo1, value);
        }
        private string _saldo2;
        public string saldo2
        {
            get => _saldo2;
            set => SetProperty(ref _saldo2, value);
        }
        /// <summary>
        /// Set by Imprimir1 just before PostImprimir1Command runs, and sent as the only job index
        /// in that request.
        /// </summary>
        private long _indiceImprimir;
        public long indiceImprimir
        {
            get => _indiceImprimir;
            set => SetProperty(ref _indiceImprimir, value);
        }
        /// <summary>
        /// Set by Eliminar just before PostEliminarCommand runs. PostEliminar sends it as the only
        /// job index.
        /// </summary>
        private long _indiceEliminar;
        public long indiceEliminar
        {
            get => _indiceEliminar;
            set => SetProperty(ref _indiceEliminar, value);
        }
        private bool _Autorizado;
        public bool Autorizado
        {
            get => _Autorizado;
            set => SetProperty(ref _Autorizado, value);
        }
        private bool _IsRefreshing;
        /// <summary>
        /// Bound to the pull-to-refresh indicator and set only inside Refresh.
        /// </summary>
        public bool IsRefreshing
        {
            get => _IsRefreshing;
            set => SetProperty(ref _IsRefreshing, value);
        }
        private string _nombreUsuario;
        public string nombreUsuario
        {
            get => _nombreUsuario;
            set => SetProperty(ref _nombreUsuario, value);
        }
        private bool _comportamientoHabilitado;
        public bool comportamientoHabilitado
        {
            get => _comportamientoHabilitado;
            set => SetProperty(ref _comportamientoHabilitado, value);
        }
        /// <summary>
        /// Image names for the five rating leaves, chosen in AjustesConfiguracion.
        /// </summary>
        private string _hoja1;
        public string hoja1
        {
            get => _hoja1;
            set => SetProperty(ref _hoja1, value);
        }
        private string _hoja2;
        public string hoja2
        {
            get => _hoja2;
            set => SetProperty(ref _hoja2, value);
        }
        private string _hoja3;
        public string hoja3
        {
            get => _hoja3;
            set => SetProperty(ref _hoja3, value);
        }
        private string _hoja4;
        public string hoja4
        {
            get => _hoja4;
            set => SetProperty(ref _hoja4, value);
        }
        private string _hoja5;
        public string hoja5
        {
            get => _hoja5;
            set => SetProperty(ref _hoja5, value);
        }
        /// <summary>
        /// Sum of all job costs, formatted in MostrarBotones.
        /// </summary>
        private string _costoTotal;
        public string costoTotal
        {
            get => _costoTotal;
            set => SetProperty(ref _costoTotal, value);
        }
        private bool _mostrarAyuda;
        public bool mostrarAyuda
        {
            get => _mostrarAyuda;
            set => SetProperty(ref _mostrarAyuda, value);
        }
        private bool _unaUbicacion;
        /// <summary>
        /// Set to false when exactly one location is returned and to true for two or more.
        /// PostQrLogin leaves it untouched when the list is empty.
        /// </summary>
        public bool unaUbicacion
        {
            get => _unaUbicacion;
            set => SetProperty(ref _unaUbicacion, value);
        }
        /// <summary>
        /// Shared dialog instance used for loading overlays, toasts and alerts.
        /// </summary>
        IUserDialogs _userDialogs = UserDialogs.Instance;

        // CONSTRUCTOR
        public ImprimirPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            // Constructor
            _navigationService = navigationService;
            // The Task methods are called inside each lambda, so every Execute starts a new
            // request instead of reusing a finished task.
            GetConfiguracionCommand = new Command(async () => await RunSafe(GetConfiguracion(), true, null));
            GetTrabajosCommand = new Command(async () => await RunSafe(GetTrabajos(), true, null));
            PostImprimirCommand = new Command(async () => await RunSafe(PostImprimir(), true, null));
            PostImprimir1Command = new Command(async () => await RunSafe(PostImprimir1(), true, null));
            PostEliminarCommand = new Command(async () => await RunSafe(PostEliminar(), true, null));
            CambiarLocalidadCommand = new Command(async () => await RunSafe(EjecutarCambiarLocalidad(), true, null));
            PostQrCommand = new Command(async () => await RunSafe(PostQrLogin(), true, null));
            // The DelegateCommands below call synchronous methods. Those methods either run an
            // async command or start navigation without awaiting it.
            LocalidadCommand = new DelegateCommand(CambiarLocalidad);
            AbrirCommand = new DelegateCommand(Abrir);
            RefreshCommand = new DelegateCommand(Refresh);
            NavQrPage = new DelegateCommand(NavQr);
            EliminarCommand = new DelegateCommand<object>(Eliminar);
            Imprimir1Command = new DelegateCommand<object>(Imprimir1);
            ImprimirCommand = new DelegateCommand(Imprimir);

            TapCommand = new DelegateCommand<object>(IrDetalle);
            // When no token is stored, ObtenerToken can start navigation to QrLoginPage while the
            // view model is still being built.
            jwt = ObtenerToken();
            // Read once here. A value changed later in Preferences is not picked up by this
            // instance.
            idCifrado = Preferences.Get("idCifrado", "");

        }
        /// <summary>
        /// mostrarTarificacion is set to true before the configuration request, so MostrarBotones
        /// marks the jobs with the tariff shown until AjustesConfiguracion decides otherwise. The
        /// three requests start one after another without waiting for each other, so their results
        /// can arrive in any order.
        /// </summary>
        public void OnAppearing()
        {
            mostrarTarificacion = true;
            GetConfiguracionCommand.Execute(null);
            GetTrabajosCommand.Execute(null);
            PostQrCommand.Execute(null);
        }
        /// <summary>
        /// Clears the autorizado flag before navigating. The leading slash makes QrLoginPage the
        /// new root. The method is async void, so callers go on before navigation finishes.
        /// </summary>
        public async void CerrarSesion()
        {

            Preferences.Set("autorizado", false);

            await _navigationService.NavigateAsync("/QrLoginPage");
        }

        /// <summary>
        /// Passes the tapped job's index, name, duplex and color flags and file size to
        /// DetallePage. A null parameter does nothing, an index of -1 is skipped, and a parameter
        /// that is not a Trabajo throws at the cast.
        /// </summary>
        private async void IrDetalle(object? e)
        {
            if (e == null)
                return;
            var selectedItem = (Trabajo)e;
            long selectedIndex = selectedItem.indiceTrabajo; // Aquí obtenemos el indice de la lista de trabajos seleccionada

            if (selectedIndex != -1)
            {
                navigationParams = new NavigationParameters();
                navigationParams.Add("indiceTrabajo", selectedIndex);
                navigationParams.Add("nombreTrabajo", selectedItem.nombreTrabajo);
                navigationParams.Add("duplexTrabajo", selectedItem.esDuplex);
                navigationParams.Add("escolorTrabajo", selectedItem.esColor);
                navigationParams.Add("tamTrabajo", selectedItem.tamArchivo);
                await _navigationService.NavigateAsync("DetallePage", navigationParams);
            }
        }
        /// <summary>
        /// Starts PostImprimir through its command so that it runs inside RunSafe.
        /// </summary>
        public void Imprimir()
        {
            PostImprimirCommand.Execute(null);
        }

        /// <summary>
        /// Stores the tapped job's index first, because PostImprimir1 reads it from indiceImprimir
        /// and not from a parameter.
        /// </summary>
        private void Imprimir1(object? e)
        {
            if (e == null)
                return;
            var selectedItem = (Trabajo)e;
            long selectedIndex = selectedItem.indiceTrabajo;
            indiceImprimir = selectedIndex;
            PostImprimir1Command.Execute(null);
        }
        /// <summary>
        /// Stores the index in indiceEliminar first, because PostEliminar reads it from that
        /// property.
        /// </summary>
        private void Eliminar(object? e)
        {
            if (e == null)
                return;
            var selectedItem = (Trabajo)e;
            long selectedIndex = selectedItem.indiceTrabajo;
            indiceEliminar = selectedIndex;
            PostEliminarCommand.Execute(null);
        }

        /// <summary>
        /// Camera permission is requested before scanning. If it is refused, a notice is shown and
        /// nothing is sent.
        /// </summary>
        public async Task PostImprimir()
        {

            var status = await Permissions.RequestAsync<Permissions.Camera>();

            if (status != PermissionStatus.Granted)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.AvisoPermisoCámara, AppResources.Ok);
                return;
            }


            var qr = "";
            try
            {

                // The scanner comes from DependencyService. A null or empty result means no code
                // was read, and the method returns without a message.
                var scanningService = DependencyService.Get<IQrScanningService>();
                string? result = await scanningService.ScanAsync();
                if (result != null && result != "")
                {
                    // Only absolute http or https links are accepted. Any other text shows
                    // CodigoNoValido.
                    if (Uri.TryCreate(result, UriKind.Absolute, out var uri))
                    {
                        if (uri.Scheme == Uri.UriSchemeHttp ||
                            uri.Scheme == Uri.UriSchemeHttps)
                        {
                            qr = uri.Segments[uri.Segments.Length - 1];
                            var idRead = uri.Segments[uri.Segments.Length - 2] + uri.Segments[uri.Segments.Length - 3];
                            // A link whose id part differs from the stored idCifrado stops the
                            // print and shows IdDiferente.
                            if (idRead != this.idCifrado)
                            {
                                await App.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.IdDiferente, AppResources.Ok);
                                return;
                            }
                        }
                        else
                        {
                            await App.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.CodigoNoValido, AppResources.Ok);
                            return;
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.CodigoNoValido, AppResources.Ok);
                        return;
                    }

                }
                else
                {
                    return;
                }

            }
            catch (Exception ex)
            {
                // Any exception from the scanner or the link parsing is shown with its message,
                // and no request is sent.
                await App.Current.MainPage.DisplayAlert(AppResources.Error, ex.Message, AppResources.Ok);
                return;
            }
            // The request lists the single index 0, whereas PostImprimir1 sends the index of the
            // chosen job.
            var listaTrabajosImprimir = new List<long>() { 0 };

            // convertirBN is the inverse of the stored permisoColor flag, and convertirDuplex is
            // the inverse of permisoSimplex. Both flags default to false, so until a configuration
            // has been saved the request asks for both conversions. One copy is sent, with cost
            // center and subject indices of 0.
            var infoImpresion = new Impresion
            {
                qr = qr,
                trabajos = listaTrabajosImprimir,
                convertirBN = Preferences.Get("permisoColor", false) ? false : true,
                convertirDuplex = Preferences.Get("permisoSimplex", false) ? false : true,
                copias = 1,
                indiceCentroCosto = 0,
                indiceAsunto = 0,
                dominio = Utilidades.ObtenerDominio().Id
            };

            // A non-success status shows NoImprimir and leaves the job list as it is.
            System.Net.Http.HttpResponseMessage imprimirResponse = await ApiManager.PostImprimir(infoImpresion, jwt);
            if (imprimirResponse.IsSuccessStatusCode)
            {
                var response = await imprimirResponse.Content.ReadAsStringAsync();
                // The JSON is parsed on a thread-pool thread through Task.Run, and the rest of the
                // method continues after the await.
                TrabajosImpresos trabajosImpresos = await Task.Run(() => JsonConvert.DeserializeObject<TrabajosImpresos>(response));

                // CerrarSesion is not awaited, so the flags below are still checked after a
                // cancelled session.
                if (trabajosImpresos.sesionCancelada)
                {
                    CerrarSesion();
                }
                // Only the first true flag among impresionCompletada, errorImpresion and noExiste
                // is handled, in that order. On completion a loading overlay stays for two seconds
                // before Refresh reloads jobs and configuration.
                if (trabajosImpresos.impresionCompletada)
                {
                    _userDialogs.ShowLoading(AppResources.Imprimiendo);
                    await Task.Delay(2000);
                    _userDialogs.HideLoading();
                    Refresh();
                }
                else if (trabajosImpresos.errorImpresion)
                {
                    await _userDialogs.AlertAsync(AppResources.NoImprimir, AppResources.Error, AppResources.Aceptar);
                }
                else if (trabajosImpresos.noExiste)
                {
                    _userDialogs.Toast(AppResources.NoExiste, TimeSpan.FromSeconds(3));
                }
            }
            else
            {
                await _userDialogs.AlertAsync(AppResources.NoImprimir, AppResources.Aviso, AppResources.Aceptar);
                Console.WriteLine(AppResources.Error);
            }
        }
        /// <summary>
        /// Runs the same permission, scan, validation and request steps as PostImprimir. The job
        /// list carries indiceImprimir, and the response is not checked for sesionCancelada.
        /// </summary>
        public async Task PostImprimir1()
        {

            var status = await Permissions.RequestAsync<Permissions.Camera>();


            if (status != PermissionStatus.Granted)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.AvisoPermisoCámara, AppResources.Ok);
                return;
            }
            var qr = "";
            try
            {

                var scanningService = DependencyService.Get<IQrScanningService>();
                string? result = await scanningService.ScanAsync();
                if (result != null && result != "")
                {
                    if (Uri.TryCreate(result, UriKind.Absolute, out var uri))
                    {
                        if (uri.Scheme == Uri.UriSchemeHttp ||
                            uri.Scheme == Uri.UriSchemeHttps)
                        {
                            // Same segment rule as in PostImprimir. The last segment is the code,
                            // and the two before it, joined in reverse order, form the id.
                            qr = uri.Segments[uri.Segments.Length - 1];
                            var idRead = uri.Segments[uri.Segments.Length - 2] + uri.Segments[uri.Segments.Length - 3];
                            if (idRead != this.idCifrado)
                            {
                                await App.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.IdDiferente, AppResources.Ok);
                                return;
                            }
                        }
                        else
                        {
                            await App.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.CodigoNoValido, AppResources.Ok);
                            return;
                        }
                    }
                    else
                    {
                        await App.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.CodigoNoValido, AppResources.Ok);
                        return;
                    }
                }
                else
                {
                    return;
                }

            }
            catch (Exception ex)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Error, ex.Message, AppResources.Ok);
                return;
            }
            // indiceImprimir must already hold the chosen job. Imprimir1 sets it before running
            // this command.
            var listaTrabajosImprimir = new List<long>() { indiceImprimir };

            var infoImpresion = new Impresion
            {
                qr = qr,
                trabajos = listaTrabajosImprimir,
                convertirBN = Preferences.Get("permisoColor", false) ? false : true,
                convertirDuplex = Preferences.Get("permisoSimplex", false) ? false : true,
                copias = 1,
                indiceCentroCosto = 0,
                indiceAsunto = 0,
                dominio = Utilidades.ObtenerDominio().Id
            };

            System.Net.Http.HttpResponseMessage imprimirResponse = await ApiManager.PostImprimir(infoImpresion, jwt);
            if (imprimirResponse.IsSuccessStatusCode)
            {
                var response = await imprimirResponse.Content.ReadAsStringAsync();
                TrabajosImpresos trabajosImpresos = await Task.Run(() => JsonConvert.DeserializeObject<TrabajosImpresos>(response));

                // Same outcome handling as PostImprimir. A response with none of the three flags
                // set shows nothing.
                if (trabajosImpresos.impresionCompletada)
                {
                    _userDialogs.ShowLoading(AppResources.Imprimiendo);
                    await Task.Delay(2000);
                    _userDialogs.HideLoading();
                    Refresh();
                }
                else if (trabajosImpresos.errorImpresion)
                {
                    await _userDialogs.AlertAsync(AppResources.NoImprimir, AppResources.Error, AppResources.Aceptar);
                }
                else if (trabajosImpresos.noExiste)
                {
                    _userDialogs.Toast(AppResources.NoExiste, TimeSpan.FromSeconds(3));
                }
            }
            else
            {
                await _userDialogs.AlertAsync(AppResources.NoImprimir, AppResources.Aviso, AppResources.Aceptar);
                Console.WriteLine(AppResources.Error);
            }
        }
        /// <summary>
        /// Sends only the job index and the domain id, so the other Impresion fields keep their
        /// defaults.
        /// </summary>
        public async Task PostEliminar()
        {
            var listaTrabajosImprimir = new List<long>() { indiceEliminar };
            var infoImpresion = new Impresion
            {

                trabajos = listaTrabajosImprimir,
                dominio = Utilidades.ObtenerDominio().Id
            };
            // On success a toast is shown and Refresh reloads the list. On failure NoEliminar is
            // shown and the list is kept.
            System.Net.Http.HttpResponseMessage eliminarResponse = await ApiManager.PostEliminar(infoImpresion, jwt);
            if (eliminarResponse.IsSuccessStatusCode)
            {
                await eliminarResponse.Content.ReadAsStringAsync();

                // The job list is reloaded after a successful delete.
                _userDialogs.Toast(AppResources.Eliminado, TimeSpan.FromSeconds(3));
                Refresh();



            }
            else
            {
                await _userDialogs.AlertAsync(AppResources.NoEliminar, AppResources.Aviso, AppResources.Aceptar);
                Console.WriteLine(AppResources.Error);
            }
        }
        /// <summary>
        /// reintentos is the number of nested retries allowed. Callers use the default of 1, and
        /// the retry passes 0 so it cannot recurse further. A successful response is applied
        /// through AjustesConfiguracion.
        /// </summary>
        public async Task GetConfiguracion(int reintentos = 1)
        {
            // The whole Dominio object from Utilidades is passed here, while the print and delete
            // requests send only its Id.
            System.Net.Http.HttpResponseMessage configuracionResponse = await ApiManager.GetConfiguracion(Utilidades.ObtenerDominio(), jwt);
            var response = await configuracionResponse.Content.ReadAsStringAsync();
            if (configuracionResponse.IsSuccessStatusCode)
            {
                response = await configuracionResponse.Content.ReadAsStringAsync();
                ConfigGeneral = await Task.Run(() => JsonConvert.DeserializeObject<ConfiguracionGeneral>(response));
                AjustesConfiguracion();
            }
            else
            {
                // The loop runs once: the nested call retries without retries of its own, and the
                // toast appears only after that nested call returns.
                for (int i = 0; i < reintentos; i++)
                {
                    await GetConfiguracion(0);
                    if (reintentos == 1)
                    {
                        _userDialogs.Toast(AppResources.NoConfiguracion, TimeSpan.FromSeconds(1));
                    }
                }
            }
        }
        /// <summary>
        /// Waits for the user to close the alert, then makes QrLoginPage the root. The autorizado
        /// flag is left as it is.
        /// </summary>
        public async void NavLogin(String mensaje)
        {


            await Application.Current.MainPage.DisplayAlert(AppResources.Aviso, mensaje, AppResources.Ok);
            await _navigationService.NavigateAsync("/QrLoginPage");
        }
        /// <summary>
        /// Shows the message, then resets the navigation stack to the NavPage/Tabspage route.
        /// </summary>
        public async void NavMensaje(string mensaje)
        {
            await Application.Current.MainPage.DisplayAlert(AppResources.Aviso, mensaje, AppResources.Ok);
            await _navigationService.NavigateAsync("/NavPage/Tabspage");
        }

        /// <summary>
        /// Applies a freshly loaded ConfigGeneral, which must not be null here. The session and
        /// user-block checks start navigation without awaiting it, so the rest of the method still
        /// runs and updates the page.
        /// </summary>
        private void AjustesConfiguracion()
        {
            if (ConfigGeneral.sesionCancelada)
            {
                CerrarSesion();
            }
            if (ConfigGeneral.bloqueoUsuario)
            {
                NavLogin(AppResources.UsDeshabilitado);
            }
            // The print requests later invert these two stored flags into convertirBN and
            // convertirDuplex.
            Preferences.Set("permisoColor", ConfigGeneral.permitirColor);
            Preferences.Set("permisoSimplex", ConfigGeneral.permitirSimplex);
            // A print block hides the buttons and skips the whole tariff branch, so
            // mostrarTarificacion keeps its previous value.
            if (ConfigGeneral.bloqueoImpresion)
            {
                OcultarTodo();
            }
            else if (ConfigGeneral.tarificacion)
            {
                mostrarTarificacion = true;

                // Counter quotas: a negative black balance shows Ilimitado. With a color balance
                // of 10 and a black balance of 25, the text is SaldoColor + "10" + SaldoNegro +
                // "25". With a negative color balance, only "25" is shown.
                if (ConfigGeneral.sistemaCuotas == grSistemaCuotas.Contador)
                {
                    if (ConfigGeneral.saldoImagenNegro < 0)
                    {
                        saldo1 = AppResources.Ilimitado;
                    }
                    else if (ConfigGeneral.saldoImagenNegro > -1)
                    {
                        if (ConfigGeneral.saldoImagenColor > -1)//Tiene color
                        {
                            saldo1 = AppResources.SaldoColor + ConfigGeneral.saldoImagenColor.ToString() +
                                AppResources.SaldoNegro + ConfigGeneral.saldoImagenNegro.ToString();
                        }
                        else if (ConfigGeneral.saldoImagenColor < 0)//No tiene color o ilimitado
                        {
                            saldo1 = ConfigGeneral.saldoImagenNegro.ToString();
                        }
                    }
                }
                else if (ConfigGeneral.sistemaCuotas == grSistemaCuotas.Costo)
                {
                    // Cost quotas: the value -99999 is shown as Ilimitado, and any other value is
                    // shown with its default ToString.
                    if (ConfigGeneral.saldoCosto == -99999)
                    {
                        saldo1 = AppResources.Ilimitado;
                    }
                    else
                    {
                        saldo1 = ConfigGeneral.saldoCosto.ToString();
                    }
                }
            }
            else
            {
                mostrarTarificacion = false;
            }
            nombreUsuario = ConfigGeneral.nombre;
            // The rating row appears only when puntosCalificacion has entries. All five leaves
            // start as regular, and each rating level fills one more: a calificacion of 3 gives
            // three solid leaves and two regular ones. The fifth leaf needs a rating of exactly 5.
            if (ConfigGeneral.puntosCalificacion.Count > 0)
            {
                comportamientoHabilitado = true;

                hoja1 = "leafRegular.png";
                hoja2 = "leafRegular.png";
                hoja3 = "leafRegular.png";
                hoja4 = "leafRegular.png";
                hoja5 = "leafRegular.png";
                if (ConfigGeneral.calificacion >= 1)
                {
                    hoja1 = "leafSolid.png";
                }
                if (ConfigGeneral.calificacion >= 2)
                {
                    hoja2 = "leafSolid.png";
                }
                if (ConfigGeneral.calificacion >= 3)
                {
                    hoja3 = "leafSolid.png";
                }
                if (ConfigGeneral.calificacion >= 4)
                {
                    hoja4 = "leafSolid.png";
                }
                if (ConfigGeneral.calificacion == 5)
                {
                    hoja5 = "leafSolid.png";
                }
            }
            else
            {
                comportamientoHabilitado = false;
            }

        }
        /// <summary>
        /// Loads the pending jobs for the current domain and replaces Trabajos. After a failed
        /// request the list already on screen stays, and the empty-state layout is shown only when
        /// no list was ever loaded.
        /// </summary>
        private async System.Threading.Tasks.Task GetTrabajos()
        {
            System.Net.Http.HttpResponseMessage trabajosResponse = await ApiManager.GetTrabajos(Utilidades.ObtenerDominio(), jwt);
            if (trabajosResponse.IsSuccessStatusCode)
            {

                var response = await trabajosResponse.Content.ReadAsStringAsync();
                ListaTrabajos listaTrabajos = await Task.Run(() => JsonConvert.DeserializeObject<ListaTrabajos>(response));
                Trabajos = new ObservableCollection<Trabajo>(listaTrabajos.trabajos);
                // Both branches read ConfigGeneral.bloqueoImpresion; a configuration that arrives
                // later applies the print block itself.
                if (Trabajos.Count > 0)
                {
                    MostrarBotones();

                }
                else
                {
                    OcultarBotones();
                }
            }
            else if    (Trabajos == null)
            {

                OcultarBotones();
            }
        }
        /// <summary>
        /// Starts EjecutarCambiarLocalidad through its command so that it runs inside RunSafe.
        /// </summary>
        public void CambiarLocalidad()
        {
            CambiarLocalidadCommand.Execute(null);
        }
        /// <summary>
        /// Needs a selected location, and shows UbicacionRequerida without one. It saves the
        /// location's identificador under Dominio in SecureStorage and its position under
        /// indiceLocalidad, then calls OnAppearing to restart all three loads. OnAppearing does not
        /// wait for its requests, so the loading overlay closes as soon as they have started.
        /// </summary>
        public async Task EjecutarCambiarLocalidad()
        {
            if (localidadSeleccionada != null)
            {

                try
                {
                    _userDialogs.ShowLoading(AppResources.Cargando);
                    await SecureStorage.SetAsync("Dominio", localidadSeleccionada.identificador);
                    // IndexOf returns -1 for an item that is not in the list. PostQrLogin then
                    // falls back to the first location, because ElementAtOrDefault returns null
                    // for a negative index.
                    Preferences.Set("indiceLocalidad", Localidads.IndexOf(localidadSeleccionada));
                    OnAppearing();
                    _userDialogs.HideLoading();
                }
                catch (Exception ex)
                {
                    _userDialogs.HideLoading();
                    await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoInfoUbicacion, AppResources.Ok);

                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.UbicacionRequerida, AppResources.Ok);
            }
        }
        /// <summary>
        /// Posts the full QR text stored as qrCompleto, without the JWT, and receives the list of
        /// locations.
        /// </summary>
        public async Task PostQrLogin()
        {
            var dom = new Dominio();
            dom.Id = Preferences.Get("qrCompleto", "");
            System.Net.Http.HttpResponseMessage postLoginResponse = await ApiManager.PostQrLogin(dom);
            if (postLoginResponse.IsSuccessStatusCode)
            {

                var response = await postLoginResponse.Content.ReadAsStringAsync();
                Localidades localidades = await Task.Run(() => JsonConvert.DeserializeObject<Localidades>(response));
                Localidads = new ObservableCollection<Localidad>(localidades.lista);
                // An empty list only shows a toast and leaves the current selection and
                // unaUbicacion unchanged.
                if (Localidads.Count < 1)
                {
                    _userDialogs.Toast(AppResources.NoLocalidades, TimeSpan.FromSeconds(3));
                }
                else
                {
                    if (Localidads.Count == 1)
                        this.unaUbicacion = false;
                    else
                        this.unaUbicacion = true;
                    // The saved index defaults to 0. It is used as a position in the newly loaded
                    // list; past the end of a shorter list it selects the first location.
                    var indice = Preferences.Get("indiceLocalidad", 0);
                    localidadSeleccionada = Localidads.ElementAtOrDefault(indice) ?? Localidads[0];
                }

            }
            else
            {
                // On failure it reloads the configuration once and then shows NoLocalidades. The
                // loop body runs exactly once because reintentos is 1.
                var reintentos = 1;
                for (int i = 0; i < reintentos; i++)
                {
                    await GetConfiguracion();
                    if (reintentos == 1)
                    {
                        _userDialogs.Toast(AppResources.NoLocalidades, TimeSpan.FromSeconds(3));
                    }
                }
            }
        }
        /// <summary>
        /// Needs storage read permission. If it is refused, a notice is shown and no picker opens.
        /// </summary>
        public async void Abrir()
        {

            var status = await Permissions.RequestAsync<Permissions.StorageRead>();


            if (status != PermissionStatus.Granted)
            {
                await App.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.AvisoPermisoArchivos, AppResources.Ok);
                return;
            }


            // The filter allows PDF, Word, Excel and PowerPoint files in both legacy and Open XML
            // formats. iOS uses uniform type identifiers and Android uses MIME types.
            var customFileType = new FilePickerFileType(
               new Dictionary<DevicePlatform, IEnumerable<string>>
               {
                   { DevicePlatform.iOS, new[] { "com.adobe.pdf", "com.microsoft.word.doc", "org.openxmlformats.wordprocessingml.document",
                   "com.microsoft.excel.xls","org.openxmlformats.spreadsheetml.sheet",
                   "com.microsoft.powerpoint.ppt","org.openxmlformats.presentationml.presentation"
                   } },
                   { DevicePlatform.Android, new[] { "application/pdf","application/msword","application/vnd.openxmlformats-officedocument.wordprocessingml.document",
                   "application/vnd.ms-excel","application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
                   "application/vnd.ms-powerpoint", "application/vnd.openxmlformats-officedocument.presentationml.presentation"}
               }
               });
            var result = await FilePicker.PickAsync(new PickOptions
            {
                PickerTitle = AppResources.SelecPDF,
                FileTypes = customFileType
            });
            // A cancelled picker returns null, and then nothing happens.
            if (result != null)
            {
                navigationParams = new NavigationParameters();
                sPdf = null;
                // The stream is opened before navigation and travels as streamArchivo, together
                // with the name without its extension and the extension with its dot.
                sPdf = await result.OpenReadAsync();
                nombreArchivo = result.FileName;
                // The name is split at the last dot. For "report.v2.docx" this gives the name
                // "report.v2" and the extension ".docx"; a name with no dot has no extension.
                var lastIndex = nombreArchivo.LastIndexOf('.');
                var substring = lastIndex < 0 ? nombreArchivo : nombreArchivo.Substring(0, lastIndex);
                var ext = lastIndex < 0 ? "" : "." + nombreArchivo.Substring(lastIndex + 1);
                navigationParams.Add("nombreArchivo", substring);
                navigationParams.Add("extension", ext);
                navigationParams.Add("streamArchivo", sPdf);


                // Only ".pdf", in any case, goes straight to EnviarPage. Every other extension
                // goes to OfficePage.
                if (ext.ToLowerInvariant() != ".pdf")
                {
                    await _navigationService.NavigateAsync("OfficePage", navigationParams);

                }
                else
                {
                    await _navigationService.NavigateAsync("EnviarPage", navigationParams);
                    return;
                }
            }

        }
        /// <summary>
        /// Relative navigation pushes QrLoginPage on top of this page, unlike the absolute routes
        /// in CerrarSesion and NavLogin.
        /// </summary>
        public async void NavQr()
        {
            await _navigationService.NavigateAsync("QrLoginPage");
        }
        /// <summary>
        /// Starts the job load, the configuration load and a second job load, without waiting for
        /// any of them. Because Execute does not wait, IsRefreshing goes back to false as soon as
        /// the three requests have started.
        /// </summary>
        public void Refresh()
        {
            IsRefreshing = true;
            GetTrabajosCommand.Execute(null);
            GetConfiguracionCommand.Execute(null);
            GetTrabajosCommand.Execute(null);
            IsRefreshing = false;
        }
        /// <summary>
        /// Returns the stored JWT, or null after starting navigation to QrLoginPage. The autorizado
        /// preference is set to match whether a token was found. Any exception, including one that
        /// Result wraps in an AggregateException, has its text put in lblInfo before navigating.
        /// </summary>
        string ObtenerToken()
        {
            try
            {
                // The token is read by blocking on the SecureStorage task through Result; without
                // one the user goes back to the QR login.
                var token = SecureStorage.GetAsync("token");
                if (token.Result != null)
                {
                    Preferences.Set("autorizado", true);
                    return token.Result;
                }
                else
                {
                    Preferences.Set("autorizado", false);
                    NavQr();
                    return null;
                }
            }
            catch (Exception ex)
            {
                lblInfo = ex.ToString();
                NavQr();
                return null;
            }
        }

        /// <summary>
        /// Hides the print, add and large open buttons and replaces the info text with
        /// ImpDeshabilitada. The job list itself stays in place.
        /// </summary>
        private void OcultarTodo()
        {
            mostrarBtnImprimirT = false;
            mostrarBtnAgregar = false;
            mostrarBtnGrande = false;
            lblInfo = AppResources.ImpDeshabilitada;
        }

        /// <summary>
        /// Empty-state layout: the large open button labelled AgregarDoc, the help shown, and
        /// NoTrabajoEspera as the info text. A print block in the loaded configuration then hides
        /// everything.
        /// </summary>
        private void OcultarBotones()
        {
            mostrarBtnImprimirT = false;
            mostrarBtnAgregar = false;
            txtBtnAbrir = AppResources.AgregarDoc;
            mostrarBtnGrande = true;
            mostrarAyuda = true;
            lblInfo = AppResources.NoTrabajoEspera;

            if (ConfigGeneral?.bloqueoImpresion == true)
            {
                OcultarTodo();
            }
        }

        /// <summary>
        /// Info text: a single job uses UnTrabajoEspera, and any other count is put in front, so 3
        /// jobs give "3" + TrabajosEspera.
        /// </summary>
        private void MostrarBotones()
        {
            mostrarBtnImprimirT = true;
            mostrarBtnAgregar = true;
            txtBtnAbrir = "+";
            mostrarBtnGrande = false;
            var numeroTrabajos = Trabajos.Count;
            if (numeroTrabajos == 1)
            {
                lblInfo = AppResources.UnTrabajoEspera;
            }
            else
            {
                lblInfo = numeroTrabajos.ToString() + AppResources.TrabajosEspera;
            }
            mostrarAyuda = false;

            // Each card gets derived display fields. esSimplex is the inverse of esDuplex,
            // tarificacion copies the current mostrarTarificacion, and the icon is cmyk.png for
            // color jobs and bw.png otherwise. These values are not updated if the configuration
            // changes later.
            decimal total = 0;
            for (int i = 0; i < numeroTrabajos; i++)
            {
                Trabajos[i].esSimplex = !Trabajos[i].esDuplex;
                Trabajos[i].tarificacion = mostrarTarificacion;
                // Costs are summed as decimals and formatted with two decimals in the current
                // culture. Costs of 1.5 and 2.25 give "3.75" under a culture that uses a dot.
                total += Trabajos[i].costo;
                if (Trabajos[i].esColor)
                {
                    Trabajos[i].nombreIcono = "cmyk.png";
                }
                else
                {
                    Trabajos[i].nombreIcono = "bw.png";
                }
                Trabajos[i].costoTexto = Trabajos[i].costo.ToString("0.00");
            }
            costoTotal = total.ToString("0.00");
            if (ConfigGeneral?.bloqueoImpresion == true)
            {
                OcultarTodo();
            }
        }

        /// <summary>
        /// Nothing is stopped or released when the page disappears. Requests already started keep
        /// running and still update the properties.
        /// </summary>
        public void OnDisappearing()
        {
        }
    }
}
