using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Fusillade;
using CalvoLia.ViewModels;
using Pdf = CalvoLia.Server.Pdf;
using CalvoLia.Services;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xunit;

namespace CalvoLia.Tests
{
    /// <summary>A client whose first request fails as a timed-out one; the later ones reach the server.</summary>
    public class FallaLaPrimera : DispatchProxy, IApiService<IWebApi>
    {
        /// <summary>
        /// The client that every call after the first is passed on to; set it before the second
        /// call is made.
        /// </summary>
        public IWebApi Real;
        /// <summary>
        /// Counts every call, the failing first one included, so a test can see how many times the
        /// caller tried.
        /// </summary>
        public int Llamadas;

        /// <summary>
        /// Hands back the proxy itself as IWebApi, so every API call goes through Invoke; the
        /// priority argument is ignored.
        /// </summary>
        public IWebApi GetApi(Priority priority) => this as IWebApi;

        /// <summary>
        /// The first call yields a faulted task with TaskCanceledException, the exception
        /// HttpClient raises on a timeout. Every later call runs the same method on Real with the
        /// same arguments and returns its task.
        /// </summary>
        protected override object Invoke(MethodInfo metodo, object[] argumentos) => ++Llamadas == 1
            ? Task.FromException<HttpResponseMessage>(new TaskCanceledException())
            : metodo.Invoke(Real, argumentos);
    }

    /// <summary>The rules, branches and error paths the jobs rest on.</summary>
    public class ReglasTests
    {
        /// <summary>
        /// Counts the screen lines that show the filled leaf image, one per unit of the server's
        /// calificacion.
        /// </summary>
        static int HojasLlenas(string pantalla) => pantalla.Split('\n').Count(l => l.Contains("leafSolid.png"));

        [Fact]
        public void Login_CadaModoDeAccesoArmaSuFormulario()
        {
            using var e = new Entorno();
            // Restarts the phone on the same data folder so each location's form is reached from
            // the QR screen, not from the form left by the previous call.
            string Formulario(string localidad)
            {
                e.Reiniciar();
                return e.Ejecutar("tap Escanear QR", Entorno.QrSitio, "pick 1 " + localidad, "tap Aceptar");
            }
            // The four locations give four different forms, as the asserts below expect: PIN only,
            // user with PIN, user with password, and for Almacén a refusal that leaves the QR
            // button on screen.
            var pin = Formulario("Oficina Central");
            Assert.DoesNotContain("Etiqueta: Usuario", pin);
            Assert.Contains("Etiqueta: PIN", pin);
            var usuarioPin = Formulario("Biblioteca");
            Assert.Contains("Etiqueta: Usuario\nCampo 1:  (win-usuario)\nEtiqueta: PIN\nCampo 2:", usuarioPin);
            Assert.Contains("Etiqueta: Usuario\nCampo 1:  (win-usuario)\nEtiqueta: Contraseña", Formulario("Laboratorio"));
            var bloqueado = Formulario("Almacén");
            Assert.Contains("Alerta: Aviso: El usuario no tiene habilitado el uso", bloqueado);
            Assert.Contains("Botón: Escanear QR", bloqueado);
            // After that refusal a password login at Laboratorio with ana's password still reaches
            // the tabs.
            Assert.Contains("Pestañas: [Imprimir]", e.Ejecutar("tap Escanear QR", Entorno.QrSitio, "pick 1 Laboratorio", "tap Aceptar",
                "type 1 ana", "type 2 clave-ana", "tap Iniciar sesión"));
        }

        [Fact]
        public void Detalle_LasCopiasQuedanEntre1Y100000()
        {
            using var e = new Entorno();
            e.Entrar();
            // Copies are held to 1..100000 both when typed and when stepped: typed 0 becomes 1,
            // minus at 1 stays 1, typed 250000 becomes 100000, plus at 100000 stays, and minus
            // from there gives 99999.
            Assert.Contains("Campo 1: 1\n", e.Ejecutar("item 1", "type 1 0"));
            Assert.Contains("Campo 1: 1\n", e.Ejecutar("tap -"));
            Assert.Contains("Campo 1: 100000\n", e.Ejecutar("type 1 250000"));
            Assert.Contains("Campo 1: 100000\n", e.Ejecutar("tap +"));
            Assert.Contains("Campo 1: 99999\n", e.Ejecutar("tap -"));
            // At 1 the minus button is shown inactive.
            Assert.Contains("Botón: - (inactivo)\nCampo 1: 1\n", e.Ejecutar("type 1 1"));
        }

