// Plain stand-in for the print-management server (it commands printers, so it is not rebuilt): every answer is
// computed from the requests and the data in memory. Rules it states:
// - a location QR is http(s)://<any>/<site>/<key>/<anything>, a printer QR http(s)://<any>/<site>/<key>/<printer>;
// - a job costs pages x copies x price (black or colour); a negative image balance, or a cost balance of -99999,
//   is unlimited; printing takes the images or the cost from the balance;
// - sheets: a duplex job takes half its pages (rounded up) per copy; coverage is 5% for black jobs, 15% for colour;
// - six eco points, 1 when met: duplex sheets >= simplex sheets, black images >= colour images, no job printed in
//   several copies, average coverage <= 10%, at most 5 pending jobs, the scanner used; calificacion = points x 5 / 6.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using CalvoLia.Models;

namespace CalvoLia.Server
{
    public class Servidor
    {
        readonly Datos _datos;
        readonly Dictionary<string, long> _sesiones = new Dictionary<string, long>();
        readonly Dictionary<string, Subida> _subidas = new Dictionary<string, Subida>();
        readonly object _cerrojo = new object();
        long _siguiente;

        /// <summary>The printers whose panel has been unlocked, in order.</summary>
        public List<string> Desbloqueadas { get; } = new List<string>();

        public Servidor(Datos datos)
        {
            _datos = datos;
            foreach (var trabajo in datos.trabajos)
            {
                trabajo.indiceTrabajo = ++_siguiente;
                trabajo.copias = 1;
            }
        }

        public static Datos Cargar(string ruta) => JsonSerializer.Deserialize<Datos>(File.ReadAllText(ruta));

        /// <summary>The jobs of a user, pending or printed, as the server holds them now.</summary>
        public List<Trabajo> Trabajos(long usuario, bool impresos)
        {
            lock (_cerrojo) return _datos.trabajos.Where(t => t.usuario == usuario && t.impreso == impresos).ToList();
        }

        public Usuario UsuarioPorNombre(string usuario) => _datos.usuarios.First(u => u.usuario == usuario);

        Sitio SitioDeQr(string texto)
        {
            if (!Uri.TryCreate(texto, UriKind.Absolute, out var uri) || uri.Segments.Length < 4) return null;
            var sitio = uri.Segments[^3].Trim('/');
            var llave = uri.Segments[^2].Trim('/');
            return _datos.sitios.FirstOrDefault(s => s.sitio == sitio && s.llave == llave);
        }

        Sitio SitioDe(string identificador) => _datos.sitios.FirstOrDefault(s => s.localidades.Any(l => l.identificador == identificador));

        Localidad LocalidadDe(string identificador) => SitioDe(identificador)?.localidades.First(l => l.identificador == identificador);

        public object Localidades(Dominio dominio)
        {
            var sitio = SitioDeQr(dominio?.Id);
            return sitio == null ? null : new { lista = sitio.localidades.Select(l => new { l.nombreLocalidad, l.identificador, l.principal }) };
        }

        public object Tipo(Dominio dominio)
        {
            var localidad = LocalidadDe(dominio?.Id);
            return localidad == null ? null : new { Id = localidad.identificador, Tipo = localidad.modoAcceso };
        }

        /// <summary>Mode 1: PIN alone; 2: user and PIN; 3: user and password; 0 or unknown location: nobody.</summary>
        public object Autenticar(Login login)
        {
            var modo = LocalidadDe(login.Llave)?.modoAcceso ?? (int)grModoAccesoCliente.Ninguno;
            var usuario = _datos.usuarios.FirstOrDefault(u => modo switch
            {
                (int)grModoAccesoCliente.PIN => u.pin == login.Password,
                (int)grModoAccesoCliente.UsuarioPIN => u.usuario == login.Usuario && u.pin == login.Password,
                (int)grModoAccesoCliente.Usuario => u.usuario == login.Usuario && u.password == login.Password,
                _ => false,
            });
            if (usuario == null) return null;
            var token = Guid.NewGuid().ToString("N");
            lock (_cerrojo) _sesiones[token] = usuario.id;
            return new { Id = usuario.id, Token = token, DiasExp = 30, DTExp = DateTime.UtcNow.AddDays(30), Nombre = usuario.nombre, Usuario = usuario.usuario, Correo = usuario.correo };
        }

        public Usuario Sesion(string token)
        {
            lock (_cerrojo)
                return token != null && _sesiones.TryGetValue(token, out var id) ? _datos.usuarios.First(u => u.id == id) : null;
        }

        decimal Costo(Trabajo t) => t.paginas * t.copias * (t.esColor ? _datos.precioColor : _datos.precioNegro);

