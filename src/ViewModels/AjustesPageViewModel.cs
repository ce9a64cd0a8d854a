/*
 * Holds the settings screen's state: the user's profile text, colour and simplex permissions,
 * paper, colour and duplex choices, print and scan totals, a five-leaf rating and the list of
 * locations. On appearing it fetches the general configuration and the location list through
 * ApiManager, each run inside RunSafe. AjustesConfiguracion then fills the pickers from the
 * configuration and reselects the user's earlier choices from Preferences. OnDisappearing writes
 * those choices back as indexes and numbers, so the write order must match the read order.
 * Changing location stores the chosen identifier in secure storage, and closing clears
 * authorisation and returns to the QR login page.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.AppModel;
using Prism.Commands;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Navigation;
using CalvoLia.Models;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Acr.UserDialogs;
using CalvoLia.Resx;
using System.Linq;

namespace CalvoLia.ViewModels
{
	internal class AjustesPageViewModel : BaseViewModel, INavigationAware, IPageLifecycleAware
	{
        private readonly INavigationService _navigationService;
        /// <summary>
        /// These option objects are created again on every configuration load. The pickers hold
        /// these instances, and OnDisappearing tells them apart by nombre rather than by reference.
        /// </summary>
        TamPapel Negro, Color;
        TamPapel Simplex, DupVert, DupHor;

        private TamPapel _colorSeleccionado;
        private TamPapel _modoSeleccionado;
        private TamPapel _papelSeleccionado;

        private ObservableCollection<TamPapel> _Papeles;
        private ObservableCollection<TamPapel> _Colores;
        private ObservableCollection<TamPapel> _Modos;

        private ConfiguracionGeneral _ConfigGeneral;

        private ObservableCollection<Localidad> _Localidads;
        private Localidad _localidadSeleccionada;
        private Dominio _dominioCompleto;

        private string _nombreUsuario;
        private string _usuarioUsuario;
        private bool _permisoSimplex;
        private bool _permisoColor;
        private string _textoColor;
        private string _textoSimplex;
        private string _correoUsuario;
        private string _jwt;
        /// <summary>
        /// Read once in the constructor from "indiceUsuario", with 1 used when nothing is stored.
        /// </summary>
        private long _indice;
        private string _hoja1;
        private string _hoja2;
        private string _hoja3;
        private string _hoja4;
        private string _hoja5;
        private int _cuentaColor;
        private int _cuentaSimplex;
        private int _cuentaDuplex;
        private int _cuentaEscaner;
        private int _cuentaImpresiones;
        private int _cuentaHojas;
        private int _cuentaNegro;
        private decimal _cuentaCobertura;
        private decimal _cuentaCosto;
        private bool _mostrarCosto;

        private bool _comportamientoHabilitado;
        private bool _punto0;
        private bool _punto1;
        private bool _punto2;
        private bool _punto3;
        private bool _punto4;
        private bool _punto5;
        private bool _todosPuntos;
        private bool _unaUbicacion;

        /// <summary>
        /// Each of these commands wraps an async method in RunSafe, so an exception it throws
        /// becomes the generic error alert instead of a crash.
        /// </summary>
        public System.Windows.Input.ICommand GetConfiguracionCommand { get; set; }
        public System.Windows.Input.ICommand PostQrCommand { get; set; }
        public System.Windows.Input.ICommand CambiarLocalidadCommand { get; set; }

        /// <summary>
        /// LocalidadCommand only forwards to CambiarLocalidadCommand, so a location change still
        /// passes through RunSafe.
        /// </summary>
        public DelegateCommand LocalidadCommand { get; }
        public DelegateCommand CerrarCommand { get; }

        public TamPapel colorSeleccionado
        {
            get { return _colorSeleccionado; }
            set { SetProperty(ref _colorSeleccionado, value); }
        }

        public TamPapel modoSeleccionado
        {
            get { return _modoSeleccionado; }
            set { SetProperty(ref _modoSeleccionado, value); }
        }

        public TamPapel papelSeleccionado
        {
            get { return _papelSeleccionado; }
            set { SetProperty(ref _papelSeleccionado, value); }
        }

        public ObservableCollection<TamPapel> Papeles
        {
            get { return _Papeles; }
            set { SetProperty(ref _Papeles, value); }
        }

        public ObservableCollection<TamPapel> Colores
        {
            get { return _Colores; }
            set { SetProperty(ref _Colores, value); }
        }

        public ObservableCollection<TamPapel> Modos
        {
            get { return _Modos; }
            set { SetProperty(ref _Modos, value); }
        }

        public ConfiguracionGeneral ConfigGeneral
        {
            get { return _ConfigGeneral; }
            set { SetProperty(ref _ConfigGeneral, value); }
        }

        public ObservableCollection<Localidad> Localidads
        {
            get { return _Localidads; }
            set { SetProperty(ref _Localidads, value); }
        }

        public Localidad localidadSeleccionada
        {
            get { return _localidadSeleccionada; }
            set { SetProperty(ref _localidadSeleccionada, value); }
        }

        public Dominio dominioCompleto
        {
            get { return _dominioCompleto; }
            set { SetProperty(ref _dominioCompleto, value); }
        }

        public string nombreUsuario
        {
            get { return _nombreUsuario; }
            set { SetProperty(ref _nombreUsuario, value); }
        }

        public string usuarioUsuario
        {
            get { return _usuarioUsuario; }
            set { SetProperty(ref _usuarioUsuario, value); }
        }

        public bool permisoSimplex
        {
            get { return _permisoSimplex; }
            set { SetProperty(ref _permisoSimplex, value); }
        }

        public bool permisoColor
        {
            get { return _permisoColor; }
            set { SetProperty(ref _permisoColor, value); }
        }

        public string textoColor
        {
            get { return _textoColor; }
            set { SetProperty(ref _textoColor, value); }
        }

        public string textoSimplex
        {
            get { return _textoSimplex; }
            set { SetProperty(ref _textoSimplex, value); }
        }

        public string correoUsuario
        {
            get { return _correoUsuario; }
            set { SetProperty (ref _correoUsuario, value); }
        }

        public string jwt
        {
            get { return _jwt; }
            set { SetProperty(ref _jwt, value); }
        }

        public long indice
        {
            get { return _indice; }
            set { SetProperty(ref _indice, value); }
        }

        public string hoja1
        {
            get { return _hoja1; }
            set { SetProperty(ref _hoja1, value); }
        }

        public string hoja2
        {
            get { return _hoja2; }
            set { SetProperty(ref _hoja2, value); }
        }

        public string hoja3
        {
            get { return _hoja3; }
            set { SetProperty(ref _hoja3, value); }
        }

        public string hoja4
        {
            get { return _hoja4; }
            set { SetProperty(ref _hoja4, value); }
        }

        public string hoja5
        {
            get { return _hoja5; }
            set { SetProperty(ref _hoja5, value); }
        }

        public int cuentaColor
        {
            get { return _cuentaColor; }
            set { SetProperty(ref _cuentaColor, value); }
        }

        public int cuentaSimplex
        {
            get { return _cuentaSimplex; }
            set { SetProperty(ref _cuentaSimplex, value); }
        }

        public int cuentaDuplex
        {
            get { return _cuentaDuplex; }
            set { SetProperty(ref _cuentaDuplex, value); }
        }
        public int cuentaEscaner
        {
            get { return _cuentaEscaner; }
            set { SetProperty(ref _cuentaEscaner, value); }
        }
        public int cuentaImpresiones
        {
            get { return _cuentaImpresiones; }
            set { SetProperty(ref _cuentaImpresiones, value); }
        }
        public int cuentaHojas
        {
            get { return _cuentaHojas; }
            set { SetProperty(ref _cuentaHojas, value); }
        }
        public int cuentaNegro
        {
            get { return _cuentaNegro; }
            set { SetProperty(ref _cuentaNegro, value); }
        }
        public decimal cuentaCobertura
        {
            get { return _cuentaCobertura; }
            set { SetProperty(ref _cuentaCobertura, value); }
        }
        public decimal cuentaCosto
        {
            get { return _cuentaCosto; }
            set { SetProperty(ref _cuentaCosto, value); }
        }
        public bool mostrarCosto
        {
            get { return _mostrarCosto; }
            set { SetProperty(ref _mostrarCosto, value); }
        }

        public bool comportamientoHabilitado
        {
            get { return _comportamientoHabilitado; }
            set { SetProperty(ref _comportamientoHabilitado, value); }
        }
        public bool punto0
        {
            get { return _punto0; }
            set { SetProperty(ref _punto0, value); }
        }
        public bool punto1
        {
            get { return _punto1; }
            set { SetProperty(ref _punto1, value); }
        }
        public bool punto2
        {
            get { return _punto2; }
            set { SetProperty(ref _punto2, value); }
        }
        public bool punto3
        {
            get { return _punto3; }
            set { SetProperty(ref _punto3, value); }
        }
        public bool punto4
        {
            get { return _punto4; }
            set { SetProperty(ref _punto4, value); }
        }
        public bool punto5
        {
            get { return _punto5; }
            set { SetProperty(ref _punto5, value); }
        }
        public bool todosPuntos
        {
            get { return _todosPuntos; }
            set { SetProperty(ref _todosPuntos, value); }
        }
        public bool unaUbicacion
        {
            get { return _unaUbicacion; }
            set { SetProperty(ref _unaUbicacion, value); }
        }

        /// <summary>
        /// Taken from the Acr.UserDialogs singleton when the object is built; it is used for toasts
        /// and the loading indicator.
        /// </summary>
        IUserDialogs _userDialogs = UserDialogs.Instance;

        /// <summary>
        /// The token is read once here, and every later GetConfiguracion call sends that same
        /// value. Both permission flags start false until AjustesConfiguracion reads the stored
        /// ones.
        /// </summary>
        public AjustesPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;
            this.CerrarCommand = new DelegateCommand(this.Cerrar);
            LocalidadCommand = new DelegateCommand(this.CambiarLocalidad);
            this.CambiarLocalidadCommand = new Xamarin.Forms.Command(async () => await RunSafe(EjecutarCambiarLocalidad()));
            this.PostQrCommand = new Xamarin.Forms.Command(async () => await RunSafe(PostQrLogin()));
            this.GetConfiguracionCommand = new Xamarin.Forms.Command(async () => await RunSafe(GetConfiguracion()));
            jwt = Utilidades.ObtenerToken();
            indice = Preferences.Get("indiceUsuario", 1L);

            permisoColor = false;
            permisoSimplex = false;

        }

        /// <summary>
        /// Both commands start at once. Each one builds its task before RunSafe checks IsBusy, so
        /// PostQrLogin still runs even when the first call has already set IsBusy.
        /// </summary>
        public void OnAppearing()
        {
            //Arranque de comandos
            this.GetConfiguracionCommand.Execute(null);
            this.PostQrCommand.Execute(null);
        }
        /// <summary>
        /// Needs ConfigGeneral to be set first; GetConfiguracion calls this only after a successful
        /// deserialisation. It reads the profile and permissions from Preferences, then rebuilds
        /// every collection and reselects from the stored preferences.
        /// </summary>
        private void AjustesConfiguracion()
        {            
            nombreUsuario = Preferences.Get("nombreUsuario", "Nombre Apellido");
            usuarioUsuario = Preferences.Get("usuarioUsuario", "Nombre de Usuario");
            correoUsuario = Preferences.Get("correoUsuario","correo@dominio.com");
            permisoColor = Preferences.Get("permisoColor", false);
            permisoSimplex = Preferences.Get("permisoSimplex", false);
            // The label text follows the stored permission flag, not the server configuration.
            if (permisoColor)
            {
                textoColor = AppResources.ColHabilitado;
            }
            else
            {
                textoColor = AppResources.ColDeshabilitado;
            }
            if (permisoSimplex)
            {
                textoSimplex = AppResources.SimHabilitado;
            }
            else
            {
                textoSimplex = AppResources.SimDeshabilitado;
            }

            // The paper list is replaced on each load, so the earlier selection object is dropped
            // and chosen again from the stored index.
            Papeles = new ObservableCollection<TamPapel>(ConfigGeneral.tamPapeles);
            // The stored paper index is used against the server's list of sizes, whose order must
            // match the order in place when the index was saved. An index past the end of a
            // shorter list selects the first size.
            papelSeleccionado = Papeles.ElementAtOrDefault(Preferences.Get("indicePapel", 0)) ?? Papeles[0];
            // Only nombre is set on these local options. Their display strings are the same ones
            // OnDisappearing compares against when it saves.
            Negro = new TamPapel()
            {
                nombre = AppResources.Negro,
            };
            Color = new TamPapel()
            {
                nombre = AppResources.Colorminus,
            };
            // Black is always at index 0. Colour is appended at index 1 only when the user has
            // colour permission, so prefColor = true maps to index 1, or to black without it.
            Colores = new ObservableCollection<TamPapel>();
            Colores.Add(Negro);
            if (permisoColor)
                Colores.Add(Color);

            if (!Preferences.Get("prefColor", false))
            {
                colorSeleccionado = Colores[0];
            }
            else
                colorSeleccionado = permisoColor ? Colores[1] : Colores[0];

            Simplex = new TamPapel()
            {
                nombre = AppResources.UnaCara,
            };
            DupVert = new TamPapel()
            {
                nombre = AppResources.DupVert,
            };
            DupHor = new TamPapel()
            {
                nombre = AppResources.DupHor,
            };

            // The order is fixed as DupVert, DupHor, then Simplex only when permitted. The numbers
            // stored in prefModo depend on this order. For example, 1 selects Modos[0] (DupVert),
            // 2 selects Modos[1] (DupHor), and any other value selects Modos[2] (Simplex), or
            // Modos[0] when Simplex is not permitted.
            Modos = new ObservableCollection<TamPapel>();
            Modos.Add(DupVert);
            Modos.Add(DupHor);
            if (permisoSimplex)
                Modos.Add(Simplex);

            // With nothing stored, 1 is used, so a first visit selects DupVert.
            int prefModo = Preferences.Get("prefModo", 1);

            if(prefModo == 1)
            {
                modoSeleccionado = Modos[0];
            }
            else if(prefModo == 2)
            {
                modoSeleccionado = Modos[1];
            }
            else
                modoSeleccionado = permisoSimplex ? Modos[2] : Modos[0];

            // The totals are derived from server counts. For example, negro 120 and color 30 give
            // cuentaImpresiones 150, and simplex 40 and duplex 25 give cuentaHojas 65.
            cuentaNegro = ConfigGeneral.negro;
            cuentaColor = ConfigGeneral.color;
            cuentaImpresiones = cuentaNegro + cuentaColor;
            cuentaSimplex = ConfigGeneral.simplex;
            cuentaDuplex = ConfigGeneral.duplex;
            cuentaHojas = cuentaSimplex + cuentaDuplex;
            cuentaEscaner = ConfigGeneral.escaner;
            cuentaCobertura = ConfigGeneral.coberturaPromedio;
            cuentaCosto = ConfigGeneral.costoTotal;
            // The cost is shown only when tarificacion is exactly true; any other value hides it.
            if(ConfigGeneral.tarificacion == true)
            {
                mostrarCosto = true;
            }
            else
            {
                mostrarCosto = false;
            }
            // A non-empty points list enables the rating block. Indices 0 to 5 are then read, so
            // the list must hold at least six entries.
            if (ConfigGeneral.puntosCalificacion.Count > 0)
            {
                comportamientoHabilitado = true;
                // All five leaves are reset to outlined first, and the all-points text hidden, so a
                // lower rating on reload leaves nothing behind from the earlier one.
                hoja1 = "leafRegular.png";
                hoja2 = "leafRegular.png";
                hoja3 = "leafRegular.png";
                hoja4 = "leafRegular.png";
                hoja5 = "leafRegular.png";
                todosPuntos = false;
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
                    todosPuntos = true;
                    hoja5 = "leafSolid.png";
                }

                // Each punto flag is true when its entry is 0, so a zero score turns that point's
                // flag on.
                if (ConfigGeneral.puntosCalificacion[0] == 0)
                    punto0 = true;
                else
                    punto0 = false;
                if (ConfigGeneral.puntosCalificacion[1] == 0)
                    punto1 = true;
                else
                    punto1 = false;
                if (ConfigGeneral.puntosCalificacion[2] == 0)
                    punto2 = true;
                else
                    punto2 = false;
                if (ConfigGeneral.puntosCalificacion[3] == 0)
                    punto3 = true;
                else
                    punto3 = false;
                if (ConfigGeneral.puntosCalificacion[4] == 0)
                    punto4 = true;
                else
                    punto4 = false;
                if (ConfigGeneral.puntosCalificacion[5] == 0)
                    punto5 = true;
                else
                    punto5 = false;
            }
            else
            {
                // With no points, only the enabling flag is cleared. The leaf images and punto
                // flags keep whatever values they had before.
                comportamientoHabilitado = false;
            }
        }

        /// <summary>
        /// An unsuccessful status shows a short toast and leaves the earlier configuration and
        /// pickers as they were. An exception from the request goes up to RunSafe, which shows the
        /// error alert.
        /// </summary>
        public async Task GetConfiguracion()
        {
            System.Net.Http.HttpResponseMessage configuracionResponse = await ApiManager.GetConfiguracion(Utilidades.ObtenerDominio(), jwt);
            String response = await configuracionResponse.Content.ReadAsStringAsync();
            if (configuracionResponse.IsSuccessStatusCode)
            {

                response = await configuracionResponse.Content.ReadAsStringAsync();

                // The JSON is parsed on a pool thread. Once awaited, AjustesConfiguracion
                // continues on the caller's context to update the bound properties.
                ConfigGeneral = await Task.Run(() => JsonConvert.DeserializeObject<ConfiguracionGeneral>(response));
                AjustesConfiguracion();
            }
            else
            {
                _userDialogs.Toast(
                AppResources.NoConfiguracion,
                TimeSpan.FromSeconds(1));


            }
        }

        /// <summary>
        /// Sends the stored "qrCompleto" value as the domain Id ("" when absent). On success it
        /// rebuilds the location list and reselects the stored location.
        /// </summary>
        public async Task PostQrLogin()
        {
            Dominio dominio = new Dominio();
            dominio.Id = Preferences.Get("qrCompleto", "");
            System.Net.Http.HttpResponseMessage qrLoginResponse = await ApiManager.PostQrLogin(dominio);
            if (qrLoginResponse.IsSuccessStatusCode)
            {
                String response = await qrLoginResponse.Content.ReadAsStringAsync();

                Localidades localidades = await Task.Run(() => JsonConvert.DeserializeObject<Localidades>(response));

                // The location list is always replaced, so an empty response also clears any
                // earlier list. The toast below then reports that no locations were found.
                Localidads = new ObservableCollection<Localidad>(localidades.lista);

                if (Localidads.Count < 1)
                {
                    _userDialogs.Toast(
                   AppResources.NoLocalidades,
                   TimeSpan.FromSeconds(3));
                }
                else
                {
                    // unaUbicacion is set true only when two or more locations came back; exactly
                    // one sets it false.
                    if(Localidads.Count == 1)
                    {
                        unaUbicacion = false;
                    }
                    else
                    {
                        unaUbicacion = true;
                    }
                    // The stored location index is applied to the freshly fetched list. An index
                    // past the end of a shorter list selects the first location.
                    int indice = Preferences.Get("indiceLocalidad", 0);
                    localidadSeleccionada = Localidads.ElementAtOrDefault(indice) ?? Localidads[0];
                }
            }
            else
            {
                _userDialogs.Toast(
                AppResources.NoLocalidades,
                TimeSpan.FromSeconds(3));

            }
        }

        public void CambiarLocalidad()
        {
            this.CambiarLocalidadCommand.Execute(null);
        }

        /// <summary>
        /// Needs a selected location; without one it only shows the required-location alert.
        /// </summary>
        public async Task EjecutarCambiarLocalidad()
        {
            if (localidadSeleccionada != null)
            {
                try
                {
                    _userDialogs.ShowLoading(AppResources.Cargando);
                    // The identifier is stored under the key "Dominio" in secure storage.
                    await SecureStorage.SetAsync("Dominio", localidadSeleccionada.identificador);
                    // The saved position is what PostQrLogin reads back as "indiceLocalidad" to
                    // reselect this location on the next load.
                    Preferences.Set("indiceLocalidad", Localidads.IndexOf(localidadSeleccionada));
                    _userDialogs.HideLoading();
                }
                catch (Exception ex)
                {
                    // A failure while storing the location closes the loading and shows an alert
                    // here, so it never reaches RunSafe.
                    _userDialogs.HideLoading();
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.NoInfoUbicacion, AppResources.Ok);
                    Console.WriteLine(ex.Message);
                }
            }
            else
            {
                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.UbicacionRequerida, AppResources.Ok);
            }

        }

        /// <summary>
        /// Clears the stored authorisation flag before leaving, so the flag is already false when
        /// the login page appears.
        /// </summary>
        public async void Cerrar()
        {
            Preferences.Set("autorizado", false);
            // The leading slash makes this an absolute Prism navigation, which replaces the
            // navigation stack instead of pushing onto it.
            await _navigationService.NavigateAsync("/QrLoginPage");
        }

        /// <summary>
        /// Left empty; the interface requires the handler, and loading is driven by OnAppearing
        /// instead.
        /// </summary>
        public void OnNavigatedFrom(INavigationParameters parameters)
        {

        }

        public void OnNavigatedTo(INavigationParameters parameters)
        {

        }

        /// <summary>
        /// Saves the picker choices in the forms AjustesConfiguracion reads back. A null selection,
        /// as when the configuration never loaded, leaves that stored value untouched.
        /// </summary>
        public void OnDisappearing()
        {
            
            if (papelSeleccionado != null)
            {
                // If the selection is not in the current list, IndexOf gives -1, which is stored.
                // On reload ElementAtOrDefault(-1) returns null, so the first paper size is
                // chosen.
                int indice = Papeles.IndexOf(papelSeleccionado);
                Preferences.Set("indicePapel", indice);
            }

            if (colorSeleccionado != null)
            {
                // Colour is recognised by its localised display name, so this comparison depends
                // on the same resource string that built the option.
                if(colorSeleccionado.nombre == AppResources.Colorminus)
                {
                    Preferences.Set("prefColor", true);
                }
                else
                    Preferences.Set("prefColor", false);
            }

            if(modoSeleccionado != null)
            {
                // UnaCara saves 0, DupVert 1, and anything else 2. On reload, 0 falls into the
                // final branch there and selects Simplex when permitted, and DupVert otherwise.
                if(modoSeleccionado.nombre == AppResources.UnaCara)
                {
                    Preferences.Set("prefModo", 0);
                }
                else if (modoSeleccionado.nombre == AppResources.DupVert)
                {
                    Preferences.Set("prefModo", 1);
                }
                else
                    Preferences.Set("prefModo", 2);
            }
        }
    }
}
