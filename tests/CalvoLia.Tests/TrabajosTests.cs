using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CalvoLia.Server;
using CalvoLia.Services;
using CalvoLia.ViewModels;
using Xamarin.Forms;
using Xunit;

namespace CalvoLia.Tests
{
    /// <summary>A camera that reads the printer's code at once, so a second tap comes while the first unlock runs.</summary>
    class EscanerInmediato : IQrScanningService
    {
        /// <summary>
        /// Returns the printer's QR at once with no user input, so two command runs in a row both
        /// get a code while the first unlock is still under way.
        /// </summary>
        public Task<string> ScanAsync() => Task.FromResult(Entorno.Impresora);
    }

    /// <summary>One test for each job of the app, driven from the phone as a user drives it.</summary>
    public class TrabajosTests
    {
        [Fact]
        public void Inicio_AbreQrLogin_YUnUsuarioConSesionVaALasPestanas()
        {
            using var e = new Entorno();
            // A fresh data folder starts on the QR screen.
            Assert.Contains("Botón: Escanear QR", e.Telefono.Pantalla());
            e.Entrar();
            // After a login, a restart on the same data folder goes straight to the tabs, so the
            // session lives in that folder.
            Assert.Contains("Pestañas: [Imprimir] | Desbloquear | Perfil", e.Reiniciar());
            // Deleting securestorage.json drops the stored session, and after the restart the app
            // ends on the QR screen.
            File.Delete(Path.Combine(e.Datos, "securestorage.json"));
            e.Reiniciar();
            Assert.Contains("Botón: Escanear QR", e.Ejecutar("wait 0"));
        }

        [Fact]
        public void Ubicacion_ListaLasLocalidadesYAbreElLoginEnSuModo()
        {
            using var e = new Entorno();
            // Text that is not a URL is refused as an invalid code.
            Assert.Contains("Código No Válido", e.Ejecutar("tap Escanear QR", "esto no es una dirección"));
            // For QrSitio, Uri.Segments is "/", "sede-centro/", "7f3a9c/", "ubicacion". The server
            // takes sede-centro as the site and 7f3a9c as its key, and lists that site's four
            // locations with Oficina Central selected first.
            var pantalla = e.Ejecutar("tap Escanear QR", Entorno.QrSitio);
            Assert.Contains("Selector 1: Ubicacion = Oficina Central [Oficina Central | Biblioteca | Laboratorio | Almacén]", pantalla);
            // Laboratorio's access mode asks for a password.
            pantalla = e.Ejecutar("pick 1 Laboratorio", "tap Aceptar");
            Assert.Contains("Etiqueta: Contraseña", pantalla);
            Assert.Contains("Botón: Iniciar sesión", pantalla);
        }

        [Fact]
        public void Login_GuardaLaSesionYMuestraLasPestanas_OAvisaSiFalla()
        {
            using var e = new Entorno();
            // A wrong PIN keeps the user on the form with the error; typing the right PIN into
            // field 2 and trying again signs in.
            Assert.Contains("No se pudo iniciar sesión", e.Entrar("Biblioteca", "ana", "9999"));
            var pantalla = e.Ejecutar("type 2 1234", "tap Iniciar sesión");
            Assert.Contains("Pestañas: [Imprimir]", pantalla);
            Assert.Contains("Etiqueta: Ana Torres", pantalla);
        }

        [Fact]
        public void Imprimir_CargaConfiguracionTrabajosYSeActualiza()
        {
            using var e = new Entorno();
            var pantalla = e.Entrar();
            // Two pending jobs are on the server at start.
            Assert.Contains("Etiqueta: 2Trabajos en espera", pantalla);
            // Informe costs 4 pages x 1 copy x the black price and Cartel costs 1 x 1 x the colour
            // price; both show 0.20, and the total below is 0.40.
            Assert.Contains("Fila 1: [bw.png] Informe mensual.pdf 4 pág. Carta Dúplex Costo 0.20", pantalla);
            Assert.Contains("Fila 2: [cmyk.png] Cartel.pdf 1 pág. A4 Simplex Costo 0.20", pantalla);
            Assert.Contains("Etiqueta: 0.40", pantalla);
            Assert.Contains("Etiqueta: Saldo color20Saldo negro100", pantalla);
            Assert.Equal(5, pantalla.Split('\n').Count(l => l.Contains("leafSolid.png")));
            // Renaming the server's job object shows up after refresh, so the list is fetched
            // again from the server.
            e.Servidor.Trabajos(1, false)[0].nombreTrabajo = "Renombrado.pdf";
            Assert.Contains("Renombrado.pdf", e.Ejecutar("refresh"));
        }

