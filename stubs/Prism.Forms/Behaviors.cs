// Stand-in for Prism.Forms (Prism.Behaviors): EventToCommandBehavior, written from CalvoLia's callers.
using System;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    /// <summary>Runs Command when the named event of the element fires, with the value at EventArgsParameterPath of its arguments.</summary>
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsParameterPathProperty = BindableProperty.Create(nameof(EventArgsParameterPath), typeof(string), typeof(EventToCommandBehavior));

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public string EventArgsParameterPath { get => (string)GetValue(EventArgsParameterPathProperty); set => SetValue(EventArgsParameterPathProperty, value); }

        VisualElement _elemento;
        EventInfo _evento;
        Delegate _manejador;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _elemento = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += AlCambiarContexto;
            // The event is looked up once, when attached; Prism's behavior also moves its handler
            // to the new event when EventName changes later.
            _evento = bindable.GetType().GetRuntimeEvent(EventName)
                ?? throw new ArgumentException("No event " + EventName + " on " + bindable.GetType().Name);
            _manejador = Delegate.CreateDelegate(_evento.EventHandlerType, this,
                typeof(EventToCommandBehavior).GetMethod(nameof(AlOcurrir), BindingFlags.NonPublic | BindingFlags.Instance));
            _evento.AddEventHandler(bindable, _manejador);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            _evento.RemoveEventHandler(bindable, _manejador);
            bindable.BindingContextChanged -= AlCambiarContexto;
            base.OnDetachingFrom(bindable);
        }

        void AlCambiarContexto(object sender, EventArgs e) => BindingContext = _elemento.BindingContext;

        void AlOcurrir(object sender, EventArgs e)
        {
            // This stub has no CommandParameter or EventArgsConverter, so the parameter is always
            // the arguments or the value at the path, where Prism would use either of those first
            // when set.
            object parametro = e;
            if (!string.IsNullOrEmpty(EventArgsParameterPath))
                foreach (var parte in EventArgsParameterPath.Split('.'))
                    parametro = parametro?.GetType().GetRuntimeProperty(parte)?.GetValue(parametro);
            if (Command != null && Command.CanExecute(parametro))
                Command.Execute(parametro);
        }
    }
}
