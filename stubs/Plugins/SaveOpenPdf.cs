// Stand-in for Plugin.XamarinFormsSaveOpenPDFPackage: writes the file to the phone's files folder and
// reports it opened in the phone's viewer (Opened).
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Plugin.XamarinFormsSaveOpenPDFPackage
{
    public class SaveOpenPdf
    {
        /// <summary>Raised with the saved file's path when the viewer opens it.</summary>
        public event Action<string> Opened;

        public async Task SaveAndView(string fileName, string contentType, MemoryStream stream)
        {
            var carpeta = Path.Combine(FileSystem.AppDataDirectory, "Files");
            Directory.CreateDirectory(carpeta);
            var ruta = Path.Combine(carpeta, fileName);
            await File.WriteAllBytesAsync(ruta, stream.ToArray());
            Opened?.Invoke(ruta);
        }
    }

    public static class CrossXamarinFormsSaveOpenPDFPackage
    {
        public static SaveOpenPdf Current { get; } = new SaveOpenPdf();
    }
}