        [Fact]
        public void ImprimirTodo_EscaneaLaImpresoraEImprimeLosTrabajos()
        {
            using var e = new Entorno();
            e.Entrar();
            // A printer URL without the site and key segments is refused, and both jobs stay
            // pending.
            e.Ejecutar("tap Imprimir Todo", "http://calvolia.example/IMP-01");
            Assert.Equal(2, e.Servidor.Trabajos(1, false).Count);
            // With the site's printer, Imprimir replaces each pending job with a printed copy, so
            // none stay pending and two are printed.
            var pantalla = e.Ejecutar("tap Imprimir Todo", Entorno.Impresora);
            Assert.Empty(e.Servidor.Trabajos(1, false));
            Assert.Equal(2, e.Servidor.Trabajos(1, true).Count);
            Assert.Contains("Etiqueta: No tienes trabajos en espera", pantalla);
        }

        [Fact]
        public void Detalle_ImprimeElTrabajoConSusCopiasEnBlancoYNegro()
        {
            using var e = new Entorno();
            e.Entrar();
            // Item 2 is Cartel.pdf; its detail shows the preview image, the size 1.50KB and the
            // black-and-white switch off.
            var pantalla = e.Ejecutar("item 2");
            Assert.Contains("== Ver Imagen ==", pantalla);
            Assert.Contains("Imagen: (datos)", pantalla);
            Assert.Contains("Etiqueta: 1.50KB", pantalla);
            Assert.Contains("Interruptor 1: no", pantalla);
            // Two plus taps take copies from 1 to 3, and switch 1 turns on black and white, so the
            // single printed job has copias 3 and esColor false.
            e.Ejecutar("tap +", "tap +", "switch 1 on", "tap Imprimir", Entorno.Impresora);
            var impreso = Assert.Single(e.Servidor.Trabajos(1, true));
            Assert.Equal(("Cartel.pdf", 3, false), (impreso.nombreTrabajo, impreso.copias, impreso.esColor));
        }

        [Fact]
        public void Eliminar_ConfirmadoQuitaElTrabajo()
        {
            using var e = new Entorno();
            e.Entrar();
            // Deleting asks for confirmation first; answering with the button's text confirms it.
            Assert.Contains("? confirmar", e.Ejecutar("item 1", "tap Eliminar"));
            var pantalla = e.Ejecutar("Eliminar");
            Assert.Contains("Aviso breve: Eliminado", pantalla);
            // Only Cartel.pdf stays pending.
            Assert.Equal("Cartel.pdf", Assert.Single(e.Servidor.Trabajos(1, false)).nombreTrabajo);
        }

        [Fact]
        public void EnviarPdf_CuentaPaginasYEnviaElTrabajo()
        {
            using var e = new Entorno();
            e.Entrar();
            // The server counts pages by matching "/Type /Page" not followed by "s", so the
            // generated 3-page PDF counts 3.
            var ruta = e.Archivo("Tesis.pdf", Pdf.Generar(3, "Tesis"));
            var pantalla = e.Ejecutar("tap +", ruta);
            Assert.Contains("== Opciones ==", pantalla);
            Assert.Contains("Todas las páginas (3): sí", pantalla);
            // The stored job is duplex: Enviar sets esDuplex when the request asks for duplex or
            // when the user may not print simplex.
            pantalla = e.Ejecutar("pick 2 Oficio", "tap Enviar");
            Assert.Contains("Aviso breve: Trabajo enviado", pantalla);
            Assert.Contains("Tesis.pdf 3 pág. Oficio", pantalla);
            var enviado = e.Servidor.Trabajos(1, false).Last();
            Assert.Equal(("Tesis.pdf", 3, true), (enviado.nombreTrabajo, enviado.paginas, enviado.esDuplex));
            // An upper-case .PDF extension is still read as a PDF.
            Assert.Contains("Todas las páginas (2): sí", e.Ejecutar("tap +", e.Archivo("MAYUS.PDF", Pdf.Generar(2, "m"))));
            // A file with no extension goes to the Office screen, which shows its name and an
            // Aceptar button instead of the send options.
            Assert.Contains("Etiqueta: informe\nBotón: Aceptar", e.Ejecutar("back", "tap +", e.Archivo("informe", new byte[] { 1 })));
        }

