// Stand-in for Acr.UserDialogs: the dialogs CalvoLia calls. The phone (stubs/Phone) sets Instance
// to the dialogs it shows on its screen.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void Toast(string message, TimeSpan? dismissTimer = null);
        void ShowLoading(string title = null);
        void HideLoading();
        Task AlertAsync(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; set; }
    }
}
