// Stand-in for Fusillade: a handler that limits how many requests of one priority run at once.
using System.Collections.Concurrent;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Fusillade
{
    public enum Priority
    {
        Speculative = 10,
        UserInitiated = 100,
        Background = 20,
        Explicit = 0,
    }

    public class RateLimitedHttpMessageHandler : DelegatingHandler
    {
        const int MaximoSimultaneas = 4;
        /// <summary>
        /// Each priority has its own limit of four here; Fusillade shares one queue for all
        /// priorities, runs higher ones first and merges duplicate requests.
        /// </summary>
        static readonly ConcurrentDictionary<Priority, SemaphoreSlim> Colas = new ConcurrentDictionary<Priority, SemaphoreSlim>();
        readonly SemaphoreSlim _cola;

        public RateLimitedHttpMessageHandler(HttpMessageHandler handler, Priority basePriority) : base(handler)
            => _cola = Colas.GetOrAdd(basePriority, _ => new SemaphoreSlim(MaximoSimultaneas));

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            await _cola.WaitAsync(cancellationToken);
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            finally
            {
                _cola.Release();
            }
        }
    }
}