        static int Imagenes(Trabajo t) => t.paginas * t.copias;

        static int Hojas(Trabajo t) => (t.esDuplex ? (t.paginas + 1) / 2 : t.paginas) * t.copias;

        TamPapel Papel(long indice) => _datos.tamPapeles.FirstOrDefault(p => p.indiceTamPapel == indice) ?? _datos.tamPapeles[0];

        bool Alcanza(Usuario u, List<Trabajo> trabajos) => u.sistemaCuotas switch
        {
            (int)grSistemaCuotas.Contador => (u.saldoImagenNegro < 0 || trabajos.Where(t => !t.esColor).Sum(Imagenes) <= u.saldoImagenNegro)
                 && (u.saldoImagenColor < 0 || trabajos.Where(t => t.esColor).Sum(Imagenes) <= u.saldoImagenColor),
            (int)grSistemaCuotas.Costo => u.saldoCosto == -99999 || trabajos.Sum(Costo) <= u.saldoCosto,
            _ => true,
        };

        public object Configuracion(Usuario u)
        {
            lock (_cerrojo)
            {
                var historial = Trabajos(u.id, true);
                var pendientes = Trabajos(u.id, false).Count;
                int negro = historial.Where(t => !t.esColor).Sum(Imagenes), color = historial.Where(t => t.esColor).Sum(Imagenes);
                int simplex = historial.Where(t => !t.esDuplex).Sum(Hojas), duplex = historial.Where(t => t.esDuplex).Sum(Hojas);
                var cobertura = historial.Count == 0 ? 0m : historial.Average(t => t.esColor ? 15m : 5m);
                var puntos = new[] { duplex >= simplex, negro >= color, historial.All(t => t.copias <= 1), cobertura <= 10, pendientes <= 5, u.escaner > 0 }
                    .Select(p => p ? 1 : 0).ToList();
                return new
                {
                    u.tarificacion, u.sistemaCuotas, u.permitirColor, u.permitirSimplex, u.saldoCosto, u.saldoImagenColor, u.saldoImagenNegro,
                    tamPapeles = _datos.tamPapeles.OrderBy(p => p.orden), bloqueoCopiado = false, u.bloqueoImpresion, u.bloqueoUsuario,
                    u.usuario, u.nombre, u.correo, negro, color, simplex, duplex, u.escaner,
                    calificacion = puntos.Sum() * 5 / 6, puntosCalificacion = puntos,
                    costoTotal = historial.Sum(Costo), coberturaPromedio = cobertura, sesionCancelada = false,
                };
            }
        }

        public object ListaTrabajos(Usuario u) => new
        {
            trabajos = Trabajos(u.id, false).Select(t => new
            {
                t.nombreTrabajo, t.indiceTrabajo, t.esColor, costo = Costo(t), imagenes = t.paginas, excedeCuota = !Alcanza(u, new List<Trabajo> { t }),
                tamPapel = Papel(t.indiceTamPapel).nombre, t.esDuplex, t.tamArchivo, impreso = false,
            }),
            sesionCancelada = false, u.bloqueoUsuario, u.bloqueoImpresion,
        };

        /// <summary>A placeholder preview: a blank sheet, portrait, tinted blue for colour jobs.</summary>
        public object VistaPrevia(Usuario u, long indice)
        {
            var trabajo = Trabajos(u.id, false).FirstOrDefault(t => t.indiceTrabajo == indice);
            return new { indiceTrabajo = indice, obtenido = trabajo != null, datosVista = trabajo == null ? null : Bmp(60, 80, trabajo.esColor ? (byte)200 : (byte)235), sesionCancelada = false };
        }

        static byte[] Bmp(int ancho, int alto, byte rojo)
        {
            var fila = (ancho * 3 + 3) / 4 * 4;
            var memoria = new MemoryStream();
            var w = new BinaryWriter(memoria);
            w.Write(Encoding.ASCII.GetBytes("BM")); w.Write(54 + fila * alto); w.Write(0); w.Write(54);
            w.Write(40); w.Write(ancho); w.Write(alto); w.Write((short)1); w.Write((short)24); w.Write(new byte[24]);
            for (int y = 0; y < alto; y++)
                for (int x = 0; x < fila; x++)
                    w.Write(x < ancho * 3 ? (x % 3 == 2 ? rojo : (byte)235) : (byte)0);
            return memoria.ToArray();
        }

        public static int ContarPaginas(byte[] pdf) => Regex.Matches(Encoding.Latin1.GetString(pdf), "/Type\\s*/Page[^s]").Count;