        [Fact]
        public void Enviar_ElRangoQuedaEnLasPaginasYUnPdfProtegidoSeRechaza()
        {
            using var e = new Entorno();
            e.Entrar();
            // Switching off "all pages" opens the range fields, which are held to the document: on
            // a 3-page PDF a start of 0 becomes 1 and an end of 9 becomes 3.
            e.Ejecutar("tap +", e.Archivo("Rango.pdf", Pdf.Generar(3, "r")), "switch 1 off");
            Assert.Contains("Campo 2: 1", e.Ejecutar("type 2 0"));
            Assert.Contains("Campo 3: 3", e.Ejecutar("type 3 9"));
            // Range 2..3 reaches the server as 3 - 2 + 1 = 2 pages, since Enviar computes final -
            // inicial + 1.
            e.Ejecutar("type 2 2", "tap Enviar");
            Assert.Equal(2, e.Servidor.Trabajos(1, false).Last().paginas);

            var protegido = Pdf.Generar(1, "p").Concat(Encoding.ASCII.GetBytes("trailer << /Encrypt 9 0 R >>\n")).ToArray();
            var pantalla = e.Ejecutar("share " + e.Archivo("Secreto.pdf", protegido), "tap Enviar");
            Assert.Contains("Alerta: Ha existido un error: El archivo está protegido con contraseña y no se puede imprimir", pantalla);
            // Three pending jobs: the two already on the server plus the range job, so the
            // protected file never became a job.
            Assert.Equal(3, e.Servidor.Trabajos(1, false).Count);
        }

        [Fact]
        public void Imprimir_ElSaldoSeMuestraSegunElSistemaDeCuotas()
        {
            using var e = new Entorno();
            // The server hands back this same Usuario object, so changing its fields here takes
            // effect on the next refresh.
            var ana = e.Servidor.UsuarioPorNombre("ana");
            // Counter quota with both balances set shows both, colour 20 and black 100.
            Assert.Contains("Etiqueta: Saldo\nEtiqueta: Saldo color20Saldo negro100", e.Entrar());
            // A negative balance means unlimited: with colour negative only the black 100 is
            // shown, and with both negative the label reads Ilimitado.
            ana.saldoImagenColor = -1;
            Assert.Contains("Etiqueta: Saldo\nEtiqueta: 100\n", e.Ejecutar("refresh"));
            ana.saldoImagenNegro = -1;
            Assert.Contains("Etiqueta: Saldo\nEtiqueta: Ilimitado", e.Ejecutar("refresh"));
            (ana.sistemaCuotas, ana.saldoCosto) = (2, 2.50m);
            // Quota system 2 with a cost balance shows the amount; a cost balance of -99999 reads
            // as unlimited.
            Assert.Contains("Etiqueta: Saldo\nEtiqueta: 2.50", e.Ejecutar("refresh"));
            ana.saldoCosto = -99999;
            Assert.Contains("Etiqueta: Saldo\nEtiqueta: Ilimitado", e.Ejecutar("refresh"));
            // With tarificacion off the balance block disappears.
            ana.tarificacion = false;
            Assert.DoesNotContain("Etiqueta: Saldo", e.Ejecutar("refresh"));
        }

        [Fact]
        public void Calificacion_LlenaUnaHojaPorPuntoYMuestraLosConsejos()
        {
            using var e = new Entorno();
            // The asserted 5 is calificacion with all six points met: 6 x 5 / 6 = 5.
            Assert.Equal(5, HojasLlenas(e.Entrar()));
            Assert.Contains("¡Felicidades! Cumples todas las prácticas ecológicas", e.Ejecutar("tab Perfil"));
            // A zero scanner count loses one point: 5 x 5 / 6 = 4 in integer division, so one leaf
            // empties and the scanner tip replaces the congratulation.
            e.Servidor.UsuarioPorNombre("ana").escaner = 0;
            var pantalla = e.Ejecutar("tab Imprimir");
            Assert.Equal(4, HojasLlenas(pantalla));
            pantalla = e.Ejecutar("tab Perfil");
            Assert.Equal(4, HojasLlenas(pantalla));
            Assert.Contains("Etiqueta: Digitaliza tus documentos con el escáner en lugar de copiarlos", pantalla);
            Assert.DoesNotContain("Felicidades", pantalla);
        }

        [Fact]
        public void QrDeImpresora_SeRechazaSinPermisoSinDireccionDeOtroSitioODesconocida()
        {
            using var e = new Entorno();
            e.Entrar();
            // A bare code that is not a printer URL is refused as not valid.
            Assert.Contains("Alerta: Aviso: Código No Válido", e.Ejecutar("tap Imprimir Todo", "IMP-01"));
            // From a job's detail, a printer of another site is refused with the message that the
            // printing ID differs from the job's.
            Assert.Contains("Alerta: Aviso: El ID de impresión ingresado es distinto del ID asociado al trabajo",
                e.Ejecutar("item 1", "tap Imprimir", "http://calvolia.example/sede-norte/b41e07/IMP-N1"));
            // A printer path on the right site but not in its printer list gets the short "not
            // found" notice, matching Imprimir's noExiste answer.
            Assert.Contains("Aviso breve: No se encontró", e.Ejecutar("tap Imprimir", "http://calvolia.example/sede-centro/7f3a9c/IMP-77"));
            // A black balance of 1 is below the 4 black images pending, so Alcanza fails, Imprimir
            // answers errorImpresion and both jobs stay pending.
            e.Servidor.UsuarioPorNombre("ana").saldoImagenNegro = 1;
            Assert.Contains("Alerta: Ha existido un error: No se puede imprimir el contenido", e.Ejecutar("tap Imprimir Todo", Entorno.Impresora));
            Assert.Equal(2, e.Servidor.Trabajos(1, false).Count);
            Assert.Contains("Alerta: Aviso: Por favor permítanos el permiso requerido para escanear códigos QR", e.Ejecutar("deny camera", "tap Imprimir Todo"));
        }

