/*
 * IApiManager declares the same twelve operations as IWebApi with matching names, but without a
 * CancellationToken. Its methods return a raw HttpResponseMessage, so callers must check the
 * status code and read the content themselves. Its Get-named methods share names with IWebApi
 * methods that are POST routes.
 */
using CalvoLia.Models;
using System.Net.Http;
using System.Threading.Tasks;

namespace CalvoLia.Services
{
    public interface IApiManager
    {
        Task<HttpResponseMessage> PostQrLogin(Dominio qr);
        Task<HttpResponseMessage> PostTipoLogin(Dominio dominio);
        Task<HttpResponseMessage> PostAuth(Login login);
        /// <summary>
        /// The token is a plain string that the caller must supply on every authenticated call.
        /// </summary>
        Task<HttpResponseMessage> GetConfiguracion(Dominio dominio, string token);
        Task<HttpResponseMessage> GetTrabajos(Dominio dominio, string token);
        Task<HttpResponseMessage> GetVPrevia(int indice, Dominio dominio, string token);
        /// <summary>
        /// PostOf and PostPdf take a ready StreamContent plus a name, and share names with the
        /// office and pdf upload routes in IWebApi.
        /// </summary>
        Task<HttpResponseMessage> PostOf(StreamContent archivo, string nombre, string token);
        Task<HttpResponseMessage> PostPdf(StreamContent archivo, string nombre, string token);
        Task<HttpResponseMessage> PostTrabajo(DatosTrabajo datosTrabajo, string token);
        Task<HttpResponseMessage> PostDesbloquear(string qr, Dominio dominio, string token);
        Task<HttpResponseMessage> PostImprimir(Impresion impresion, string token);
        Task<HttpResponseMessage> PostEliminar(Impresion impresion, string token);
    }
}
