/*
 * Converts an Office document received by navigation into a PDF through the server and forwards
 * the result. OnNavigatedTo takes the file name, stream and extension and picks an icon.
 * EnviarCommand runs EnviarArchivo, which wraps PostOffice in RunSafe. PostOffice uploads the
 * stream with the JWT read once in the constructor and copies the returned bytes into sPdf. It
 * then navigates to EnviarPage with that stream and a ".pdf" extension, or on an error status
 * alerts and returns to the tab pages.
 */
using Acr.UserDialogs;
using CalvoLia.Models;
using CalvoLia.Resx;
using CalvoLia.Services;
using Prism.AppModel;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static System.Net.Mime.MediaTypeNames;

namespace CalvoLia.ViewModels
{
    class OfficePageViewModel : BaseViewModel, INavigationAware, IPageLifecycleAware
    {
        private readonly INavigationService _navigationService;

        public ICommand PostOfficeCommand { get; set; }
        public DelegateCommand EnviarCommand { get; }

        /// <summary>
        /// Stream handed in by navigation; PostOffice rewinds it before each upload.
        /// </summary>
        public Stream streamArchivo;
        /// <summary>
        /// Holds the converted PDF bytes that are passed on to EnviarPage.
        /// </summary>
        public Stream sPdf;


        private string _extension;
		public string extension
		{
			get => _extension;
			set => SetProperty(ref _extension, value);
		}

		private string _nombreArchivo;
		public string nombreArchivo
		{
			get => _nombreArchivo;
			set => SetProperty(ref _nombreArchivo, value);
		}

		private string _jwt;
		public string jwt
		{
			get => _jwt;
			set => SetProperty(ref _jwt, value);
		}		

		private string _icono;
		public string icono
		{
			get => _icono;
			set => SetProperty(ref _icono, value);
		}	

		IUserDialogs _userDialogs = UserDialogs.Instance;

        public OfficePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            _navigationService = navigationService;


			// ----- Llamar PostOffice:
			PostOfficeCommand = new Command(async () =>
			{
				await RunSafe(PostOffice());
			});

			EnviarCommand = new DelegateCommand(EnviarArchivo);

			// --- Obtener Token o JWT:
			jwt = Utilidades.ObtenerToken();
        }

		public void OnNavigatedTo(INavigationParameters parameters)
		{
			// Parameters missing from the navigation leave these fields null, and PostOffice then
			// fails on the stream, which EnviarArchivo reports.
			nombreArchivo = parameters["nombreArchivo"] as string;
			streamArchivo = parameters["streamArchivo"] as Stream;
			extension = parameters["extension"] as string;

			mostrarIcono();
		}


		/// <summary>
		/// A failed send, such as a lost connection or a missing stream, closes the loading and
		/// shows RunSafe's alert instead of escaping this async void.
		/// </summary>
		private async void EnviarArchivo()
		{
			await RunSafe(PostOffice());
			_userDialogs.HideLoading();
		}

        public async Task PostOffice()
        {
			_userDialogs.ShowLoading(AppResources.Procesando);

			// Rewinding lets the same stream be sent again after a failed or repeated attempt;
			// Seek throws if the stream cannot seek.
			streamArchivo.Seek(0, SeekOrigin.Begin);
			var ArchivoOf = new StreamContent(streamArchivo);
			// For example, nombreArchivo "informe" and extension ".docx" give the upload name
			// "informe.docx".
			var nombre = nombreArchivo + extension;

			var PdfResponse = await ApiManager.PostOf(ArchivoOf, nombre, jwt);
			if (PdfResponse.IsSuccessStatusCode)
			{
				var response = await PdfResponse.Content.ReadAsStringAsync();
				var PdfData = await Task.Run(() => Newtonsoft.Json.JsonConvert.DeserializeObject<Pdf>(response));

				// PdfData.datos is the PDF as a byte array, and the copy puts it in a separate
				// MemoryStream handed to the next page.
				var s = new MemoryStream(PdfData.datos);
				sPdf = new MemoryStream();
				await s.CopyToAsync(sPdf);

				_userDialogs.HideLoading();					

				NavigationParameters navigationParameters = new NavigationParameters();
				navigationParameters.Add("nombreArchivo", nombreArchivo);
				navigationParameters.Add("streamArchivo", sPdf);
				navigationParameters.Add("extension", ".pdf");	
				
				// The converted file keeps the original name, while its extension is now ".pdf",
				// so EnviarPage builds a name such as "informe.pdf".
				await _navigationService.NavigateAsync("/EnviarPage", navigationParameters);

			}
			else {
				_userDialogs.HideLoading();

				await _userDialogs.AlertAsync(AppResources.NoProcesar, AppResources.Aviso,
			        AppResources.Aceptar);

				// The absolute path resets the stack to the tab pages once the alert is closed.
				await _navigationService.NavigateAsync("/NavPage/TabsPage");

				Console.WriteLine(AppResources.Error);
			}		
		}

		public void OnNavigatedFrom(INavigationParameters parameters)
		{
		}

		/// <summary>
		/// .doc/.docx, .xls/.xlsx and .ppt/.pptx each map to an icon; any other extension,
		/// including null, leaves icono as it was.
		/// </summary>
		public void mostrarIcono()
        {
			if (extension == ".doc" || extension == ".docx")
			{
				icono = "doc.png";
			}
			else if (extension == ".xls" || extension == ".xlsx")
			{
				icono = "xls.png";
			}
			else if (extension == ".ppt" || extension == ".pptx")
			{
				icono = "ppt.png";
			}
		}

		public void OnAppearing()
		{
		}

		public void OnDisappearing()
		{
		}
	}
}