        [Fact]
        public void ApiManager_ReintentoSinRedInalcanzableY401()
        {
            using var e = new Entorno();
            var dominio = Utilidades.ObtenerDominio();
            // DispatchProxy.Create builds an object that derives from FallaLaPrimera and
            // implements IWebApi, so one instance is both the API and its service.
            var cliente = DispatchProxy.Create<IWebApi, FallaLaPrimera>();
            var falla = (FallaLaPrimera)(object)cliente;
            falla.Real = new ApiService<IWebApi>(e.Url).GetApi();
            // The first call fails as a timeout and ApiManager tries again. The second attempt
            // reaches the server, which answers 401 to the unknown token, so two calls are
            // counted.
            Assert.Equal(HttpStatusCode.Unauthorized, new ApiManager(falla).GetTrabajos(dominio, "t").Result.StatusCode);
            Assert.Equal(2, falla.Llamadas);
            // Set to true first so the assert can see a 401 turn it off.
            Preferences.Set("autorizado", true);
            var respuesta = new ApiManager(new ApiService<IWebApi>(e.Url)).GetTrabajos(dominio, "token-falso").Result;
            Assert.Equal(HttpStatusCode.Unauthorized, respuesta.StatusCode);
            Assert.False(Preferences.Get("autorizado", true));

            // Nothing is expected to answer on loopback port 9; Config.ApiUrl is put back right
            // after so later calls reach the test server.
            Config.ApiUrl = "http://127.0.0.1:9";
            var inalcanzable = new ApiManager(new ApiService<IWebApi>(Config.ApiUrl)).GetTrabajos(dominio, "t").Result;
            Config.ApiUrl = e.Url;
            // An unreachable server comes back as a 400 response carrying the no-connection text
            // instead of an exception.
            Assert.Equal((HttpStatusCode.BadRequest, "No hay conexión con el servidor"), (inalcanzable.StatusCode, inalcanzable.Content.ReadAsStringAsync().Result));

            var sinRed = new ApiManager(new ApiService<IWebApi>(e.Url));
            // With connectivity reported off, the call gives the same 400 and the phone shows a
            // short no-connection notice.
            CrossConnectivity.Current.IsConnected = false;
            var desconectado = sinRed.PostQrLogin(dominio).Result;
            Assert.Equal((HttpStatusCode.BadRequest, "No hay conexión con el servidor"), (desconectado.StatusCode, desconectado.Content.ReadAsStringAsync().Result));
            Assert.Contains("Aviso breve: No hay conexión con el servidor", e.Telefono.Pantalla());
        }

        [Fact]
        public void Office_ElIconoSigueLaExtension()
        {
            using var e = new Entorno();
            e.Entrar();
            // Each Office extension, new or old form, picks its family's icon: xlsx gives xls.png,
            // ppt gives ppt.png, doc gives doc.png.
            Assert.Contains("Imagen: xls.png", e.Ejecutar("share " + e.Archivo("cuentas.xlsx", new byte[] { 1 })));
            Assert.Contains("Imagen: ppt.png", e.Ejecutar("share " + e.Archivo("charla.ppt", new byte[] { 1 })));
            Assert.Contains("Imagen: doc.png", e.Ejecutar("share " + e.Archivo("viejo.doc", new byte[] { 1 })));
        }

        [Fact]
        public void Detalle_ElTamanoSeEscribeEnLaUnidadDeSuOrden()
        {
            using var e = new Entorno();
            var trabajos = e.Servidor.Trabajos(1, false);
            (trabajos[0].tamArchivo, trabajos[1].tamArchivo) = (0, 1048576);
            // The sizes are set on the server's job objects before signing in, so the list loaded
            // at login already carries them.
            e.Entrar();
            // A size of 0 is written as "0 Bytes".
            Assert.Contains("Etiqueta: 0 Bytes", e.Ejecutar("item 1"));
            // 1048576 = 1024 x 1024 is written as "1.00MB"; back returns to the list before the
            // second job is opened.
            Assert.Contains("Etiqueta: 1.00MB", e.Ejecutar("back", "item 2"));
        }
    }
}
