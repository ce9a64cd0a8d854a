/*
 * Page whose scan button asks a platform QR scanning service for a code and shows the scanned text
 * in txtQr.
 */
using CalvoLia.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalvoLia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QrLoginPage : ContentPage
    {
        public QrLoginPage()
        {
            InitializeComponent();
        }

        private async void btnScan_Clicked(object sender, EventArgs e)
        {
            try
            {
                // DependencyService returns the implementation registered for this interface on
                // the running platform.
                var qrService = DependencyService.Get<IQrScanningService>();
                string resultQr = await qrService.ScanAsync();

                // A null result leaves whatever txtQr already shows unchanged.
                if (resultQr != null)
                {
                    txtQr.Text = resultQr;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
