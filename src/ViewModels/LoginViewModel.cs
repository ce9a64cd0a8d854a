/*
 * Drives the sign-in screen that follows domain selection. The constructor reads the domain that
 * QrLoginViewModel saved in secure storage under "Dominio" and the access mode it saved in
 * preferences under "modoAcceso". mostrarModoAcceso then shapes the form for that mode.
 * LoginCommand goes through Auth and PostLoginCommand into PostLogin, which posts the credentials
 * with the domain as key. On success it stores the token and user details and opens the tab pages;
 * on failure it shows an alert, and a missing setup sends the user back to QR login.
 */
using CalvoLia.Models;
using CalvoLia.Resx;
using Prism.Commands;
using Prism.Navigation;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CalvoLia.ViewModels
{
	public class LoginViewModel : BaseViewModel

	{
		private readonly INavigationService _navigationService;
		
		private Login _loginResp;
		private string _dominio;
		private int _modoAcceso;
		private string _txtUser;
		private string _txtPass;
		private string _lblInfo;
		private bool _usuarioHabilitado;
		private string _tipoTeclado;
		private string _lblPass;


		public ICommand PostLoginCommand { get; set; }
		public DelegateCommand LoginCommand { get; }

		public Login loginResp
		{
			get { return _loginResp; }
			set { SetProperty(ref _loginResp, value); }
		}
		public string dominio
		{
			get { return _dominio; }
			set { SetProperty(ref _dominio, value); }
		}
		public int modoAcceso
		{
			get { return _modoAcceso; }
			set { SetProperty(ref _modoAcceso, value); }
		}
		public string txtUser
		{
			get { return _txtUser; }
			set { SetProperty(ref _txtUser, value); }
		}
		public string txtPass
		{
			get { return _txtPass; }
			set { SetProperty(ref _txtPass, value); }
		}
		public string lblInfo
		{
			get { return _lblInfo; }
			set { SetProperty(ref _lblInfo, value); }
		}
		public bool usuarioHabilitado
		{
			get { return _usuarioHabilitado; }
			set { SetProperty(ref _usuarioHabilitado, value); }
		}
		public string tipoTeclado
		{
			get { return _tipoTeclado; }
			set { SetProperty(ref _tipoTeclado, value); }
		}
		public string lblPass
		{
			get => _lblPass;
			set { SetProperty(ref _lblPass, value); }
		}		

		public LoginViewModel(INavigationService navigationService) : base(navigationService)			
		{
			_navigationService = navigationService;
			
			PostLoginCommand = new Command(async () =>
			{
				await RunSafe(PostLogin());
			});

			LoginCommand = new DelegateCommand(Auth);

			try
			{
				// The check reads the stored domain itself through Result, so a missing domain also
				// sends the user back to the QR screen.
				var dominioGuardado = SecureStorage.GetAsync("Dominio");
				// -1 is the fallback when the key is absent, and the check below treats it as no
				// saved mode.
				modoAcceso = Preferences.Get("modoAcceso", -1);

				if (dominioGuardado.Result != null && modoAcceso != -1)
				{					
					// Result blocks the constructor until secure storage answers; a failed read
					// surfaces in the check and is handled by the catch below.
					dominio = dominioGuardado.Result;
				}
				else {
					NavQrLogin(AppResources.PorFavorEscanee);					
				}
			}
			catch (Exception e)
			{
				// The exception text is kept in lblInfo before the user is sent to scan again.
				lblInfo = e.ToString();
				NavQrLogin(AppResources.NoLectura);
			}

			// Runs even after a redirect to QR login, so the fields follow whatever modoAcceso was
			// read; a value matching none of the four members leaves them untouched.
			mostrarModoAcceso();						
		}

		public void Auth()		{

			// Goes through PostLoginCommand so the login runs inside RunSafe rather than straight
			// from this synchronous delegate.
			PostLoginCommand.Execute(null);	
		}

		/// <summary>
		/// async void lets the constructor and mostrarModoAcceso call it without awaiting.
		/// Navigation waits until the alert is dismissed, and the leading slash makes Prism reset
		/// the stack to the QR page.
		/// </summary>
		public async void NavQrLogin(string mensaje)
		{
			await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
				(AppResources.Aviso, mensaje, AppResources.Ok);
			await _navigationService.NavigateAsync("/QrLoginPage");
		}

		/// <summary>
		/// For example, PIN mode disables and clears the user field, uses a phone keypad and labels
		/// the secret "PIN". UsuarioPIN keeps the user field with the same keypad, and Usuario uses
		/// the default keyboard with a password label. tipoTeclado holds names that Xamarin.Forms'
		/// Keyboard type converter accepts.
		/// </summary>
		public void mostrarModoAcceso()
		{
			if(modoAcceso == (int)grModoAccesoCliente.Ninguno)
				NavQrLogin(AppResources.UsoDeshabilitado);
			else if(modoAcceso == (int)grModoAccesoCliente.PIN)
			{
				usuarioHabilitado = false;
				txtUser = "";
				tipoTeclado = "Telephone";
				lblPass = "PIN";
			}
			else if(modoAcceso == (int)grModoAccesoCliente.UsuarioPIN)
			{
				usuarioHabilitado = true;
				tipoTeclado = "Telephone";
				lblPass = "PIN";
			}
			else if (modoAcceso == (int)grModoAccesoCliente.Usuario)
			{
				usuarioHabilitado = true;
				tipoTeclado = "Default";
				lblPass = "Contraseña";
			}
		}
		
		public async Task PostLogin()
		{
			Login Login = new Login();			
			Login.Usuario = txtUser;
			Login.Password = txtPass;
			// Llave carries the domain stored during QR login; in PIN mode txtUser is sent as the
			// empty string set by mostrarModoAcceso.
			Login.Llave = dominio;
						
			var AuthResponse = await ApiManager.PostAuth(Login);			
			if (AuthResponse.IsSuccessStatusCode)
			{			

				var response = await AuthResponse.Content.ReadAsStringAsync();			
				var respAuth = await Task.Run(() => Newtonsoft.Json.JsonConvert.DeserializeObject<Auth>(response));

				try
				{			

					// The token goes to secure storage, where Utilidades.ObtenerToken reads it for
					// later requests; the rest are plain preferences. Setting "autorizado" to true
					// lets QrLoginViewModel skip straight to the tab pages on a later visit.
					await SecureStorage.SetAsync("token", respAuth.Token);					
					Preferences.Set("indiceUsuario", respAuth.Id);
					Preferences.Set("minExp", respAuth.DiasExp);
					Preferences.Set("dateExp", respAuth.DTExp);
					Preferences.Set("nombreUsuario", respAuth.Nombre);
					Preferences.Set("usuarioUsuario", respAuth.Usuario);
					Preferences.Set("correoUsuario", respAuth.Correo);
					Preferences.Set("autorizado", true);

					await _navigationService.NavigateAsync("/NavPage/TabsPage");			
				}
				catch (Exception e)
				{
					await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
						(AppResources.Error, AppResources.NoGuardarToken, AppResources.Ok);
					Console.WriteLine(e.Message);
				}
			}
			else
			{
				// Cleared on rejection so QrLoginViewModel does not jump to the tabs on an earlier
				// authorization.
				Preferences.Set("autorizado", false);
				await Prism.PrismApplicationBase.Current.MainPage.DisplayAlert
				(AppResources.Error, AppResources.NoInicioSesion, AppResources.Ok);
				Console.WriteLine(AuthResponse.ToString());
			}
		}
	}
}
