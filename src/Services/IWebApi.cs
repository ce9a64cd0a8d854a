/*
 * Refit builds the HTTP client from this interface. Every method is a POST and gets the JSON
 * Content-Type header from the interface attribute. Each method takes a CancellationToken so
 * callers can abort a request. The three login calls send no Authorization header; the rest send
 * the given token string unchanged as that header.
 */
using CalvoLia.Models;
using Refit;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace CalvoLia.Services
{
    [Headers("Content-Type: application/json")]
    public interface IWebApi
    {
        [Post("/login/localidad")]
        Task<HttpResponseMessage> PostQrLogin([Body] Dominio qr, CancellationToken cancellationToken);

        [Post("/login/tipo")]
        Task<HttpResponseMessage> PostTipoLogin([Body] Dominio dominio, CancellationToken cancellationToken);

        [Post("/login/auth")]
        Task<HttpResponseMessage> PostAuth([Body] Login login, CancellationToken cancellationToken);

        /// <summary>
        /// Despite the Get prefix, configuration, the job list and previews are fetched with POST
        /// and a Dominio body.
        /// </summary>
        [Post("/trk/general")]
        Task<HttpResponseMessage> GetConfiguracion([Body] Dominio dominio, [Header("Authorization")] string token, CancellationToken cancellationToken);

        [Post("/trk/trabajos")]
        Task<HttpResponseMessage> GetTrabajos([Body] Dominio dominio, [Header("Authorization")] string token, CancellationToken cancellationToken);

        /// <summary>
        /// indice fills the {indice} route segment, so a preview request for job 7 goes to
        /// /trk/previa/7.
        /// </summary>
        [Post("/trk/previa/{indice}")]
        Task<HttpResponseMessage> GetVPrevia(int indice, [Body] Dominio dominio, [Header("Authorization")] string token, CancellationToken cancellationToken);

        /// <summary>
        /// The file travels as a StreamContent body while nombre goes into the route; PostPdf
        /// differs only in ending with /pdf instead of /office.
        /// </summary>
        [Post("/trk/subir/{Nombre}/office")]
        Task<HttpResponseMessage> PostOf([Body] StreamContent archivo, string nombre, [Header("Authorization")] string token, CancellationToken cancellationToken);

        [Post("/trk/subir/{Nombre}/pdf")]
        Task<HttpResponseMessage> PostPdf([Body] StreamContent archivo, string nombre, [Header("Authorization")] string token, CancellationToken cancellationToken);

        /// <summary>
        /// The Serialized body method turns DatosTrabajo into JSON through Refit's content
        /// serializer before sending.
        /// </summary>
        [Post("/trk/enviar")]
        Task<HttpResponseMessage> PostTrabajo([Body(BodySerializationMethod.Serialized)] DatosTrabajo datosTrabajo, [Header("Authorization")] string token, CancellationToken cancellationToken);

        /// <summary>
        /// The qr string is placed in the URL path, while the domain still travels in the body.
        /// </summary>
        [Post("/trk/desbloquear/{qr}")]
        Task<HttpResponseMessage> PostDesbloquear(string qr, [Body] Dominio dominio, [Header("Authorization")] string token, CancellationToken cancellationToken);

        [Post("/trk/imprimir")]
        Task<HttpResponseMessage> PostImprimir([Body(BodySerializationMethod.Serialized)] Impresion impresion, [Header("Authorization")] string token, CancellationToken cancellationToken);

        [Post("/trk/eliminar")]
        Task<HttpResponseMessage> PostEliminar([Body(BodySerializationMethod.Serialized)] Impresion impresion, [Header("Authorization")] string token, CancellationToken cancellationToken);
    }
}
