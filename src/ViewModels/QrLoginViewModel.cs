/*
 * Runs the first-time setup that ties the app to a domain before sign-in. EscanearQr checks camera
 * permission, scans a code through IQrScanningService and accepts only absolute http or https
 * URLs, which PostQrLogin sends to the server. On success PostQrLogin stores the URL, derives a
 * location identifier, loads the returned locations and swaps the QR panel for a location picker.
 * PostDominioLogin then sends the chosen location, saves the returned domain id in secure storage
 * and its access type in preferences, and opens LoginPage, whose view model reads both. An earlier
 * authorization skips all of this.
 */
using Acr.UserDialogs;
using CalvoLia.Models;
using CalvoLia.Resx;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

using CalvoLia.Services;

namespace CalvoLia.ViewModels
{
	public class QrLoginViewModel : BaseViewModel, INavigationAware

	{
		private readonly INavigationService _navigationService;

		private Dominio _dominioCompleto;

		/// <summary>
		/// Filled from the server's location list; its order gives the index saved under
		/// "indiceLocalidad".
		/// </summary>
		private ObservableCollection<Localidad> _Localidads;		
		private Localidad _localidadSeleccionada;

		private string _TxtQr;
		/// <summary>
		/// MostrarQR and MostrarUbicacion switch between the scan step and the location step; the
		/// constructor starts on the scan step and a successful PostQrLogin flips both.
		/// </summary>
		private bool _MostrarQR;
		private bool _MostrarUbicacion;

		private string _lblInfo;
		

		public ICommand PostQrCommand { get; set; }
		public ICommand PostDominioCommand { get; set; }

		public DelegateCommand EscanearQrCommand { get; }
		public DelegateCommand EnviarQrCommand { get; }
		public DelegateCommand EnviarDominioCommand { get; }

		public Dominio dominioCompleto
		{
			get { return _dominioCompleto; }
			set { SetProperty(ref _dominioCompleto, value); }
		}

		public ObservableCollection<Localidad> Localidads
		{
			get { return _Localidads; }
			set { SetProperty(ref _Localidads, value); }
		}

		public Localidad localidadSeleccionada
		{
			get { return _localidadSeleccionada; }
			set { SetProperty(ref _localidadSeleccionada, value); }
		}		

		public string TxtQr
		{
			get { return _TxtQr; }
			set { SetProperty(ref _TxtQr, value); }
		}

		public bool MostrarQR
		{
			get { return _MostrarQR; }
			set { SetProperty(ref _MostrarQR, value); }
		}

		public bool MostrarUbicacion
		{
			get { return _MostrarUbicacion; }
			set { SetProperty(ref _MostrarUbicacion, value); }
		}

		public string lblInfo
		{
			get { return _lblInfo; }
			set { SetProperty(ref _lblInfo, value); }
		}

		IUserDialogs _userDialogs = UserDialogs.Instance;
		

		public QrLoginViewModel(INavigationService navigationService) : base(navigationService)			
		{
			_navigationService = navigationService;

			MostrarQR		= true;
			MostrarUbicacion = false;

			PostQrCommand = new Command(async () =>
			{
				await RunSafe(PostQrLogin());
			});

			PostDominioCommand = new Command(async () =>
			{
				await RunSafe(PostDominioLogin());
			});
			
			EscanearQrCommand = new DelegateCommand(EscanearQr);
			EnviarQrCommand = new DelegateCommand(EnviarQr);
			EnviarDominioCommand = new DelegateCommand(EnviarDominio);
		}

		public void OnNavigatedTo(INavigationParameters parameters)
		{
			// Set true by a successful login in LoginViewModel, in which case the user goes
			// straight to the tab pages.
			if (Preferences.Get("autorizado", false))
				NavPrincipal();
		}


		public void EnviarQr()
		{			
			// These wrappers let the delegate commands and EscanearQr start the RunSafe-wrapped
			// tasks without awaiting them.
			PostQrCommand.Execute(null);
		}
		public void EnviarDominio()
		{	
			
			PostDominioCommand.Execute(null);
		}

		public async void NavPrincipal()
		{
			await _navigationService.NavigateAsync("/NavPage/TabsPage");
		}

