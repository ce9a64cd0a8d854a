// Part of the phone stand-in: the one main thread on which CalvoLia's UI work and awaited continuations run.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace CalvoLia.Phone
{
    /// <summary>
    /// Runs posted work in order on one thread, and counts the async void operations started on it,
    /// so the phone knows when the app has settled.
    /// </summary>
    public class HiloPrincipal : SynchronizationContext
    {
        readonly BlockingCollection<Action> _cola = new BlockingCollection<Action>();
        readonly Thread _hilo;
        int _enCola;
        int _operaciones;

        /// <summary>Receives what the app's work throws and nobody catches.</summary>
        public event Action<Exception> ErrorNoControlado;

        public HiloPrincipal()
        {
            _hilo = new Thread(Bucle) { IsBackground = true, Name = "principal" };
            _hilo.Start();
        }

        public bool EsPrincipal => Thread.CurrentThread == _hilo;

        /// <summary>No posted work waits and no started operation is still running.</summary>
        public bool Ocioso => _enCola == 0 && _operaciones == 0;

        public bool ColaVacia => _enCola == 0;

        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref _enCola);
            _cola.Add(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state) => Invocar(() => d(state));

        public override void OperationStarted() => Interlocked.Increment(ref _operaciones);

        public override void OperationCompleted() => Interlocked.Decrement(ref _operaciones);

        public override SynchronizationContext CreateCopy() => this;

        /// <summary>Runs the function on the main thread and gives back its result or its exception.</summary>
        public T Invocar<T>(Func<T> funcion)
        {
            if (EsPrincipal) return funcion();
            T resultado = default;
            Exception error = null;
            using var hecho = new ManualResetEventSlim();
            Post(_ =>
            {
                try { resultado = funcion(); }
                catch (Exception e) { error = e; }
                finally { hecho.Set(); }
            }, null);
            hecho.Wait();
            if (error != null) throw new InvalidOperationException(error.Message, error);
            return resultado;
        }

        public void Invocar(Action accion) => Invocar(() => { accion(); return 0; });

        void Bucle()
        {
            SetSynchronizationContext(this);
            foreach (var trabajo in _cola.GetConsumingEnumerable())
            {
                try { trabajo(); }
                catch (Exception e) { ErrorNoControlado?.Invoke(e); }
                finally { Interlocked.Decrement(ref _enCola); }
            }
        }
    }
}