        public object SubirPdf(Usuario u, string nombre, byte[] datos)
        {
            var subida = new Subida { ruta = "subidas/" + Guid.NewGuid().ToString("N") + ".pdf", nombre = nombre, usuario = u.id, datos = datos, protegido = Encoding.Latin1.GetString(datos).Contains("/Encrypt") };
            lock (_cerrojo) _subidas[subida.ruta] = subida;
            return new { Ruta = subida.ruta, Nombre = nombre, Usuario = u.id, Dominio = (string)null, Tipo = (int)grTipoArchivo.PDF };
        }

        /// <summary>The conversion: a one-page PDF that names the document.</summary>
        public object SubirOffice(string nombre, byte[] datos) => new { datos = Pdf.Generar(1, nombre + " (" + datos.Length + " bytes)") };

        public object Enviar(Usuario u, DatosTrabajo d)
        {
            Subida subida;
            lock (_cerrojo) _subidas.TryGetValue(d.rutaArchivo ?? "", out subida);
            if (subida == null || subida.usuario != u.id) return new { enviado = false, errorRecuperacion = true };
            if (subida.protegido) return new { enviado = false, protegido = true };
            var inicial = Math.Max(1, d.paginaInicial);
            var final = Math.Min(ContarPaginas(subida.datos), d.paginaFinal);
            if (final < inicial) return new { enviado = false, errorRecuperacion = true };
            var trabajo = new Trabajo
            {
                usuario = u.id, nombreTrabajo = subida.nombre, paginas = final - inicial + 1, esColor = d.color && u.permitirColor,
                esDuplex = d.duplex != 0 || !u.permitirSimplex, indiceTamPapel = Papel(d.indiceTamPapel).indiceTamPapel, tamArchivo = subida.datos.Length, copias = 1,
            };
            lock (_cerrojo)
            {
                trabajo.indiceTrabajo = ++_siguiente;
                _datos.trabajos.Add(trabajo);
            }
            return new { enviado = true, indiceTrabajo = trabajo.indiceTrabajo };
        }

        public object Desbloquear(Usuario u, string impresora, Dominio dominio)
        {
            if (!_datos.sitios.Any(s => s.impresoras.Contains(impresora))) return new { noExiste = true };
            var propia = SitioDe(dominio?.Id)?.impresoras.Contains(impresora) == true;
            if (!propia || u.bloqueoUsuario) return new { accesoDenegado = true };
            lock (_cerrojo) Desbloqueadas.Add(impresora);
            return new { panelDesbloqueado = true };
        }

        /// <summary>trabajos [0] prints every pending job; the printer must be one of the location's site.</summary>
        public object Imprimir(Usuario u, Impresion impresion)
        {
            if (SitioDe(impresion.dominio)?.impresoras.Contains(impresion.qr) != true) return new { noExiste = true };
            lock (_cerrojo)
            {
                var todos = impresion.trabajos?.SequenceEqual(new[] { 0L }) == true;
                var elegidos = Trabajos(u.id, false).Where(t => todos || impresion.trabajos?.Contains(t.indiceTrabajo) == true).ToList();
                var impresos = elegidos.Select(t => t with
                {
                    esColor = t.esColor && !impresion.convertirBN, esDuplex = t.esDuplex || impresion.convertirDuplex,
                    copias = Math.Max(1, impresion.copias), impreso = true,
                }).ToList();
                if (elegidos.Count == 0 || u.bloqueoImpresion || !Alcanza(u, impresos)) return new { errorImpresion = true };
                foreach (var t in elegidos) _datos.trabajos.Remove(t);
                _datos.trabajos.AddRange(impresos);
                if (u.sistemaCuotas == (int)grSistemaCuotas.Contador && u.saldoImagenNegro >= 0) u.saldoImagenNegro -= impresos.Where(t => !t.esColor).Sum(Imagenes);
                if (u.sistemaCuotas == (int)grSistemaCuotas.Contador && u.saldoImagenColor >= 0) u.saldoImagenColor -= impresos.Where(t => t.esColor).Sum(Imagenes);
                if (u.sistemaCuotas == (int)grSistemaCuotas.Costo && u.saldoCosto != -99999) u.saldoCosto -= impresos.Sum(Costo);
                return new { impresionCompletada = true };
            }
        }

        public object Eliminar(Usuario u, Impresion impresion)
        {
            lock (_cerrojo)
            {
                var borrados = _datos.trabajos.RemoveAll(t => t.usuario == u.id && !t.impreso && impresion.trabajos?.Contains(t.indiceTrabajo) == true);
                return borrados > 0 ? new { tareaCompletada = true } : new { tareaCompletada = false, errorTarea = true };
            }
        }
    }
}
