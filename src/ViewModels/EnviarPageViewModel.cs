/*
 * Drives the page that sends a received document to a print service. OnNavigatedTo takes the file
 * name, extension and stream, counts the PDF's pages, and loads range, colour and duplex defaults
 * from saved preferences. When the page appears it fetches the general configuration and the list
 * of sites for the saved QR code. The configuration can block the user or printing, and it
 * supplies the paper sizes. Sending uploads the stream first, then posts a job built from the
 * uploaded file's details and the chosen options. The shared stream sPdf is rewound after each
 * read so that later steps start at byte zero.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using CalvoLia.Models;
using CalvoLia.Resx;
using CalvoLia.Services;
using Newtonsoft.Json;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using String = System.String;

namespace CalvoLia.ViewModels
{
    /// <summary>
    /// Implements Prism's navigation and page-lifecycle callbacks, so it receives the document on
    /// navigation and starts its server requests when the page appears.
    /// </summary>
    public class EnviarPageViewModel : BaseViewModel, INavigationAware, IPageLifecycleAware
    {
        private readonly INavigationService _navigationService;
        /// <summary>
        /// Shared dialog service for the loading overlay, toasts and alerts. The overlay shown in
        /// PostPdf is hidden on upload failure and on both outcomes of PostTrabajo.
        /// </summary>
        private IUserDialogs _userDialogs = UserDialogs.Instance;

        /// <summary>
        /// Document stream passed in by navigation. It must support seeking, because ObtenerPaginas
        /// and VistaPrevia rewind it after copying, so PostPdf later uploads it from the start.
        /// </summary>
        public Stream sPdf;

        //---Aqui se guarda el archivo de manera temporal
        public Stream sPdf2;

        //---METODOS VIEWMODEL
        public ICommand PostPdfCommand { get; set; }
        public ICommand GetConfiguracionCommand { get; set; }
        public ICommand PostQrCommand { get; set; }
        public ICommand CambiarLocalidadCommand { get; set; }

        //---Delegate Commands
        public DelegateCommand LocalidadCommand { get; }
        public DelegateCommand EnviarCommand { get; }
        public DelegateCommand VistaCommand { get; }
        public DelegateCommand PagInicialCommand { get; }
        public DelegateCommand PagFinalCommand { get; }

        //---PROPIEDADES DE VINCULACION
        private ConfiguracionGeneral _ConfigGeneral;

        /// <summary>
        /// Server configuration, filled by GetConfiguracion and applied by AjustesConfiguracion.
        /// </summary>
        public ConfiguracionGeneral ConfigGeneral
        {
            get => _ConfigGeneral;
            set => SetProperty(ref _ConfigGeneral, value);
        }

        private ObservableCollection<TamPapel> _Papeles;

        public ObservableCollection<TamPapel> Papeles
        {
            get => _Papeles;
            set => SetProperty(ref _Papeles, value);
        }

        private TamPapel _papelSeleccionado;

        /// <summary>
        /// Paper size sent with the job; when it is null, PostTrabajo falls back to paper index 1.
        /// </summary>
        public TamPapel papelSeleccionado
        {
            get => _papelSeleccionado;
            set => SetProperty(ref _papelSeleccionado, value);
        }

        private Archivo _archivo;

        public Archivo archivo
        {
            get => _archivo;
            set => SetProperty(ref _archivo, value);
        }

        private ObservableCollection<Localidad> _Localidads;

        public ObservableCollection<Localidad> Localidads
        {
            get => _Localidads;
            set => SetProperty(ref _Localidads, value);
        }

        private Localidad _localidadSeleccionada;

        /// <summary>
        /// Site chosen by the user. Its position in Localidads is what gets saved, so the list
        /// order must stay the same between loads for the saved index to pick the same site.
        /// </summary>
        public Localidad localidadSeleccionada
        {
            get => _localidadSeleccionada;
            set => SetProperty(ref _localidadSeleccionada, value);
        }


        private String _title;

        public String Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private String _extension;

        public String extension
        {
            get => _extension;
            set => SetProperty(ref _extension, value);
        }

        private String _nombreArchivo;

        public String nombreArchivo
        {
            get => _nombreArchivo;
            set => SetProperty(ref _nombreArchivo, value);
        }

        private String _jwt;

        /// <summary>
        /// Token read once in the constructor and passed to the configuration, upload and job
        /// requests.
        /// </summary>
        public String jwt
        {
            get => _jwt;
            set => SetProperty(ref _jwt, value);
        }

        private String _llave;

        public String llave
        {
            get => _llave;
            set => SetProperty(ref _llave, value);
        }

        private String _PdfViewSource1;

        public String PdfViewSource1
        {
            get => _PdfViewSource1;
            set => SetProperty(ref _PdfViewSource1, value);
        }

        private String _PdfViewSource;

        /// <summary>
        /// URL for the bundled pdf.js viewer, with the saved file as its file parameter; only
        /// MostrarPDF sets it, and only on Android.
        /// </summary>
        public String PdfViewSource

        {
            get => _PdfViewSource;
            set => SetProperty(ref _PdfViewSource, value);
        }

        private String _idTrabajo;

        public String idTrabajo
        {
            get => _idTrabajo;
            set => SetProperty(ref _idTrabajo, value);
        }

        private Int64 _indice;

        public Int64 indice
        {
            get => _indice;
            set => SetProperty(ref _indice, value);
        }

        private Int32 _paginas;

        /// <summary>
        /// Page count found by ObtenerPaginas. It is the upper bound for both ends of the range,
        /// and the last page sent when all pages are chosen.
        /// </summary>
        public Int32 paginas
        {
            get => _paginas;
            set => SetProperty(ref _paginas, value);
        }

        private Boolean _permisoColor;

        /// <summary>
        /// Set from the server configuration in AjustesConfiguracion, while PermisoColor below is
        /// read from preferences in OpcionesDefault; the two are kept separately, as are
        /// permisoSimplex and PermisoSimplex.
        /// </summary>
        public Boolean permisoColor
        {
            get => _permisoColor;
            set => SetProperty(ref _permisoColor, value);
        }

        private Boolean _permisoSimplex;

        public Boolean permisoSimplex
        {
            get => _permisoSimplex;
            set => SetProperty(ref _permisoSimplex, value);
        }

        private String _textoPaginas;

        public String textoPaginas
        {
            get => _textoPaginas;
            set => SetProperty(ref _textoPaginas, value);
        }

        private Boolean _todasPaginas;

        /// <summary>
        /// When true, the job covers 1 to paginas and the typed range is ignored.
        /// </summary>
        public Boolean todasPaginas
        {
            get => _todasPaginas;
            set => SetProperty(ref _todasPaginas, value);
        }

        private Boolean _noTodasPaginas;

        public Boolean noTodasPaginas
        {
            get => _noTodasPaginas;
            set => SetProperty(ref _noTodasPaginas, value);
        }

        private Int32 _pagInicial;

        public Int32 pagInicial
        {
            get => _pagInicial;
            set => SetProperty(ref _pagInicial, value);
        }

        private Int32 _pagFinal;

        public Int32 pagFinal
        {
            get => _pagFinal;
            set => SetProperty(ref _pagFinal, value);
        }

        private Boolean _ColorActivado;

        public Boolean ColorActivado
        {
            get => _ColorActivado;
            set => SetProperty(ref _ColorActivado, value);
        }

        private Boolean _DuplexActivado;

        public Boolean DuplexActivado
        {
            get => _DuplexActivado;
            set => SetProperty(ref _DuplexActivado, value);
        }

        private Boolean _PermisoSimplex;

        public Boolean PermisoSimplex
        {
            get => _PermisoSimplex;
            set => SetProperty(ref _PermisoSimplex, value);
        }

        private Boolean _PermisoColor;

        public Boolean PermisoColor
        {
            get => _PermisoColor;
            set => SetProperty(ref _PermisoColor, value);
        }

        private Boolean _DuplexVertical;

        /// <summary>
        /// Together with DuplexActivado this encodes the duplex mode: off is 0, vertical is 1,
        /// anything else is 2, the same codes that are stored under prefModo.
        /// </summary>
        public Boolean DuplexVertical
        {
            get => _DuplexVertical;
            set => SetProperty(ref _DuplexVertical, value);
        }

        private Boolean _DuplexHorizontal;

        public Boolean DuplexHorizontal
        {
            get => _DuplexHorizontal;
            set => SetProperty(ref _DuplexHorizontal, value);
        }

        private Boolean _unaUbicacion;

        /// <summary>
        /// True only when more than one site was returned.
        /// </summary>
        public Boolean unaUbicacion
        {
            get => _unaUbicacion;
            set => SetProperty(ref _unaUbicacion, value);
        }


        public EnviarPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            Title = nombreArchivo;
            // Each async Command runs through RunSafe; Execute starts the task without waiting for
            // it, so callers carry on before the request ends.
            PostPdfCommand = new Command(async () => await RunSafe(PostPdf()));
            GetConfiguracionCommand = new Command(async () => await RunSafe(GetConfiguracion()));

            EnviarCommand = new DelegateCommand(EnviarPDF);
            VistaCommand = new DelegateCommand(VistaPrevia);
            PagInicialCommand = new DelegateCommand(CambioPagInicial);
            PagFinalCommand = new DelegateCommand(CambioPagFinal);
            LocalidadCommand = new DelegateCommand(CambiarLocalidad);
            CambiarLocalidadCommand = new Command(async () => await RunSafe(EjecutarCambiarLocalidad()));
            PostQrCommand = new Command(async () => await RunSafe(PostQrLogin()));
            jwt = Utilidades.ObtenerToken();
        }

        public void OnAppearing()
        {
            // The configuration and site requests are started back to back and run at the same
            // time; neither waits for the other.
            GetConfiguracionCommand.Execute(null);
            PostQrCommand.Execute(null);
        }

        private void OpcionesDefault()
        {
            pagInicial = 1;
            // Resets the range to the whole document; with 12 pages, for example, the range is
            // 1–12 and the label is the resource text followed by (12).
            pagFinal = paginas;
            todasPaginas = true;
            textoPaginas = AppResources.TodasPag + " (" + pagFinal + ")";

            bool prefColor = Preferences.Get("prefColor", false);
            // Missing preferences give colour off and mode 1, which means duplex on with vertical
            // binding.
            int modoDuplex = Preferences.Get("prefModo", 1);


            ColorActivado = prefColor;

            // Same codes that PostTrabajo sends: 0 means single-sided, 1 means vertical duplex,
            // and any other value means duplex with DuplexVertical false.
            if (modoDuplex == 0)
            {
                DuplexActivado = false;
            }
            else if (modoDuplex == 1)
            {
                DuplexActivado = true;
                DuplexVertical = true;
            }
            else
            {
                DuplexActivado = true;
                DuplexVertical = false;
            }

            PermisoColor = Preferences.Get("permisoColor", false);
            PermisoSimplex = Preferences.Get("permisoSimplex", false);
        }

        /// <summary>
        /// Clamps the start page into 1..paginas, independently of pagFinal; with 10 pages, 15
        /// becomes 10 and -2 becomes 1.
        /// </summary>
        private void CambioPagInicial()
        {
            if (pagInicial < 1)
            {
                pagInicial = 1;
                return;
            }

            // If paginas is 0, a positive value is pulled down to 0, because the lower-bound check
            // has already returned for values below 1.
            if (pagInicial > paginas)
            {
                pagInicial = paginas;
            }
        }

        /// <summary>
        /// Applies the same clamping as CambioPagInicial, to the end page.
        /// </summary>
        private void CambioPagFinal()
        {
            if (pagFinal < 1)
            {
                pagFinal = 1;
                return;
            }

            if (pagFinal > paginas)
            {
                pagFinal = paginas;
            }
        }

        private async void VistaPrevia()

        {
            // Saving the copy to disk needs storage write permission; without it the user is told
            // and nothing is saved.
            var status = await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.StorageWrite>();

            if (status != PermissionStatus.Granted)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Aviso, AppResources.PermisoEscritura,
                    AppResources.Ok);
                return;
            }

            using (var memoryStream = new MemoryStream())
            {
                // The copy starts at sPdf's current position, which ObtenerPaginas leaves at 0;
                // sPdf is then rewound so the upload still reads it from the start.
                await sPdf.CopyToAsync(memoryStream);
                sPdf.Seek(0, SeekOrigin.Begin);
                // A new GUID name for each preview keeps one saved copy from replacing another.
                await CrossXamarinFormsSaveOpenPDFPackage.Current.SaveAndView(Guid.NewGuid().ToString() + ".pdf",
                    "application/pdf", memoryStream);
            }
        }

        public async Task PostQrLogin()
        {
            var dominio = new Dominio();
            // The full scanned QR string, or an empty string when none is saved, identifies the
            // domain whose sites are requested.
            dominio.Id = Preferences.Get("qrCompleto", "");

            HttpResponseMessage response = await ApiManager.PostQrLogin(dominio);

            if (response.IsSuccessStatusCode)
            {
                var responseString = await response.Content.ReadAsStringAsync();
                Localidades localidades = await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<Localidades>(responseString);
                });

                // Replaces the whole collection, so bindings get one change notification rather
                // than one per item.
                Localidads = new ObservableCollection<Localidad>(localidades.lista);

                if (Localidads.Count < 1)
                {
                    _userDialogs.Toast(AppResources.NoLocalidades, TimeSpan.FromSeconds(3));
                }
                else
                {
                    if (Localidads.Count == 1)
                        unaUbicacion = false;
                    else
                        unaUbicacion = true;

                    // The saved site index reselects the site; an index past the end of a
                    // shorter list than before selects the first site.
                    var indice = Preferences.Get("indiceLocalidad", 0);
                    
                    // ElementAtOrDefault also returns null for a negative index, so a -1 stored by
                    // IndexOf for a missing item falls back to the first site as well.
                    localidadSeleccionada = Localidads.ElementAtOrDefault(indice) ?? Localidads[0];
                }
            }
            else
            {
                // A failed request shows the same toast as an empty list.
                _userDialogs.Toast(AppResources.NoLocalidades, TimeSpan.FromSeconds(3));
            }
        }

        /// <summary>
        /// Bound command entry point; it only starts the async save and returns.
        /// </summary>
        public void CambiarLocalidad()
        {
            CambiarLocalidadCommand.Execute(null);
        }

        public async Task EjecutarCambiarLocalidad()
        {
            if (localidadSeleccionada != null)
            {
                try
                {
                    _userDialogs.ShowLoading(AppResources.Cargando);
                    // The site identifier becomes the stored domain. If SecureStorage throws, the
                    // catch hides the overlay and shows an alert instead.
                    await SecureStorage.SetAsync("Dominio", localidadSeleccionada.identificador);

                    // IndexOf gives -1 when the item is not in the list; PostQrLogin then selects
                    // the first site on the next load.
                    Preferences.Set("indiceLocalidad", Localidads.IndexOf(localidadSeleccionada));
                    _userDialogs.HideLoading();
                }
                catch (Exception ex)
                {
                    _userDialogs.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoInfoUbicacion,
                        AppResources.Ok);
                    Console.WriteLine(ex.Message);
                }

            }
            else
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.UbicacionRequerida,
                    AppResources.Ok);
            }
        }

        /// <summary>
        /// Android only: writes the stream to a file through the platform ILocalFileProvider on a
        /// worker thread and points the web viewer at it. Without a provider, or when the returned
        /// path is empty, it returns with the sources unchanged; on other platforms it sets
        /// nothing.
        /// </summary>
        private async void MostrarPDF()
        {
            var localUri = String.Empty;

            if (Device.RuntimePlatform == Device.Android)
            {
                var fileProvider = DependencyService.Get<ILocalFileProvider>();

                if (fileProvider == null)
                {
                    return;
                }

                string fileName = Guid.NewGuid().ToString();

                // SaveFileToDisk reads sPdf from its current position; the stream is not rewound
                // here.
                localUri = await Task.Run(() => { return fileProvider.SaveFileToDisk(sPdf, fileName + ".pdf"); });

                if (String.IsNullOrWhiteSpace(localUri))
                {
                    return;
                }
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                PdfViewSource1 = WebUtility.UrlEncode(localUri);
                // The path is URL-encoded so its characters survive as the viewer's file query
                // parameter.
                PdfViewSource = "file:///android_asset/pdfjs/web/viewer.html?file=file:///" +
                                WebUtility.UrlEncode(localUri);
            }
        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {
            // Reads the three parameters passed by the previous page; a missing or wrongly typed
            // value becomes null through as, and ObtenerPaginas calls Seek on sPdf, so the stream
            // must be present.
            nombreArchivo = parameters["nombreArchivo"] as String;
            sPdf = parameters["streamArchivo"] as Stream;
            extension = parameters["extension"] as String;

            // Page counting starts here and is not awaited, because ObtenerPaginas is async void.
            ObtenerPaginas();
        }

        public void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        public void OnDisappearing()
        {
            Console.WriteLine("disEnviar");
        }


        /// <summary>
        /// Fetches settings for the stored domain with the token; a success is deserialized and
        /// applied, and a failure only shows a one-second toast.
        /// </summary>
        public async Task GetConfiguracion()
        {
            HttpResponseMessage configuracionResponse =
                await ApiManager.GetConfiguracion(Utilidades.ObtenerDominio(), jwt);

            var responseString = await configuracionResponse.Content.ReadAsStringAsync();

            if (configuracionResponse.IsSuccessStatusCode)
            {
                responseString = await configuracionResponse.Content.ReadAsStringAsync();
                // Parsing runs on a thread-pool thread through Task.Run, and the result is
                // assigned after the await, as with the other responses.
                ConfigGeneral = await Task.Run(() => { return JsonConvert.DeserializeObject<ConfiguracionGeneral>(responseString); });
                AjustesConfiguracion();
            }
            else
            {
                _userDialogs.Toast(AppResources.NoConfiguracion, TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Navigates to the tab page once PostPdf finishes, whether or not the upload and job
        /// succeeded; failures are reported by alerts inside PostPdf and PostTrabajo.
        /// </summary>
        private async void EnviarPDF()
        {
            await PostPdf();
            await _navigationService.NavigateAsync("/NavPage/TabsPage");
        }

        public async Task PostPdf()
        {
            // The loading overlay stays up through both the upload and the job request;
            // PostTrabajo hides it.
            _userDialogs.ShowLoading(AppResources.Enviando);

            StreamContent scontent = new StreamContent(sPdf);
            // Name and extension are joined with nothing between them, so any dot must already be
            // part of extension.
            String nombre = nombreArchivo + extension;

            HttpResponseMessage postPdfResponse = await ApiManager.PostPdf(scontent, nombre, jwt);


            if (postPdfResponse.IsSuccessStatusCode)
            {
                var responseString = await postPdfResponse.Content.ReadAsStringAsync();
                archivo = await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<Archivo>(responseString);
                });


                // The job refers to the uploaded file by the user, name, type and path returned
                // here, so it can only be posted after a successful upload.
                await PostTrabajo();
            }
            else
            {
                _userDialogs.HideLoading();

                await _userDialogs.AlertAsync(AppResources.NoEnviar, AppResources.Aviso,
                    AppResources.Aceptar);

                Console.WriteLine(AppResources.Error);
            }
        }

        public async Task PostTrabajo()
        {
            DatosTrabajo datosTrabajo = new DatosTrabajo();
            datosTrabajo.dominio = Utilidades.ObtenerDominio().Id;
            datosTrabajo.indiceUsuario = archivo.Usuario;
            datosTrabajo.nombreTrabajo = archivo.Nombre;
            // The numeric type from the upload response is cast to the grTipoArchivo enum.
            datosTrabajo.tipoArchivo = (grTipoArchivo) archivo.Tipo;
            datosTrabajo.rutaArchivo = archivo.Ruta;
            datosTrabajo.indiceTamPapel = 1;

            if (papelSeleccionado != null)
            {
                datosTrabajo.indiceTamPapel = papelSeleccionado.indiceTamPapel;
            }

            // Example: with 12 pages and a typed range of 3–5, todasPaginas true sends 1–12, and
            // false sends 3–5.
            if (todasPaginas)
            {
                datosTrabajo.paginaInicial = 1;
                datosTrabajo.paginaFinal = paginas;
            }
            else
            {
                datosTrabajo.paginaInicial = pagInicial;
                datosTrabajo.paginaFinal = pagFinal;
            }

            datosTrabajo.color = ColorActivado;


            if (!DuplexActivado)
            {
                datosTrabajo.duplex = 0;
            }
            else
            {
                if (DuplexVertical)
                    datosTrabajo.duplex = 1;
                else
                    datosTrabajo.duplex = 2;
            }

            HttpResponseMessage postTrabajoResponse = await ApiManager.PostTrabajo(datosTrabajo, jwt);


            if (postTrabajoResponse.IsSuccessStatusCode)
            {
                var responseString = await postTrabajoResponse.Content.ReadAsStringAsync();

                // Hidden before parsing, so the toast or alerts that follow appear without the
                // overlay.
                _userDialogs.HideLoading();

                TrabajoRecibido trabajoRecibido = await Task.Run(() =>
                {
                    return JsonConvert.DeserializeObject<TrabajoRecibido>(responseString);
                });


                // A cancelled session logs the user out regardless of the other flags, which are
                // still checked afterwards.
                if (trabajoRecibido.sesionCancelada)
                {
                    CerrarSesion();
                }

                // Only the first true flag, in the order sent, protected, recovery error, is
                // reported; if none is set, no message appears.
                if (trabajoRecibido.enviado)
                {
                    _userDialogs.Toast(AppResources.Completado, TimeSpan.FromSeconds(2));
                }
                else if (trabajoRecibido.protegido)
                {
                    await _userDialogs.AlertAsync(AppResources.ArchivoProtegido, AppResources.Error,
                        AppResources.Aceptar);
                }
                else if (trabajoRecibido.errorRecuperacion)
                {
                    await _userDialogs.AlertAsync(AppResources.NoProcesar, AppResources.Aviso,
                        AppResources.Aceptar);
                }
            }
            else
            {
                _userDialogs.HideLoading();
                await _userDialogs.AlertAsync(AppResources.NoProcesar, AppResources.Aviso, AppResources.Aceptar);
                Console.WriteLine(AppResources.Error);
            }
        }

        /// <summary>
        /// Clears the authorised flag and navigates to the QR login with an absolute route, which
        /// in Prism replaces the navigation stack.
        /// </summary>
        public async void CerrarSesion()
        {
            Preferences.Set("autorizado", false);
            await _navigationService.NavigateAsync("/QrLoginPage");
        }

        /// <summary>
        /// Counts pages by scanning the PDF's raw text for page objects, then applies the default
        /// options, which depend on that count.
        /// </summary>
        public async void ObtenerPaginas()
        {
            sPdf.Seek(0, SeekOrigin.Begin);
            String contenidoPdf = null;
            // Reads a copy because disposing the StreamReader also closes its stream; sPdf stays
            // open and is rewound for later use.
            sPdf2 = new MemoryStream();
            await sPdf.CopyToAsync(sPdf2);
            sPdf.Seek(0, SeekOrigin.Begin);

            sPdf2.Seek(0, SeekOrigin.Begin);
            using (var reader = new StreamReader(sPdf2))
            {
                try
                {
                    // The bytes are decoded as text; the pattern only needs the ASCII keywords, so
                    // how other bytes decode does not affect the count.
                    contenidoPdf = reader.ReadToEnd();
                }
                catch (Exception ex)
                {
                    await _userDialogs.AlertAsync(AppResources.NoProcesar, AppResources.Aviso, AppResources.Aceptar);
                    
                    Console.WriteLine(ex.Message.ToString());
                }
            }

            // Matches /Type /Page followed by any character except s, so page tree nodes are
            // skipped: /Type /Page>> counts and /Type /Pages does not.
            Regex regexPaginas = new Regex("/Type\\s*/Page[^s]");
            var matches = regexPaginas.Matches(contenidoPdf);
            paginas = matches.Count;
            OpcionesDefault();
        }

        /// <summary>
        /// A blocked user is sent to the QR login, and blocked printing sends the user to the tab
        /// page, each after an alert; otherwise the permissions and paper sizes are applied.
        /// </summary>
        private void AjustesConfiguracion()
        {
            if (ConfigGeneral.bloqueoUsuario)
            {
                NavMensaje(AppResources.UsDeshabilitado, "/QrLoginPage");
            }

            if (ConfigGeneral.bloqueoImpresion)
            {
                NavMensaje(AppResources.ImpDeshabilitada, "/NavPage/TabsPage");
            }
            else
            {
                permisoColor = ConfigGeneral.permitirColor;
                permisoSimplex = ConfigGeneral.permitirSimplex;
                Papeles = new ObservableCollection<TamPapel>(ConfigGeneral.tamPapeles);
                // The saved paper index is used only when it is below the list size; with three
                // sizes, a saved 5 leaves the first size selected.
                papelSeleccionado = Papeles[0];
                int indice = Preferences.Get("indicePapel", 0);
                if (indice < Papeles.Count)
                {
                    papelSeleccionado = Papeles[indice];
                }
            }
        }

        /// <summary>
        /// Waits for the user to close the alert before navigating; callers do not wait for it,
        /// because it is async void.
        /// </summary>
        public async void NavMensaje(String mensaje, String pagina)
        {
            await Application.Current.MainPage.DisplayAlert(AppResources.Aviso, mensaje, AppResources.Ok);
            await _navigationService.NavigateAsync(pagina);
        }
    }
}