		private async void EscanearQr()
        {
			// Without granted camera access the scanner is never opened and only a warning is
			// shown.
			var status = await Permissions.RequestAsync<Permissions.Camera>();
			if(status != PermissionStatus.Granted)
			{
				await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
					(AppResources.Aviso, AppResources.AvisoPermisoCámara, AppResources.Ok);
				return;
			}

			try {		
				
				var qrService = DependencyService.Get<IQrScanningService>();
				string result = await qrService.ScanAsync();
				
				// A null or empty result ends the method with no alert and no request.
				if (result != null && result != "")
                {
					Uri url;
					// A code with another scheme, or plain text, fails here and shows
					// CodigoNoValido; only http and https URLs reach the server.
					if (Uri.TryCreate(result, UriKind.Absolute, out url) &&
						(url.Scheme == Uri.UriSchemeHttp || url.Scheme == Uri.UriSchemeHttps))
					{
						TxtQr = result;
						EnviarQr();
					}
					else {
						await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
						(AppResources.Aviso, AppResources.CodigoNoValido, AppResources.Ok);	
					}					
				}
			}
			catch (Exception e)
            {
				await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
				(AppResources.Error, e.ToString(), AppResources.Ok);
			}
		}

		public async Task PostQrLogin()
		{
			// Guards the case where no code has been scanned or set, so no request is made with an
			// empty id.
			if (TxtQr == null || TxtQr == "")
            {
			await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
			(AppResources.Aviso, AppResources.CodigoNoValido, AppResources.Ok);
			return;
			}

			Dominio Dominio = new Dominio();
			Dominio.Id = TxtQr;
						
			var QrLoginResponse = await ApiManager.PostQrLogin(Dominio);
			if (QrLoginResponse.IsSuccessStatusCode)
			{
				Preferences.Set("qrCompleto", Dominio.Id);

				// Throws for a string that is not an absolute URI; the exception leaves this
				// method for the RunSafe wrapper in the command.
				Uri myUri = new Uri(Dominio.Id);
				// Joins the second-to-last and third-to-last path segments in reverse order. For
				// example, a path /a/b/c has segments "/", "a/", "b/", "c", giving "b/a/". With
				// fewer than three segments the index goes negative and throws.
				var identificadorLocalidad = myUri.Segments[myUri.Segments.Length - 2] + myUri.Segments[myUri.Segments.Length - 3];
				Preferences.Set("idCifrado", identificadorLocalidad);				

				var response = await QrLoginResponse.Content.ReadAsStringAsync();			
				var localidades = await Task.Run(() => Newtonsoft.Json.JsonConvert.DeserializeObject<Localidades>(response));

				// The ObservableCollection constructor throws if lista is null, so the response
				// must carry a list, even an empty one.
				Localidads = new ObservableCollection<Localidad>(localidades.lista);

				if (Localidads.Count < 1) {
					await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
					(AppResources.Aviso, AppResources.NoLocalidades, AppResources.Ok);
					return; }

				// Preselecting the first entry gives PostDominioLogin a location even if the user
				// never opens the picker.
				localidadSeleccionada = Localidads[0];				

				MostrarUbicacion	= true;
				MostrarQR			= false;
			}
			else
            {				
				await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
				(AppResources.Error, AppResources.CodigoIncorrecto, AppResources.Ok);
				lblInfo = QrLoginResponse.ToString();
				Console.WriteLine(AppResources.Error);
			}
		}
		public async Task PostDominioLogin()
		{
			Dominio Dominio = new Dominio();			
			if (localidadSeleccionada != null)
			{
				Dominio.Id = localidadSeleccionada.identificador;
			} else
			{
				await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
					(AppResources.Error, AppResources.UbicacionRequerida, AppResources.Ok);
				return;
			}
									
			var tipoResponse = await ApiManager.PostTipoLogin(Dominio);

			if (tipoResponse.IsSuccessStatusCode)
			{
				// Saved only after the server accepts the location; IndexOf finds it in the list
				// that PostQrLogin loaded.
				Preferences.Set("indiceLocalidad", Localidads.IndexOf(localidadSeleccionada));

				var response = await tipoResponse.Content.ReadAsStringAsync();			
				var DominioTipo = await Task.Run(() => Newtonsoft.Json.JsonConvert.DeserializeObject<Dominio>(response));		

				dominioCompleto = DominioTipo;

				try {
					// The storage writes and the navigation share one try, so a storage failure
					// keeps the user on this page with the NoGuardarToken alert.
					await SecureStorage.SetAsync("Dominio", dominioCompleto.Id);
					// Tipo becomes the access mode that LoginViewModel compares against
					// grModoAccesoCliente.
					Preferences.Set("modoAcceso", dominioCompleto.Tipo);
					await _navigationService.NavigateAsync("/LoginPage");				
				}
				catch (Exception e)
				{
					await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
						(AppResources.Error, AppResources.NoGuardarToken, AppResources.Ok);
					lblInfo = e.ToString();
				}
			}
			else
			{
				await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
					(AppResources.Error, AppResources.NoInfoUbicacion, AppResources.Ok);
				lblInfo = tipoResponse.ToString();
				Console.WriteLine(AppResources.Error);
			}
			
		}

		public void OnDisappearing()
		{
		}

		public void OnNavigatedFrom(INavigationParameters parameters)
		{
		}
	}
}
