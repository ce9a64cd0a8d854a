// Stand-in for Prism.Forms (Prism.Mvvm): BindableBase and ViewModelLocator, written from CalvoLia's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.AppModel;
using Prism.Navigation;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Behaviors")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (!SetProperty(ref storage, value, propertyName)) return false;
            onChanged?.Invoke();
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>Is told whether its tab is the selected one.</summary>
    public interface IActiveAware
    {
        bool IsActive { get; set; }
        event EventHandler IsActiveChanged;
    }

    /// <summary>
    /// Gives a page its view model: the registered one, else Views.XPage -> ViewModels.XPageViewModel,
    /// built by the container with a navigation service of that page.
    /// </summary>
    public static class ViewModelLocator
    {
        internal static readonly Dictionary<Type, Type> Registrados = new Dictionary<Type, Type>();

        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached(
            "AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if ((bool?)newValue == true && bindable is Page page) Autowire(page);
            });

        public static bool? GetAutowireViewModel(BindableObject bindable) => (bool?)bindable.GetValue(AutowireViewModelProperty);

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        internal static void Autowire(Page page)
        {
            var vista = page.GetType();
            if (!Registrados.TryGetValue(vista, out var tipo))
            {
                // Names ending in View also get ViewModel appended here, where Prism's default
                // convention appends only Model, so MainView maps to MainViewModel.
                var nombre = vista.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel";
                tipo = vista.Assembly.GetType(nombre);
            }
            var contenedor = PrismApplicationBase.Contenedor;
            if (tipo == null || contenedor == null) return;
            page.BindingContext = contenedor.Resolve(tipo, new PageNavigationService(contenedor, page));
            // Only the view model hears these events here; Prism's lifecycle behavior also calls a
            // page that itself implements IPageLifecycleAware.
            page.Appearing += (s, e) => (page.BindingContext as IPageLifecycleAware)?.OnAppearing();
            page.Disappearing += (s, e) => (page.BindingContext as IPageLifecycleAware)?.OnDisappearing();
        }
    }
}

namespace Prism.AppModel
{
    public interface IPageLifecycleAware
    {
        void OnAppearing();
        void OnDisappearing();
    }
}
