/*
 * Runs each call of a Refit web API through connectivity checks and one retry, and cancels calls
 * in flight when the network is lost. Each public method makes a CancellationTokenSource and
 * passes its token into a lambda that RemoteRequestAsync invokes. It files the source in
 * runningTasks under the Id of the task it gets back, then awaits that task. OnConnectivityChanged
 * keeps IsConnected current and, when the network drops, cancels every filed source.
 * RemoteRequestAsync reads IsConnected and probes Config.ApiUrl before sending, so offline and
 * unreachable calls end as 400 responses rather than exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CalvoLia.Models;
using CalvoLia.Resx;
using Plugin.Connectivity.Abstractions;
using Polly;
using Refit;
using Xamarin.Essentials;
using Config = CalvoLia.Config;

namespace CalvoLia.Services
{
    public class ApiManager:IApiManager
    {
        readonly IUserDialogs _userDialogs = UserDialogs.Instance;
        /// <summary>
        /// Both IsConnected's starting value and the cancellation of requests come from this shared
        /// connectivity object, which the constructor subscribes to.
        /// </summary>
        readonly IConnectivity _connectivity = Plugin.Connectivity.CrossConnectivity.Current;
        IApiService<IWebApi> webApi;
        /// <summary>
        /// Maps the Id of each task returned by RemoteRequestAsync to the source whose token its
        /// request lambda uses; OnConnectivityChanged is the only place that cancels them.
        /// </summary>
        private Dictionary<int, CancellationTokenSource> runningTasks = new Dictionary<int, CancellationTokenSource>();
        private Dictionary<string, Task<HttpResponseMessage>> taskContainer =
            new Dictionary<string, Task<HttpResponseMessage>>();

        /// <summary>
        /// Written by the constructor and OnConnectivityChanged; RemoteRequestAsync checks it
        /// before the probe or any request.
        /// </summary>
        public bool IsConnected { get; set; }
        /// <summary>
        /// Overwritten by the reachability probe of every request, so it reflects only the most
        /// recent call.
        /// </summary>
        public bool IsReachable { get; set; }

        public ApiManager(IApiService<IWebApi> _webApi)
        {

            webApi = _webApi;

            // Seeded here because the event only reports changes; left at its default false, every
            // request would return the offline response until the first change arrived.
            IsConnected = _connectivity.IsConnected;
            _connectivity.ConnectivityChanged += OnConnectivityChanged;

        }

        public async Task<HttpResponseMessage> PostQrLogin(Dominio qr)
        {
            // The lambda captures this source, so the first attempt and Polly's retry send with
            // the same token; once a disconnect cancels it, the retry is handed a token that is
            // already cancelled.
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().PostQrLogin(qr, cancellationTokenSource.Token));
            // Registered once RemoteRequestAsync first waits, before it sends the request, so a
            // disconnect from then on cancels it.
            runningTasks.Add(task.Id, cancellationTokenSource);
            // Offline and unreachable cases complete normally here with the 400 response; a
            // request that fails on both attempts surfaces here as the exception Polly rethrows.
            return await task;
        }

        /// <summary>
        /// Same steps as PostQrLogin; only the Refit method and its arguments differ, and this
        /// holds for every public request method below.
        /// </summary>
        public async Task<HttpResponseMessage> PostTipoLogin(Dominio dominio)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().PostTipoLogin(dominio, cancellationTokenSource.Token));
            runningTasks.Add(task.Id, cancellationTokenSource);
            return await task;
        }

        public async Task<HttpResponseMessage> PostAuth(Login login)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().PostAuth(login, cancellationTokenSource.Token));
            runningTasks.Add(task.Id, cancellationTokenSource);
            return await task;
        }

        public async Task<HttpResponseMessage> GetConfiguracion(Dominio dominio,string token)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().GetConfiguracion(dominio, token, cancellationTokenSource.Token));
            runningTasks.Add(task.Id, cancellationTokenSource);
            return await task;

        }

        public async Task<HttpResponseMessage> GetTrabajos(Dominio dominio, string token)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().GetTrabajos(dominio, token, cancellationTokenSource.Token));
            runningTasks.Add(task.Id, cancellationTokenSource);
            return await task;

        }

        public async Task<HttpResponseMessage> GetVPrevia(int indice, Dominio dominio, string token)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().GetVPrevia(indice, dominio, token, cancellationTokenSource.Token));
            runningTasks.Add(task.Id, cancellationTokenSource);
            return await task;
        }

        public async Task<HttpResponseMessage> PostOf(StreamContent archivo, string nombre, string token)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().PostOf(archivo,nombre,token, cancellationTokenSource.Token));
            runningTasks.Add(task.Id, cancellationTokenSource);
            return await task;

        }

        public async Task<HttpResponseMessage> PostPdf(StreamContent archivo, string nombre, string token)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().PostPdf(archivo,nombre, token, cancellationTokenSource.Token));
            runningTasks.Add(task.Id, cancellationTokenSource);
            return await task;

        }

        public async Task<HttpResponseMessage> PostTrabajo(DatosTrabajo datosTrabajo,string token)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().PostTrabajo(datosTrabajo,token, cancellationTokenSource.Token));
            runningTasks.Add(task.Id, cancellationTokenSource);
            return await task;

        }

        public async Task<HttpResponseMessage> PostDesbloquear(string qr,Dominio dominio, string token)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().PostDesbloquear(qr, dominio, token, cancellationTokenSource.Token));
            runningTasks.Add(task.Id, cancellationTokenSource);
            return await task;

        }

        public async Task<HttpResponseMessage> PostImprimir(Impresion impresion, string token)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().PostImprimir(impresion, token, cancellationTokenSource.Token));
            runningTasks.Add(task.Id, cancellationTokenSource);
            return await task;

        }

        public  async Task<HttpResponseMessage> PostEliminar(Impresion impresion, string token)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            var task = RemoteRequestAsync(() => webApi.GetApi().PostEliminar(impresion, token, cancellationTokenSource.Token));
            runningTasks.Add(task.Id, cancellationTokenSource);
            return await task;
        }

        /// <summary>
        /// Runs on every connectivity change; on reconnect it only updates IsConnected, while on
        /// loss it also cancels each registered source.
        /// </summary>
        private void OnConnectivityChanged(object sender, Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs e)
        {
            IsConnected = e.IsConnected;
            if (!e.IsConnected)
            {
                // ToList copies the entries first because removing from a Dictionary while
                // enumerating it throws InvalidOperationException.
                foreach (var item in runningTasks.ToList())
                {
                    item.Value.Cancel();
                    // Dropping the entry after Cancel means a later disconnect cancels only
                    // requests registered since this one.
                    runningTasks.Remove(item.Key);
                }
            }
        }

        /// <summary>
        /// Never throws for offline or unreachable cases. It returns a synthetic 400 response whose
        /// content is the localized no-connection message, so callers must check StatusCode. The
        /// request is started by calling task, once per attempt.
        /// </summary>
        protected async Task<TData> RemoteRequestAsync<TData>(Func<Task<TData>> task) where TData : HttpResponseMessage, new()
        {
            //Imagina q estamos sin internet
            TData data = new TData();
            // data starts as a default HttpResponseMessage with status 200 OK; both early exits
            // overwrite StatusCode with 400 and Content with the message before returning it.
            if (!IsConnected)
            {
                var mensajeSinConexion = AppResources.NoConexionServidor;
                data.StatusCode = HttpStatusCode.BadRequest;
                data.Content = new StringContent(mensajeSinConexion);
                System.Console.WriteLine(mensajeSinConexion);
                _userDialogs.Toast(mensajeSinConexion, TimeSpan.FromSeconds(1));
                return data;
            }

            // Do an extra check
            Uri.TryCreate(Config.ApiUrl, UriKind.Absolute, out var remote);
            // The probe targets Config.ApiUrl with a 5-second timeout and runs on every request,
            // so each call waits for it before anything is sent.
            IsReachable = await _connectivity.IsRemoteReachable(remote, TimeSpan.FromSeconds(5));
            if (!IsReachable)
            {
                var mensajeRemotoSinConexion = AppResources.NoConexionServidor;
                data.StatusCode = HttpStatusCode.BadRequest;
                data.Content = new StringContent(mensajeRemotoSinConexion);
                System.Console.WriteLine(mensajeRemotoSinConexion);
                _userDialogs.Toast(mensajeRemotoSinConexion, TimeSpan.FromSeconds(1));
                return data;
            }

                //Reintentar 1 vez
                data = await Policy.Handle<WebException>()
                    .Or<ApiException>()
                    .Or<TaskCanceledException>()
                    .WaitAndRetryAsync(
                        1,
                        retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt))
                    ).ExecuteAsync(async () =>
                    {
                        // Polly runs this delegate a second time on WebException, ApiException or
                        // TaskCanceledException, which sends the request again. With one retry and
                        // Math.Pow(2, attempt), the single wait is 2^1 = 2 seconds. If the second
                        // attempt fails as well, the exception reaches the caller.
                        var peticion = task();
                        var result = await peticion;
                        // A 401 is still returned normally as result and is not retried; its only
                        // extra effect is storing false under the "autorizado" preference key.
                        if (result.StatusCode == HttpStatusCode.Unauthorized)
                        {

                            Preferences.Set("autorizado", false);  
                        }

                        runningTasks.Remove(peticion.Id);

                        return result;
                    });

                // Reached only when an attempt produced a response, whatever its status code.
                return data;
        }



    }
}
