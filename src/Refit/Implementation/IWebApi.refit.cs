#pragma warning disable
namespace Refit.Implementation
{
    using System;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;
    using global::Refit;
    using CalvoLia;
    using CalvoLia.Models;
    using CalvoLia.Services;

    /// <summary>
    /// The outer static class only groups the implementation; the attributes keep it out of
    /// coverage reports, let the debugger step over it and, through Preserve, stop the Xamarin
    /// linker from stripping it.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [RefitInternalGenerated.Preserve]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    internal static class GeneratedCalvoLia
    {
    /// <summary>
    /// Being private, this class is never constructed in this file; code outside can only create it
    /// by reflection and use it through IWebApi.
    /// </summary>
    [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1649:FileHeaderFileNameDocumentationMustMatchTypeName", Justification = "Generated code.")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [RefitInternalGenerated.Preserve]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [global::System.Reflection.Obfuscation(Exclude=true)]
    [global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
    private class CalvoLiaServicesIWebApi : IWebApi
    {
        /// <inheritdoc />
        public HttpClient Client { get; }
        /// <summary>
        /// A single builder serves every method; it is asked for a request function again on each
        /// call.
        /// </summary>
        readonly IRequestBuilder requestBuilder;
        
        /// <inheritdoc />
        public CalvoLiaServicesIWebApi(HttpClient client, IRequestBuilder requestBuilder)
        {
            // Every request goes through this client, so its base address and default headers
            // apply to all calls.
            Client = client;
            this.requestBuilder = requestBuilder;
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> PostQrLogin(CalvoLia.Models.Dominio qr, System.Threading.CancellationToken cancellationToken)
        {
            // Order matters: the array must line up with the parameter types passed on the next
            // line, since the builder binds them by position, here the Dominio body first and the
            // cancellation token last.
            var arguments = new object[] { qr, cancellationToken };
            // The name alone would not single out an overload, so the exact parameter types are
            // passed too; if they drift from IWebApi's declaration, the lookup fails.
            var func = requestBuilder.BuildRestResultFuncForMethod("PostQrLogin", new Type[] { typeof(CalvoLia.Models.Dominio), typeof(System.Threading.CancellationToken) }        );
            // With HttpResponseMessage as the result type, Refit hands back the response without
            // throwing on an error status, so callers must check the status code themselves.
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> PostTipoLogin(CalvoLia.Models.Dominio dominio, System.Threading.CancellationToken cancellationToken)
        {
            // Same shape as the QR login call: one Dominio and the token, bound in that order.
            var arguments = new object[] { dominio, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostTipoLogin", new Type[] { typeof(CalvoLia.Models.Dominio), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> PostAuth(CalvoLia.Models.Login login, System.Threading.CancellationToken cancellationToken)
        {
            // The Login object is the only data argument; where it goes in the request is set by
            // the attributes on IWebApi.PostAuth.
            var arguments = new object[] { login, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostAuth", new Type[] { typeof(CalvoLia.Models.Login), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> GetConfiguracion(CalvoLia.Models.Dominio dominio, string token, System.Threading.CancellationToken cancellationToken)
        {
            // The token string sits between the Dominio and the cancellation token; its placement
            // in the request comes from IWebApi's attributes.
            var arguments = new object[] { dominio, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("GetConfiguracion", new Type[] { typeof(CalvoLia.Models.Dominio), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> GetTrabajos(CalvoLia.Models.Dominio dominio, string token, System.Threading.CancellationToken cancellationToken)
        {
            // Identical argument layout to GetConfiguracion; only the method name passed to the
            // builder differs.
            var arguments = new object[] { dominio, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("GetTrabajos", new Type[] { typeof(CalvoLia.Models.Dominio), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> GetVPrevia(int indice, CalvoLia.Models.Dominio dominio, string token, System.Threading.CancellationToken cancellationToken)
        {
            // The int is boxed into the object array, so a call with indice 3 stores a boxed 3 at
            // position 0, ahead of the Dominio and token.
            var arguments = new object[] { indice, dominio, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("GetVPrevia", new Type[] { typeof(int), typeof(CalvoLia.Models.Dominio), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> PostOf(System.Net.Http.StreamContent archivo, string nombre, string token, System.Threading.CancellationToken cancellationToken)
        {
            // The StreamContent is passed through as is; its stream is read only when the function
            // below sends the request, so it must stay open until the returned task completes.
            var arguments = new object[] { archivo, nombre, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostOf", new Type[] { typeof(System.Net.Http.StreamContent), typeof(string), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> PostPdf(System.Net.Http.StreamContent archivo, string nombre, string token, System.Threading.CancellationToken cancellationToken)
        {
            // Same four arguments as PostOf; the two differ only by the method name used for the
            // lookup.
            var arguments = new object[] { archivo, nombre, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostPdf", new Type[] { typeof(System.Net.Http.StreamContent), typeof(string), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> PostTrabajo(CalvoLia.Models.DatosTrabajo datosTrabajo, string token, System.Threading.CancellationToken cancellationToken)
        {
            // The DatosTrabajo object and token are bound in that order, followed by the
            // cancellation token.
            var arguments = new object[] { datosTrabajo, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostTrabajo", new Type[] { typeof(CalvoLia.Models.DatosTrabajo), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> PostDesbloquear(string qr, CalvoLia.Models.Dominio dominio, string token, System.Threading.CancellationToken cancellationToken)
        {
            // The QR string comes first, then the Dominio, the token and the cancellation token,
            // four slots in all.
            var arguments = new object[] { qr, dominio, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostDesbloquear", new Type[] { typeof(string), typeof(CalvoLia.Models.Dominio), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> PostImprimir(CalvoLia.Models.Impresion impresion, string token, System.Threading.CancellationToken cancellationToken)
        {
            // An Impresion object plus the token, three slots with the cancellation token.
            var arguments = new object[] { impresion, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostImprimir", new Type[] { typeof(CalvoLia.Models.Impresion), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
        
        /// <inheritdoc />
        public Task<System.Net.Http.HttpResponseMessage> PostEliminar(CalvoLia.Models.Impresion impresion, string token, System.Threading.CancellationToken cancellationToken)
        {
            // Same layout as PostImprimir; only the looked-up method name differs.
            var arguments = new object[] { impresion, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostEliminar", new Type[] { typeof(CalvoLia.Models.Impresion), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.PostQrLogin(CalvoLia.Models.Dominio qr, System.Threading.CancellationToken cancellationToken)
        {
            // Calls through IWebApi land here rather than on the public twin above, so a change to
            // one body must be made to both to keep them matching.
            var arguments = new object[] { qr, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostQrLogin", new Type[] { typeof(CalvoLia.Models.Dominio), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.PostTipoLogin(CalvoLia.Models.Dominio dominio, System.Threading.CancellationToken cancellationToken)
        {
            // Mirrors the public PostTipoLogin exactly, including argument order.
            var arguments = new object[] { dominio, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostTipoLogin", new Type[] { typeof(CalvoLia.Models.Dominio), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.PostAuth(CalvoLia.Models.Login login, System.Threading.CancellationToken cancellationToken)
        {
            // Mirrors the public PostAuth; the Login object stays at position 0.
            var arguments = new object[] { login, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostAuth", new Type[] { typeof(CalvoLia.Models.Login), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.GetConfiguracion(CalvoLia.Models.Dominio dominio, string token, System.Threading.CancellationToken cancellationToken)
        {
            // Mirrors the public GetConfiguracion, with the token in the middle slot.
            var arguments = new object[] { dominio, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("GetConfiguracion", new Type[] { typeof(CalvoLia.Models.Dominio), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.GetTrabajos(CalvoLia.Models.Dominio dominio, string token, System.Threading.CancellationToken cancellationToken)
        {
            // Mirrors the public GetTrabajos argument by argument.
            var arguments = new object[] { dominio, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("GetTrabajos", new Type[] { typeof(CalvoLia.Models.Dominio), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.GetVPrevia(int indice, CalvoLia.Models.Dominio dominio, string token, System.Threading.CancellationToken cancellationToken)
        {
            // The boxed index stays first, matching the typeof(int) at the head of the type array.
            var arguments = new object[] { indice, dominio, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("GetVPrevia", new Type[] { typeof(int), typeof(CalvoLia.Models.Dominio), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.PostOf(System.Net.Http.StreamContent archivo, string nombre, string token, System.Threading.CancellationToken cancellationToken)
        {
            // Same stream lifetime rule as the public PostOf: the content is read only when the
            // request is sent.
            var arguments = new object[] { archivo, nombre, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostOf", new Type[] { typeof(System.Net.Http.StreamContent), typeof(string), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.PostPdf(System.Net.Http.StreamContent archivo, string nombre, string token, System.Threading.CancellationToken cancellationToken)
        {
            // Mirrors the public PostPdf; archivo, nombre and token keep their order.
            var arguments = new object[] { archivo, nombre, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostPdf", new Type[] { typeof(System.Net.Http.StreamContent), typeof(string), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.PostTrabajo(CalvoLia.Models.DatosTrabajo datosTrabajo, string token, System.Threading.CancellationToken cancellationToken)
        {
            // Mirrors the public PostTrabajo.
            var arguments = new object[] { datosTrabajo, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostTrabajo", new Type[] { typeof(CalvoLia.Models.DatosTrabajo), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.PostDesbloquear(string qr, CalvoLia.Models.Dominio dominio, string token, System.Threading.CancellationToken cancellationToken)
        {
            // Mirrors the public PostDesbloquear, QR string first.
            var arguments = new object[] { qr, dominio, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostDesbloquear", new Type[] { typeof(string), typeof(CalvoLia.Models.Dominio), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.PostImprimir(CalvoLia.Models.Impresion impresion, string token, System.Threading.CancellationToken cancellationToken)
        {
            // Mirrors the public PostImprimir.
            var arguments = new object[] { impresion, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostImprimir", new Type[] { typeof(CalvoLia.Models.Impresion), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }

        /// <inheritdoc />
        Task<System.Net.Http.HttpResponseMessage> global::CalvoLia.Services.IWebApi.PostEliminar(CalvoLia.Models.Impresion impresion, string token, System.Threading.CancellationToken cancellationToken)
        {
            // Mirrors the public PostEliminar, the last call on the interface.
            var arguments = new object[] { impresion, token, cancellationToken };
            var func = requestBuilder.BuildRestResultFuncForMethod("PostEliminar", new Type[] { typeof(CalvoLia.Models.Impresion), typeof(string), typeof(System.Threading.CancellationToken) }        );
            return (Task<System.Net.Http.HttpResponseMessage>)func(Client, arguments);
        }
    }
    }
}
#pragma warning restore
