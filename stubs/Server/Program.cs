// Plain stand-in for the print-management server: the routes of src/Services/IWebApi.cs on 127.0.0.1 (--urls),
// its data from datos.json beside it (or --datos <file>), its state in memory.
using System;
using System.IO;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using CalvoLia.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CalvoLia.Server
{
    public static class Programa
    {
        public static void Main(string[] args) => Crear(args).app.Run();

        public static (WebApplication app, Servidor servidor) Crear(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.ConfigureHttpJsonOptions(o =>
            {
                o.SerializerOptions.PropertyNamingPolicy = null;
                o.SerializerOptions.Converters.Add(new JsonStringEnumConverter());
            });
            var app = builder.Build();
            var servidor = new Servidor(Servidor.Cargar(app.Configuration["datos"] ?? Path.Combine(AppContext.BaseDirectory, "datos.json")));

            IResult Respuesta(object respuesta) => respuesta == null ? Results.NotFound() : Results.Json(respuesta);
            IResult ConSesion(HttpRequest peticion, Func<Usuario, object> accion)
            {
                var usuario = servidor.Sesion(peticion.Headers.Authorization.ToString());
                return usuario == null ? Results.Unauthorized() : Results.Json(accion(usuario));
            }
            async Task<byte[]> Cuerpo(HttpRequest peticion)
            {
                var memoria = new MemoryStream();
                await peticion.Body.CopyToAsync(memoria);
                return memoria.ToArray();
            }

            app.MapPost("/login/localidad", (Dominio d) => Respuesta(servidor.Localidades(d)));
            app.MapPost("/login/tipo", (Dominio d) => Respuesta(servidor.Tipo(d)));
            app.MapPost("/login/auth", (Login l) => servidor.Autenticar(l) is object auth ? Results.Json(auth) : Results.Unauthorized());
            app.MapPost("/trk/general", (HttpRequest p, Dominio d) => ConSesion(p, servidor.Configuracion));
            app.MapPost("/trk/trabajos", (HttpRequest p, Dominio d) => ConSesion(p, servidor.ListaTrabajos));
            app.MapPost("/trk/previa/{indice}", (HttpRequest p, long indice) => ConSesion(p, u => servidor.VistaPrevia(u, indice)));
            app.MapPost("/trk/subir/{nombre}/pdf", async (HttpRequest p, string nombre) => { var datos = await Cuerpo(p); return ConSesion(p, u => servidor.SubirPdf(u, nombre, datos)); });
            app.MapPost("/trk/subir/{nombre}/office", async (HttpRequest p, string nombre) => { var datos = await Cuerpo(p); return ConSesion(p, u => servidor.SubirOffice(nombre, datos)); });
            app.MapPost("/trk/enviar", (HttpRequest p, DatosTrabajo d) => ConSesion(p, u => servidor.Enviar(u, d)));
            app.MapPost("/trk/desbloquear/{qr}", (HttpRequest p, string qr, Dominio d) => ConSesion(p, u => servidor.Desbloquear(u, qr, d)));
            app.MapPost("/trk/imprimir", (HttpRequest p, Impresion i) => ConSesion(p, u => servidor.Imprimir(u, i)));
            app.MapPost("/trk/eliminar", (HttpRequest p, Impresion i) => ConSesion(p, u => servidor.Eliminar(u, i)));
            return (app, servidor);
        }
    }
}
