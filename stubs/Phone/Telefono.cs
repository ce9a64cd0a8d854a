// The phone stand-in (the Android/iOS host CalvoLia runs on): sets Xamarin.Forms up headless, creates App,
// shows its pages as text and passes the user's commands, scans, files and answers to it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CalvoLia.Services;
using Plugin.Connectivity;
using Plugin.XamarinFormsSaveOpenPDFPackage;
using Prism;
using Prism.Ioc;
using Prism.Navigation;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace CalvoLia.Phone
{
    public class Telefono : IDisposable, IQrScanningService, IUserDialogs, IPlatformInitializer
    {
        readonly HiloPrincipal _hilo = new HiloPrincipal();
        readonly List<string> _mensajes = new List<string>();
        readonly List<Page> _visibles = new List<Page>();
        string _cargando;
        string _pregunta;
        TaskCompletionSource<string> _respuesta;

        // What the last screen numbered, for the commands that name a number.
        readonly List<BindableObject> _campos = new List<BindableObject>();
        readonly List<Picker> _selectores = new List<Picker>();
        readonly List<BindableObject> _interruptores = new List<BindableObject>();
        readonly List<Element> _botones = new List<Element>();
        readonly List<(ListView lista, int indice)> _filas = new List<(ListView, int)>();

        public App App { get; private set; }

        /// <summary>The phone's main thread, where the app's UI work runs.</summary>
        public HiloPrincipal Hilo => _hilo;

        /// <summary>Starts the app against the server at apiUrl, with the phone's data in carpetaDatos.</summary>
        public Telefono(string apiUrl, string carpetaDatos)
        {
            Config.ApiUrl = apiUrl;
            FileSystem.AppDataDirectory = carpetaDatos;
            CrossConnectivity.Current.IsConnected = true;
            Permissions.Denied.Clear();
            _hilo.ErrorNoControlado += e => Mensaje("Error no controlado: " + e.GetBaseException().Message);
            _hilo.Invocar(() =>
            {
                Device.PlatformServices = new Plataforma(_hilo);
                DependencyService.Register<ISystemResourcesProvider, RecursosDelSistema>();
                DependencyService.RegisterSingleton<IQrScanningService>(this);
                ZXingScannerPage.Camera = ScanAsync;
                FilePicker.Picker = opciones => Preguntar("archivo (" + opciones?.PickerTitle + "): escriba la ruta del archivo");
                UserDialogs.Instance = this;
                CrossXamarinFormsSaveOpenPDFPackage.Current.Opened += AlAbrirArchivo;
                MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, AlMostrarAlerta);
                App = new App(this);
            });
            Asentar();
        }

        public void RegisterTypes(IContainerRegistry containerRegistry) { }

        // ---- The camera, the dialogs and the viewer, shown on the screen ----

        public Task<string> ScanAsync() => Preguntar("escaneo: escriba el texto del código QR");

        Task<string> Preguntar(string pregunta)
        {
            _pregunta = pregunta;
            _respuesta = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            return _respuesta.Task;
        }

        void Mensaje(string texto)
        {
            lock (_mensajes) _mensajes.Add(texto);
        }

        /// <summary>
        /// The dismiss timer is ignored. The toast becomes a line of the next screen, not a timed
        /// popup.
        /// </summary>
        public void Toast(string message, TimeSpan? dismissTimer = null) => Mensaje("Aviso breve: " + message);

        /// <summary>
        /// No spinner is shown. The title becomes a message and stays on each screen until
        /// HideLoading.
        /// </summary>
        public void ShowLoading(string title = null) => Mensaje("Cargando: " + (_cargando = title ?? ""));

        public void HideLoading() => _cargando = null;

        /// <summary>An alert is shown and the user taps its button once the app's current work is done.</summary>
        public Task AlertAsync(string message, string title = null, string okText = null)
        {
            // Acr.UserDialogs completes an alert when the user taps OK. This one completes on the
            // main thread's next turn, after the work already posted there has run.
            Mensaje("Alerta: " + title + ": " + message + " [" + okText + "]");
            var cerrada = new TaskCompletionSource<bool>();
            _hilo.Post(_ => cerrada.SetResult(false), null);
            return cerrada.Task;
        }

        public async Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null)
        {
            var respuesta = await Preguntar("confirmar: " + title + " " + message + " (" + okText + " / " + cancelText + ")");
            // The answer is typed, not tapped. The okText in any case, "si" or "sí" confirms.
            // Anything else, or an empty line (which becomes null), cancels.
            return respuesta != null && (respuesta.Equals(okText, StringComparison.OrdinalIgnoreCase) || respuesta == "si" || respuesta == "sí");
        }

        void AlMostrarAlerta(Page pagina, AlertArguments alerta)
        {
            Mensaje("Alerta: " + alerta.Title + ": " + alerta.Message + " [" + alerta.Cancel + "]");
            // A page's DisplayAlert is answered with false on the next turn, as if cancel were
            // tapped, instead of waiting for the user. So a two-button alert gives false here.
            _hilo.Post(_ => alerta.SetResult(false), null);
        }

        void AlAbrirArchivo(string ruta) => Mensaje("Visor: abierto " + ruta);

        // ---- Commands ----

        /// <summary>Answers the pending question, or runs the command; then gives the screen once the app has settled.</summary>
        public string Ejecutar(string linea)
        {
            linea = (linea ?? "").Trim();
            if (_respuesta != null)
            {
                var respuesta = _respuesta;
                _respuesta = null;
                _pregunta = null;
                respuesta.SetResult(linea == "" ? null : linea);
            }
            else if (linea != "")
            {
                var partes = linea.Split(' ', 2);
                var resto = partes.Length > 1 ? partes[1].Trim() : "";
                try
                {
                    if (partes[0] == "wait")
                        Thread.Sleep(TimeSpan.FromSeconds(double.Parse(resto, CultureInfo.InvariantCulture)));
                    else
                        _hilo.Invocar(() => { Recorrer(); Orden(partes[0], resto); });
                }
                catch (Exception e)
                {
                    Mensaje("Orden no válida: " + (e.InnerException ?? e).Message);
                }
            }
            Asentar();
            return Pantalla();
        }

        void Orden(string orden, string resto)
        {
            var numero = resto.Split(' ', 2);
            var valor = numero.Length > 1 ? numero[1] : "";
            switch (orden)
            {
                case "tap":
                    var boton = _botones.FirstOrDefault(b => TextoBoton(b) == resto)
                        ?? _botones.FirstOrDefault(b => string.Equals(TextoBoton(b), resto, StringComparison.OrdinalIgnoreCase))
                        ?? throw new ArgumentException("no hay botón " + resto);
                    if (boton is Button b2) b2.SendClicked();
                    else ((IMenuItemController)boton).Activate();
                    break;
                case "type":
                    var campo = _campos[int.Parse(numero[0]) - 1];
                    if (campo is Entry entrada) entrada.Text = valor;
                    else ((EntryCell)campo).Text = valor;
                    break;
                case "pick":
                    var selector = _selectores[int.Parse(numero[0]) - 1];
                    var opciones = Opciones(selector);
                    var indice = opciones.FindIndex(o => string.Equals(o, valor, StringComparison.OrdinalIgnoreCase));
                    if (indice < 0) throw new ArgumentException("no hay opción " + valor);
                    ((IElementController)selector).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    selector.SelectedIndex = indice;
                    ((IElementController)selector).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    break;
                case "switch":
                    var interruptor = _interruptores[int.Parse(numero[0]) - 1];
                    var encendido = valor == "on";
                    if (interruptor is Switch s) s.IsToggled = encendido;
                    else ((SwitchCell)interruptor).On = encendido;
                    break;
                case "item":
                    var (lista, fila) = _filas[int.Parse(resto) - 1];
                    lista.NotifyRowTapped(fila, null);
                    break;
                case "refresh":
                    (_filas.Select(f => f.lista).FirstOrDefault(l => l.IsPullToRefreshEnabled)
                        ?? throw new ArgumentException("no hay lista")).BeginRefresh();
                    break;
                case "tab":
                    var pestanas = _visibles.OfType<TabbedPage>().Last();
                    pestanas.CurrentPage = pestanas.Children.First(p => string.Equals(p.Title, resto, StringComparison.OrdinalIgnoreCase));
                    break;
                case "back":
                    var principal = Application.Current.MainPage;
                    if (principal.Navigation.ModalStack.Count > 0) principal.Navigation.PopModalAsync();
                    else _visibles.OfType<NavigationPage>().LastOrDefault()?.PopAsync();
                    break;
                case "share":
                    var datos = new MemoryStream(File.ReadAllBytes(resto));
                    App.sendArchivo(datos, Path.GetExtension(resto));
                    break;
                case "open":
                    var trozos = resto.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var parametros = new NavigationParameters();
                    foreach (var par in trozos.Skip(1).Select(t => t.Split('=', 2)))
                        parametros.Add(par[0], par.Length > 1 ? par[1] : "");
                    AbrirAsync(trozos[0], parametros);
                    break;
                case "network":
                    CrossConnectivity.Current.IsConnected = resto == "on";
                    break;
                case "deny":
                    if (resto == "camera") Permissions.Denied.Add(typeof(Permissions.Camera));
                    else { Permissions.Denied.Add(typeof(Permissions.StorageRead)); Permissions.Denied.Add(typeof(Permissions.StorageWrite)); }
                    break;
                case "quit":
                    break;
                default:
                    throw new ArgumentException("orden desconocida " + orden);
            }
        }

        async void AbrirAsync(string pagina, INavigationParameters parametros)
        {
            var resultado = await App.NavigationService.NavigateAsync(pagina, parametros);
            if (!resultado.Success) Mensaje("No se pudo abrir " + pagina + ": " + resultado.Exception?.Message);
        }

        // ---- Settling: Appearing and Disappearing as a phone sends them ----

        /// <summary>Waits until the main thread has nothing left to run, or the app waits for the user.</summary>
        void Asentar()
        {
            var limite = DateTime.UtcNow.AddSeconds(60);
            var quietos = 0;
            while (DateTime.UtcNow < limite && quietos < 3)
            {
                Thread.Sleep(15);
                if (!_hilo.ColaVacia) { quietos = 0; continue; }
                var cambio = _hilo.Invocar(SincronizarPaginas);
                quietos = !cambio && (_hilo.Ocioso || (_respuesta != null && _hilo.ColaVacia)) ? quietos + 1 : 0;
            }
        }

        /// <summary>The page on top and the pages it shows: the last modal page, else the main page, then the current page of each container.</summary>
        static List<Page> PaginasVisibles()
        {
            var lista = new List<Page>();
            var principal = Application.Current?.MainPage;
            for (var pagina = principal?.Navigation.ModalStack.LastOrDefault() ?? principal; pagina != null;
                 pagina = (pagina as IPageContainer<Page>)?.CurrentPage)
                lista.Add(pagina);
            return lista;
        }

        bool SincronizarPaginas()
        {
            var nuevas = PaginasVisibles();
            if (nuevas.SequenceEqual(_visibles)) return false;
            foreach (var pagina in _visibles.Except(nuevas).Reverse().ToList())
                pagina.SendDisappearing();
            foreach (var pagina in nuevas)
            {
                pagina.IsPlatformEnabled = true;
                if (!_visibles.Contains(pagina)) pagina.SendAppearing();
            }
            _visibles.Clear();
            _visibles.AddRange(nuevas);
            return true;
        }

        // ---- The screen ----

        /// <summary>The page title and tabs, then every visible view, numbered, with the messages since the last screen.</summary>
        public string Pantalla() => _hilo.Invocar(() =>
        {
            var texto = Recorrer();
            var cargando = _cargando == null ? null : "Cargando: " + _cargando;
            lock (_mensajes)
            {
                foreach (var mensaje in _mensajes) texto.AppendLine(mensaje);
                if (_mensajes.Contains(cargando)) cargando = null;
                _mensajes.Clear();
            }
            if (cargando != null) texto.AppendLine(cargando);
            if (_pregunta != null) texto.AppendLine("? " + _pregunta);
            return texto.ToString();
        });

        StringBuilder Recorrer()
        {
            _campos.Clear(); _selectores.Clear(); _interruptores.Clear(); _botones.Clear(); _filas.Clear();
            var texto = new StringBuilder();
            var paginas = PaginasVisibles();
            if (paginas.Count == 0) return texto.AppendLine("(pantalla vacía)");
            var hoja = paginas.Last();
            texto.AppendLine("== " + hoja.Title + " ==" + (hoja.Navigation.NavigationStack.Count > 1 ? " (atrás)" : ""));
            foreach (var pestanas in paginas.OfType<TabbedPage>())
                texto.AppendLine("Pestañas: " + string.Join(" | ", pestanas.Children.Select(p => p == pestanas.CurrentPage ? "[" + p.Title + "]" : p.Title)));
            foreach (var item in hoja.ToolbarItems)
            {
                _botones.Add(item);
                texto.AppendLine("Botón: " + item.Text);
            }
            Vista(hoja, texto);
            return texto;
        }

        static string TextoBoton(Element boton) => boton is Button b ? b.Text : ((ToolbarItem)boton).Text;

        static List<string> Opciones(Picker selector) => selector.Items.ToList();

        void Vista(Element elemento, StringBuilder texto)
        {
            if (elemento is VisualElement visual && !visual.IsVisible) return;
            switch (elemento)
            {
                case Label etiqueta:
                    if (!string.IsNullOrEmpty(etiqueta.Text)) texto.AppendLine("Etiqueta: " + etiqueta.Text);
                    return;
                case Entry entrada:
                    _campos.Add(entrada);
                    texto.AppendLine("Campo " + _campos.Count + ": " + (entrada.IsPassword && !string.IsNullOrEmpty(entrada.Text) ? new string('*', entrada.Text.Length) : entrada.Text) + (string.IsNullOrEmpty(entrada.Placeholder) ? "" : " (" + entrada.Placeholder + ")"));
                    return;
                case Picker selector:
                    _selectores.Add(selector);
                    texto.AppendLine("Selector " + _selectores.Count + ": " + selector.Title + " = " + (selector.SelectedIndex >= 0 ? Opciones(selector)[selector.SelectedIndex] : "")
                        + " [" + string.Join(" | ", Opciones(selector)) + "]" + (selector.IsEnabled ? "" : " (inactivo)"));
                    return;
                case Switch interruptor:
                    _interruptores.Add(interruptor);
                    texto.AppendLine("Interruptor " + _interruptores.Count + ": " + (interruptor.IsToggled ? "sí" : "no") + (interruptor.IsEnabled ? "" : " (inactivo)"));
                    return;
                case Button boton:
                    _botones.Add(boton);
                    texto.AppendLine("Botón: " + boton.Text + (boton.IsEnabled ? "" : " (inactivo)"));
                    return;
                case Image imagen:
                    if (imagen.Source != null) texto.AppendLine("Imagen: " + (imagen.Source is FileImageSource archivo ? archivo.File : "(datos)"));
                    return;
                case WebView web:
                    texto.AppendLine("Web: " + (web.Source as UrlWebViewSource)?.Url);
                    return;
                case ListView lista:
                    var indice = 0;
                    foreach (var item in lista.ItemsSource ?? new object[0])
                    {
                        var celda = (Cell)lista.ItemTemplate.CreateContent();
                        celda.BindingContext = item;
                        _filas.Add((lista, indice++));
                        texto.AppendLine("Fila " + _filas.Count + ": " + Resumen(celda));
                    }
                    return;
                case TableView tabla:
                    foreach (var seccion in tabla.Root)
                    {
                        texto.AppendLine("-- " + seccion.Title + " --");
                        foreach (var celda in seccion) Celda(celda, texto);
                    }
                    return;
            }
            foreach (var hijo in ((IElementController)elemento).LogicalChildren.ToList())
                Vista(hijo, texto);
        }

        void Celda(Cell celda, StringBuilder texto)
        {
            switch (celda)
            {
                case SwitchCell interruptor:
                    _interruptores.Add(interruptor);
                    texto.AppendLine("Interruptor " + _interruptores.Count + ": " + interruptor.Text + ": " + (interruptor.On ? "sí" : "no") + (interruptor.IsEnabled ? "" : " (inactivo)"));
                    break;
                case EntryCell entrada:
                    _campos.Add(entrada);
                    texto.AppendLine("Campo " + _campos.Count + ": " + entrada.Text);
                    break;
                case ViewCell vista:
                    Vista(vista.View, texto);
                    break;
            }
        }

        /// <summary>A list row on one line: its visible texts and images.</summary>
        static string Resumen(Cell celda)
        {
            var partes = new List<string>();
            void Juntar(Element e)
            {
                if (e is VisualElement v && !v.IsVisible) return;
                if (e is Label l && !string.IsNullOrEmpty(l.Text)) partes.Add(l.Text);
                if (e is Image i && i.Source is FileImageSource f) partes.Add("[" + f.File + "]");
                foreach (var hijo in ((IElementController)e).LogicalChildren) Juntar(hijo);
            }
            if (celda is ViewCell vista) Juntar(vista.View);
            return string.Join(" ", partes);
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            CrossXamarinFormsSaveOpenPDFPackage.Current.Opened -= AlAbrirArchivo;
        }
    }
}