        [Fact]
        public void VistaPrevia_GuardaYAbreElPdf()
        {
            using var e = new Entorno();
            e.Entrar();
            var pdf = Pdf.Generar(2, "Vista");
            var pantalla = e.Ejecutar("tap +", e.Archivo("Vista.pdf", pdf), "tap Ver");
            // Viewing saves the PDF under the data folder's Files directory and opens that path;
            // the saved bytes must equal the original.
            var guardado = Directory.GetFiles(Path.Combine(e.Datos, "Files")).Single();
            Assert.Contains("Visor: abierto " + guardado, pantalla);
            Assert.Equal(pdf, File.ReadAllBytes(guardado));
        }

        [Fact]
        public void Office_SeConvierteEnPdfYPasaAEnviar()
        {
            using var e = new Entorno();
            e.Entrar();
            // A .docx opens the Office screen with the doc icon and the name without its
            // extension.
            var pantalla = e.Ejecutar("tap +", e.Archivo("Carta.docx", Encoding.UTF8.GetBytes("carta")));
            Assert.Contains("Imagen: doc.png", pantalla);
            Assert.Contains("Etiqueta: Carta", pantalla);
            // Aceptar converts the file on the server, whose SubirOffice answers a one-page PDF,
            // so the options show 1 page.
            pantalla = e.Ejecutar("tap Aceptar");
            Assert.Contains("Todas las páginas (1): sí", pantalla);
            // The sent job carries the name with .pdf in place of .docx.
            Assert.Contains("Carta.pdf 1 pág.", e.Ejecutar("tap Enviar"));
            // An Office page opened with a name lacking an extension gives the "Verifique" error,
            // and the loading indicator is gone afterwards.
            Assert.Contains("Alerta: Ha existido un error: Verifique", e.Ejecutar("open OfficePage nombreArchivo=Sin extension=.docx", "tap Aceptar"));
            Assert.DoesNotContain("Cargando", e.Ejecutar("wait 0"));
        }

        [Fact]
        public void DocumentoCompartido_AbreEnviarUOffice()
        {
            using var e = new Entorno();
            e.Entrar();
            // Sharing a PDF opens the send options with the name field set to "Documento
            // compartido".
            var pantalla = e.Ejecutar("share " + e.Archivo("compartido.pdf", Pdf.Generar(2, "c")));
            Assert.Contains("Campo 1: Documento compartido", pantalla);
            Assert.Contains("Todas las páginas (2): sí", pantalla);
            var docx = e.Archivo("informe.docx", Encoding.UTF8.GetBytes("informe"));
            // SendiosArchivo is called on the phone's UI thread with a path and its extension; for
            // a .docx it leads to the Office screen.
            e.Telefono.Hilo.Invocar(() => e.Telefono.App.SendiosArchivo(docx, ".docx"));
            pantalla = e.Ejecutar("wait 0");
            Assert.Contains("Imagen: doc.png", pantalla);
            Assert.Contains("Etiqueta: Documento compartido", pantalla);
            // Upper-case extensions work both for a share and for SendiosArchivo with ".PDF".
            Assert.Contains("Todas las páginas (3): sí", e.Ejecutar("share " + e.Archivo("MAYUS.PDF", Pdf.Generar(3, "m"))));
            var ios = e.Archivo("ios.PDF", Pdf.Generar(4, "i"));
            e.Telefono.Hilo.Invocar(() => e.Telefono.App.SendiosArchivo(ios, ".PDF"));
            Assert.Contains("Todas las páginas (4): sí", e.Ejecutar("wait 0"));
        }

