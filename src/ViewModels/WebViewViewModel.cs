/*
 * Holds the PDF address shown by the web view page. The constructor starts from the "urlPdf"
 * preference, or "ninguno" when it is unset. Navigating to the page replaces it with the "urlPdf"
 * parameter, which becomes null when absent.
 */
using CalvoLia.Models;
using Prism.Commands;
using System.Net.Http;
using Xamarin.Forms;
using Prism.Navigation;
using Prism.Mvvm;
using Xamarin.Essentials;

namespace CalvoLia.ViewModels
{   
        public class WebViewViewModel : BaseViewModel, INavigationAware
    {
        private readonly INavigationService _navigationService;
		private string _urlPdf;
		public WebViewViewModel(INavigationService navigationService) : base(navigationService)
		{
			_navigationService = navigationService;

			urlPdf = Preferences.Get("urlPdf", "ninguno");
		}

		public string urlPdf {
			get { return _urlPdf; }
			set { SetProperty(ref _urlPdf, value); }
		}

		void INavigatedAware.OnNavigatedFrom(INavigationParameters parameters)
		{
		}

		void INavigatedAware.OnNavigatedTo(INavigationParameters parameters)
		{
			urlPdf = parameters["urlPdf"] as string;
		}
	}	
}
