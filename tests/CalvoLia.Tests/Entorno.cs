using System;
using System.IO;
using System.Linq;
using CalvoLia.Phone;
using CalvoLia.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvoLia.Tests
{
    /// <summary>The server stand-in on a free loopback port and the app started on the phone stand-in, with a new data folder.</summary>
    public sealed class Entorno : IDisposable
    {
        public const string QrSitio = "http://calvolia.example/sede-centro/7f3a9c/ubicacion";
        public const string Impresora = "http://calvolia.example/sede-centro/7f3a9c/IMP-01";

        readonly WebApplication _web;
        public Servidor Servidor { get; }
        public string Url { get; }
        public string Datos { get; } = Path.Combine(Path.GetTempPath(), "calvolia-" + Guid.NewGuid().ToString("N"));
        public Telefono Telefono { get; private set; }

        public Entorno()
        {
            (_web, Servidor) = Programa.Crear(new[] { "--urls", "http://127.0.0.1:0" });
            _web.StartAsync().Wait();
            Url = _web.Urls.First();
            Telefono = new Telefono(Url, Datos);
        }

        /// <summary>Runs the lines as the phone user types them; gives the last screen.</summary>
        public string Ejecutar(params string[] lineas)
        {
            string pantalla = null;
            foreach (var linea in lineas) pantalla = Telefono.Ejecutar(linea);
            return pantalla;
        }

        /// <summary>Scans the site's QR, picks the location and signs in with the credentials its mode asks for.</summary>
        public string Entrar(string localidad = "Biblioteca", string usuario = "ana", string clave = "1234")
        {
            var pantalla = Ejecutar("tap Escanear QR", QrSitio, "pick 1 " + localidad, "tap Aceptar");
            return pantalla.Contains("Campo 2")
                ? Ejecutar("type 1 " + usuario, "type 2 " + clave, "tap Iniciar sesión")
                : Ejecutar("type 1 " + clave, "tap Iniciar sesión");
        }

        /// <summary>Turns the phone off and on again, on the same data folder.</summary>
        public string Reiniciar()
        {
            Telefono.Dispose();
            Telefono = new Telefono(Url, Datos);
            return Telefono.Pantalla();
        }

        /// <summary>A file the phone user can pick or share.</summary>
        public string Archivo(string nombre, byte[] datos)
        {
            var ruta = Path.Combine(Datos, "entrada", nombre);
            Directory.CreateDirectory(Path.GetDirectoryName(ruta));
            File.WriteAllBytes(ruta, datos);
            return ruta;
        }

        public void Dispose()
        {
            Telefono.Dispose();
            _web.StopAsync().Wait();
            try { Directory.Delete(Datos, true); } catch (IOException) { }
        }
    }
}