        [Fact]
        public void Desbloquear_DesbloqueaElPanelOAvisaSiNoExiste()
        {
            using var e = new Entorno();
            e.Entrar();
            // Unlocking with IMP-02 of the same site records it in Desbloqueadas.
            e.Ejecutar("tab Desbloquear", "tap Desbloquear", "http://calvolia.example/sede-centro/7f3a9c/IMP-02");
            Assert.Equal(new[] { "IMP-02" }, e.Servidor.Desbloqueadas);
            // IMP-77 is on no site, so Desbloquear answers noExiste and the app shows the
            // no-device message.
            var pantalla = e.Ejecutar("tap Desbloquear", "http://calvolia.example/sede-centro/7f3a9c/IMP-77");
            Assert.Contains("No existe dispositivo disponiblePor favor contactar al administrador", pantalla);
            // Runs the command twice at once with the instant scanner. Only IMP-01 is added once,
            // so a second run during a running unlock reaches the server no more.
            e.Telefono.Hilo.Invocar(() =>
            {
                DependencyService.RegisterSingleton<IQrScanningService>(new EscanerInmediato());
                // The app root is a NavigationPage whose current page is the tab page, and the
                // Desbloquear tab is selected, so its BindingContext is that tab's view model.
                var pestanas = (TabbedPage)((NavigationPage)e.Telefono.App.MainPage).CurrentPage;
                var desbloquear = ((DesbloquearPageViewModel)pestanas.CurrentPage.BindingContext).DesbloquearCommand;
                desbloquear.Execute(null);
                desbloquear.Execute(null);
            });
            e.Ejecutar("wait 0");
            Assert.Equal(new[] { "IMP-02", "IMP-01" }, e.Servidor.Desbloqueadas);
        }

        [Fact]
        public void Perfil_MuestraCuentasYGuardaLasOpcionesQueUsaEnviar()
        {
            using var e = new Entorno();
            e.Entrar();
            // Printing everything first fills the history that the profile counts.
            e.Ejecutar("tap Imprimir Todo", Entorno.Impresora);
            var pantalla = e.Ejecutar("tab Perfil");
            Assert.Contains("Etiqueta: ana@calvolia.example\nEtiqueta: Impresión a color habilitada\nEtiqueta: Impresión a 2 caras habilitada", pantalla);
            // Informe gives 4 black images and Cartel 1 colour, 5 in total; the cost is 0.20 +
            // 0.20 = 0.40.
            Assert.Contains("Etiqueta: Negro\nEtiqueta: 4\nEtiqueta: Color\nEtiqueta: 1\nEtiqueta: Total\nEtiqueta: 5", pantalla);
            Assert.Contains("Etiqueta: Costo\nEtiqueta: 0.40", pantalla);
            // The choices made in the profile (toner saving, one-sided printing) become the
            // defaults of the next send form.
            e.Ejecutar("pick 4 Colorminus", "pick 3 Impresión a 1 cara", "tab Imprimir");
            pantalla = e.Ejecutar("share " + e.Archivo("a.pdf", Pdf.Generar(1, "a")));
            Assert.Contains("Impresión a 1 sola cara harbilitada: sí", pantalla);
            Assert.Contains("Impresión por ambas caras habilitada: no", pantalla);
            var ana = e.Servidor.UsuarioPorNombre("ana");
            (ana.permitirColor, ana.permitirSimplex) = (false, false);
            // With colour and simplex both disallowed on the server and a stored paper index of 5,
            // the profile reopens with paper Carta, duplex modes only and black toner only.
            Xamarin.Essentials.Preferences.Set("indicePapel", 5);
            pantalla = e.Ejecutar("tap Enviar", "tab Perfil");
            Assert.Contains("Selector 2: Papel = Carta [", pantalla);
            Assert.Contains("Modo de Impresión = Impresión dúplex vertical [Impresión dúplex vertical | Impresión dúplex horizontal]", pantalla);
            Assert.Contains("Reserva de tóner = Negro [Negro]", pantalla);
        }

