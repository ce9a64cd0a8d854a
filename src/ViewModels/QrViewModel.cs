/*
 * Opens a full-screen barcode scanner as a modal page and publishes what it reads through Result.
 * ButtonCommand builds a ZXing scanner page limited to QR, Code 128 and EAN-13 and adds a Close
 * toolbar item. It then pushes the page wrapped in a navigation page. Either a scan or Close stops
 * scanning and pops the modal on the main thread.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;
using ZXing.Mobile;
using CalvoLia.Resx;

namespace CalvoLia.ViewModels
{
	public class QrViewModel : INotifyPropertyChanged
	{

		string _result;
		public string Result
		{
			set
			{
				_result = value;
				OnPropertyChanged();
			}
		
			get { return _result; }
		}

		public ICommand ButtonCommand { private set; get; }

		public QrViewModel()
		{
			ButtonCommand = new Command(OnButtonCommand);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}			
		}

		void OnButtonCommand()
		{			

			var options = new MobileBarcodeScanningOptions();
			options.PossibleFormats = new List<ZXing.BarcodeFormat>
				{
					ZXing.BarcodeFormat.QR_CODE,
					ZXing.BarcodeFormat.CODE_128,
					ZXing.BarcodeFormat.EAN_13
				}; 			

			var page = new ZXingScannerPage(options)
			{
				Title = "Scanner"
			};

			ToolbarItem item = new ToolbarItem()
			{
				Text = "Close"
			};
			item.Clicked += (sender, e) =>
			{
				page.IsScanning = false;

				Device.BeginInvokeOnMainThread(() =>
				{
					Application.Current.MainPage.Navigation.PopModalAsync();
				});
			};
			page.ToolbarItems.Add(item);

			page.OnScanResult += (result) =>
			{
				// Stop analysis until we navigate away so we don't keep reading barcodes
				page.IsScanning = false;

				// Do something with the result
				Device.BeginInvokeOnMainThread(() =>
				{
					Application.Current.MainPage.Navigation.PopModalAsync();

					if (string.IsNullOrEmpty(result.Text))
					{
						Result = AppResources.CodigoNoValido;
					}
					else
					{
						// A read value is stored with a leading space, so "123" becomes " 123"; an
						// empty read stores the invalid-code message instead.
						Result = " " + result.Text;			
					}					
				});
			};

			Application.Current.MainPage.Navigation.PushModalAsync(
				new NavigationPage(page) { BarTextColor = Color.White, BarBackgroundColor = Color.CadetBlue }, true);
		}
	}
}
