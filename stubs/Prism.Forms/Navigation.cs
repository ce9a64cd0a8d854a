// Stand-in for Prism.Forms (Prism.Navigation): page navigation by registered name, written from CalvoLia's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        object this[string key] { get; }
        T GetValue<T>(string key);
    }

    public class NavigationParameters : Dictionary<string, object>, INavigationParameters
    {
        public new object this[string key] => TryGetValue(key, out var valor) ? valor : null;

        public T GetValue<T>(string key) => TryGetValue(key, out var valor) && valor != null
            ? (T)Convert.ChangeType(valor, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T))
            : default;
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware { }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
    }

    class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    /// <summary>
    /// "/A/B" replaces the main page with A holding B; a relative name is pushed on the page's
    /// NavigationPage, else becomes the main page when there is none, else is pushed modal.
    /// </summary>
    public class PageNavigationService : INavigationService
    {
        readonly IContainerRegistry _contenedor;
        readonly Page _pagina;

        public PageNavigationService(IContainerRegistry contenedor, Page pagina)
        {
            _contenedor = contenedor;
            _pagina = pagina;
        }

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            // Prism adds its own navigation-mode entry to the parameters; this stub passes them on
            // unchanged.
            parameters ??= new NavigationParameters();
            try
            {
                // The name is only split on slashes, so a query string such as A?x=1 stays part of
                // the page name, where Prism reads it as parameters.
                var paginas = name.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(CrearPagina).ToList();
                for (int i = 1; i < paginas.Count; i++)
                {
                    // Prism pushes a segment that follows a page other than a NavigationPage
                    // modally; this stub throws, and the navigation returns a failed result.
                    if (!(paginas[i - 1] is NavigationPage contenedora))
                        throw new InvalidOperationException(paginas[i - 1].GetType().Name + " cannot hold " + paginas[i].GetType().Name);
                    // This push and the ones below never animate; Prism animates unless told not
                    // to.
                    await contenedora.PushAsync(paginas[i], false);
                }

                var app = Application.Current;
                var actual = Visibles(Superior(app));
                if (name.StartsWith("/") || app.MainPage == null)
                {
                    while (app.MainPage != null && app.MainPage.Navigation.ModalStack.Count > 0)
                        await app.MainPage.Navigation.PopModalAsync(false);
                    // Neither branch asks the leaving view model IConfirmNavigation.CanNavigate,
                    // as Prism does before navigating.
                    Avisar(actual, vm => vm.OnNavigatedFrom(parameters));
                    app.MainPage = paginas[0];
                    foreach (var vm in actual.Select(p => p.BindingContext).OfType<IDestructible>())
                        vm.Destroy();
                }
                else
                {
                    var navegacion = Ancestros(_pagina ?? Superior(app)).OfType<NavigationPage>().FirstOrDefault();
                    Avisar(actual, vm => vm.OnNavigatedFrom(parameters));
                    if (navegacion != null && !(paginas[0] is NavigationPage))
                        await navegacion.PushAsync(paginas[0], false);
                    else
                        await (_pagina ?? app.MainPage).Navigation.PushModalAsync(paginas[0], false);
                }
                Avisar(paginas.SelectMany(Visibles).Distinct().ToList(), vm => vm.OnNavigatedTo(parameters));
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                return new NavigationResult { Success = false, Exception = e };
            }
        }

        Page CrearPagina(string nombre)
        {
            var pagina = (Page)_contenedor.Resolve(typeof(object), nombre);
            if (pagina.BindingContext == null && ViewModelLocator.GetAutowireViewModel(pagina) == null)
                ViewModelLocator.Autowire(pagina);
            if (pagina is TabbedPage pestanas)
            {
                Activar(pestanas);
                pestanas.CurrentPageChanged += (s, e) => Activar(pestanas);
            }
            return pagina;
        }

        static void Activar(TabbedPage pestanas)
        {
            foreach (var hija in pestanas.Children)
                if (hija.BindingContext is IActiveAware activa)
                    activa.IsActive = hija == pestanas.CurrentPage;
        }

        static void Avisar(IEnumerable<Page> paginas, Action<INavigatedAware> accion)
        {
            foreach (var vm in paginas.Select(p => p.BindingContext).OfType<INavigatedAware>().Distinct().ToList())
                accion(vm);
        }

        /// <summary>The page on top: the last modal page, else the main page.</summary>
        static Page Superior(Application app)
            => app.MainPage?.Navigation.ModalStack.LastOrDefault() ?? app.MainPage;

        /// <summary>The page and, through NavigationPage and TabbedPage, the pages it shows.</summary>
        static List<Page> Visibles(Page pagina)
        {
            var lista = new List<Page>();
            while (pagina != null)
            {
                lista.Add(pagina);
                pagina = (pagina as IPageContainer<Page>)?.CurrentPage;
            }
            return lista;
        }

        static IEnumerable<Element> Ancestros(Element elemento)
        {
            for (; elemento != null; elemento = elemento.Parent)
                yield return elemento;
        }
    }
}
