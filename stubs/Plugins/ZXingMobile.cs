// Stand-in for ZXing.Net.Mobile and ZXing.Net.Mobile.Forms: the scanner page reads the phone's camera
// stand-in (Camera, set by stubs/Phone) and reports what it reads as a ZXing.Net Result.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanningOptions
    {
        public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
    }
}

namespace ZXing.Net.Mobile.Forms
{
    public delegate void ScanResultDelegate(Result result);

    public class ZXingScannerPage : ContentPage
    {
        /// <summary>The camera: answers the text of the code in front of it, or null.</summary>
        public static Func<Task<string>> Camera { get; set; }

        readonly MobileBarcodeScanningOptions _opciones;

        public ZXingScannerPage(MobileBarcodeScanningOptions options = null) => _opciones = options ?? new MobileBarcodeScanningOptions();

        public bool IsScanning { get; set; }

        public event ScanResultDelegate OnScanResult;

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
            var texto = Camera == null ? null : await Camera();
            if (IsScanning && !string.IsNullOrEmpty(texto))
                OnScanResult?.Invoke(new Result(texto, null, null, BarcodeFormat.QR_CODE));
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }
    }
}
