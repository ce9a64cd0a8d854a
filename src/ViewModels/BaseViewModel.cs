/*
 * Base for view models: keeps the Prism navigation service, builds an ApiManager over an API
 * service for Config.ApiUrl, and runs async work through RunSafe, which guards with IsBusy and
 * turns exceptions into an error alert.
 */
using System;
using System.Threading.Tasks;
using Prism.Mvvm;
using Prism.Navigation;
using Xamarin.Forms;
using CalvoLia.Services;
using Acr.UserDialogs;
using CalvoLia.Resx;

namespace CalvoLia.ViewModels
{
    public class BaseViewModel : BindableBase, IDestructible
    {
        protected INavigationService NavigationService { get; }

        public bool IsBusy { get; set; }
        private IApiService<IWebApi> webApi = new ApiService<IWebApi>(Config.ApiUrl);
        public IApiManager ApiManager;

        public BaseViewModel(INavigationService navigationService)
        {
            NavigationService = navigationService;
            ApiManager = new ApiManager(webApi);
           
        }

        /// <summary>
        /// The caller passes a task that is already running. Returning early while IsBusy only
        /// skips awaiting it, and then any exception it throws gets no alert. The finally block
        /// always clears IsBusy.
        /// </summary>
        public async Task RunSafe(Task task, bool ShowLoading = true, string loadingMessage = null)
        {
            try
            {
                if (IsBusy)
                {
                    return;
                }

                IsBusy = true;
                if (ShowLoading)
                {
                    Console.WriteLine(AppResources.Cargando); ;
                }

                await task;
            }
            catch (Exception e)
            {
                IsBusy = false;
                await Application.Current.MainPage.DisplayAlert(AppResources.Error, AppResources.Verifique, AppResources.Ok);
            }
            finally
            {
                IsBusy = false;
                if (ShowLoading)
                {
                    Console.WriteLine(AppResources.Fin);
                }
            }
        }

        public virtual void Destroy()
        {
            
        }
    }
}