        [Fact]
        public void CambiarLocalidad_GuardaElDominioActivo()
        {
            using var e = new Entorno();
            e.Entrar();
            e.Ejecutar("pick 1 Laboratorio");
            // Changing location stores its identifier as Dominio in secure storage and its index,
            // 2 for Laboratorio, in preferences.
            Assert.Equal("LOC-LAB", Xamarin.Essentials.SecureStorage.GetAsync("Dominio").Result);
            Assert.Equal(2, Xamarin.Essentials.Preferences.Get("indiceLocalidad", -1));
            // An index of 7, past the four locations, is shown as the first one, Oficina Central.
            Xamarin.Essentials.Preferences.Set("indiceLocalidad", 7);
            Assert.Contains("Ubicacion = Oficina Central [", e.Ejecutar("tab Perfil", "tab Imprimir"));
            // Putting a directory where the secure-storage file was makes the next location change
            // fail with the cannot-get-locations message, while the loading indicator still
            // clears.
            var almacen = Path.Combine(e.Datos, "securestorage.json");
            File.Delete(almacen);
            Directory.CreateDirectory(almacen);
            Assert.Contains("No se pudo obtener la información de ubicaciones", e.Ejecutar("tab Perfil", "pick 1 Biblioteca"));
            Assert.DoesNotContain("Cargando", e.Ejecutar("wait 0"));
            // The send form still lists the locations with the first one selected.
            Assert.Contains("Ubicacion = Oficina Central [", e.Ejecutar("share " + e.Archivo("a.pdf", Pdf.Generar(1, "a"))));
            Assert.Contains("No se pudo obtener la información de ubicaciones", e.Ejecutar("pick 1 Biblioteca"));
            Assert.DoesNotContain("Cargando", e.Ejecutar("wait 0"));
        }

        [Fact]
        public void CerrarSesion_VuelveAlQrYAsiSigueAlReiniciar()
        {
            using var e = new Entorno();
            e.Entrar();
            // Logging out from the profile returns to the QR screen, and it stays there after a
            // restart.
            Assert.Contains("Botón: Escanear QR", e.Ejecutar("tab Perfil", "tap Cerrar Sesión?"));
            Assert.Contains("Botón: Escanear QR", e.Reiniciar());
        }

        [Fact]
        public void WebView_MuestraLaDireccionRecibida()
        {
            using var e = new Entorno();
            e.Entrar();
            // Opening the web view page with urlPdf shows that address.
            Assert.Contains("Web: http://calvolia.example/manual.pdf", e.Ejecutar("open WebViewPage urlPdf=http://calvolia.example/manual.pdf"));
        }

        [Fact]
        public void QrViewModel_AbreElEscanerYGuardaElTexto()
        {
            using var e = new Entorno();
            // The view model is created on the phone's UI thread.
            var vm = e.Telefono.Hilo.Invocar(() => new QrViewModel());
            e.Telefono.Hilo.Invocar(() => vm.ButtonCommand.Execute(null));
            // Its command opens a scan prompt; the next typed line is taken as the scanned text.
            Assert.Contains("? escaneo", e.Ejecutar("wait 0"));
            var pantalla = e.Ejecutar("ABC-123");
            // Result holds the scanned text after a leading space.
            Assert.Equal(" ABC-123", vm.Result);
            Assert.Contains("Botón: Escanear QR", pantalla);
        }

        [Fact]
        public void SinConexion_CadaLlamadaAvisaEnVezDeFallar()
        {
            using var e = new Entorno();
            e.Entrar();
            // With the network off, refresh shows the no-connection notice and keeps the jobs
            // already listed, with no error text.
            var pantalla = e.Ejecutar("network off", "refresh");
            Assert.Contains("Aviso breve: No hay conexión con el servidor", pantalla);
            Assert.Contains("Fila 2: [cmyk.png] Cartel.pdf", pantalla);
            Assert.DoesNotContain("Error", pantalla);
            pantalla = e.Ejecutar("share " + e.Archivo("a.pdf", Pdf.Generar(1, "a")), "tap Enviar");
            // Sending offline gives the could-not-send alert rather than the generic "Verifique"
            // error.
            Assert.Contains("Alerta: Aviso: No se pudo enviar al servidor", pantalla);
            Assert.DoesNotContain("Verifique", pantalla);
        }

        [Fact]
        public void Idiomas_EspanolPorDefectoEInglesParaUnaInterfazEnIngles()
        {
            using var e = new Entorno();
            // The default interface culture gives the Spanish texts.
            Assert.Contains("Etiqueta: Bienvenido", e.Telefono.Pantalla());
            // The default UI culture is process-wide, so it is set before the restart and reset in
            // finally; tests run one at a time by the assembly attribute in Entorno.
            CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en");
            try
            {
                var pantalla = e.Reiniciar();
                Assert.Contains("Etiqueta: Welcome", pantalla);
                Assert.Contains("Botón: Scan QR", pantalla);
            }
            finally
            {
                CultureInfo.DefaultThreadCurrentUICulture = null;
            }
        }
    }
}
