// Part of the phone stand-in: the platform services Xamarin.Forms asks a device for, headless.
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CalvoLia.Phone
{
    class Plataforma : IPlatformServices
    {
        readonly HiloPrincipal _hilo;

        public Plataforma(HiloPrincipal hilo) => _hilo = hilo;

        public bool IsInvokeRequired => !_hilo.EsPrincipal;

        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action) => _hilo.Post(_ => action(), null);

        public Ticker CreateTicker() => new Reloj(_hilo);

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input)));

        public string GetMD5Hash(string input) => GetHash(input);

        /// <summary>
        /// Every named size gives 14, where a device gives the platform's size for that name.
        /// </summary>
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;

        public Color GetNamedColor(string name) => Color.Default;

        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            => await new HttpClient().GetStreamAsync(uri, cancellationToken);

        public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();

        /// <summary>
        /// Opening a URI does nothing, where a device passes it to the system.
        /// </summary>
        public void OpenUriAction(Uri uri) { }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer reloj = null;
            reloj = new Timer(_ => _hilo.Post(__ => { if (!callback()) reloj.Dispose(); }, null), null, interval, interval);
        }

        public void QuitApplication() { }

        /// <summary>
        /// Every view measures 100 by 20, where a device measures its native control.
        /// </summary>
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            => new SizeRequest(new Size(100, 20));
    }

    /// <summary>Animation ticks, sent on the main thread.</summary>
    class Reloj : Ticker
    {
        readonly HiloPrincipal _hilo;
        Timer _reloj;

        public Reloj(HiloPrincipal hilo) => _hilo = hilo;

        protected override void EnableTimer()
            => _reloj = new Timer(_ => _hilo.Post(__ => SendSignals(), null), null, 16, 16);

        protected override void DisableTimer() => _reloj?.Dispose();
    }

    class RecursosDelSistema : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
