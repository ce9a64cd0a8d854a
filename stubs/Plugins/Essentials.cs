// Stand-in for the Xamarin.Essentials device APIs CalvoLia calls (the served package throws off a device):
// Preferences and SecureStorage kept in files of the phone's data folder, Permissions granted unless the
// phone user denied one, and FilePicker answered by the phone user (Picker, set by stubs/Phone).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    /// <summary>
    /// AppDataDirectory is null until the phone sets it, where Essentials gives a fixed folder for
    /// each app.
    /// </summary>
    public static class FileSystem
    {
        /// <summary>The phone's data folder.</summary>
        public static string AppDataDirectory { get; set; }
    }

    /// <summary>A key-value file in the data folder.</summary>
    class Almacen
    {
        readonly string _archivo;

        public Almacen(string archivo) => _archivo = archivo;

        string Ruta => Path.Combine(FileSystem.AppDataDirectory, _archivo);

        public string Leer(string clave)
        {
            lock (this)
                return Cargar().TryGetValue(clave, out var valor) ? valor : null;
        }

        public void Escribir(string clave, string valor)
        {
            lock (this)
            {
                var datos = Cargar();
                datos[clave] = valor;
                Directory.CreateDirectory(FileSystem.AppDataDirectory);
                File.WriteAllText(Ruta, JsonSerializer.Serialize(datos));
            }
        }

        Dictionary<string, string> Cargar() => File.Exists(Ruta)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Ruta))
            : new Dictionary<string, string>();
    }

    public static class Preferences
    {
        /// <summary>
        /// Preferences go to a JSON file in the data folder, not to the platform's own preferences
        /// store.
        /// </summary>
        static readonly Almacen Datos = new Almacen("preferences.json");

        static T Get<T>(string key, T defaultValue, Func<string, T> convertir)
        {
            var valor = Datos.Leer(key);
            return valor == null ? defaultValue : convertir(valor);
        }

        public static string Get(string key, string defaultValue) => Get(key, defaultValue, v => v);
        public static bool Get(string key, bool defaultValue) => Get(key, defaultValue, bool.Parse);
        public static int Get(string key, int defaultValue) => Get(key, defaultValue, v => int.Parse(v, CultureInfo.InvariantCulture));
        public static long Get(string key, long defaultValue) => Get(key, defaultValue, v => long.Parse(v, CultureInfo.InvariantCulture));

        public static void Set(string key, string value) => Datos.Escribir(key, value);
        public static void Set(string key, bool value) => Datos.Escribir(key, value.ToString());
        public static void Set(string key, int value) => Datos.Escribir(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, long value) => Datos.Escribir(key, value.ToString(CultureInfo.InvariantCulture));
        public static void Set(string key, DateTime value) => Datos.Escribir(key, value.ToString("O", CultureInfo.InvariantCulture));
    }

    public static class SecureStorage
    {
        /// <summary>
        /// Values are kept as plain JSON text, where Essentials encrypts them with the Android
        /// Keystore or the iOS Keychain.
        /// </summary>
        static readonly Almacen Datos = new Almacen("securestorage.json");

        public static Task<string> GetAsync(string key) => Task.Run(() => Datos.Leer(key));

        public static Task SetAsync(string key, string value) => Task.Run(() => Datos.Escribir(key, value));
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted,
    }

    public static class Permissions
    {
        /// <summary>The permissions the phone user has denied.</summary>
        public static HashSet<Type> Denied { get; } = new HashSet<Type>();

        public abstract class BasePermission { }
        public class Camera : BasePermission { }
        public class StorageRead : BasePermission { }
        public class StorageWrite : BasePermission { }

        /// <summary>
        /// Nothing is asked. A permission is granted unless the phone user denied it, where
        /// Essentials shows the system prompt.
        /// </summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(Denied.Contains(typeof(TPermission)) ? PermissionStatus.Denied : PermissionStatus.Granted);
    }

    public class DevicePlatform
    {
        readonly string _nombre;

        DevicePlatform(string nombre) => _nombre = nombre;

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public override string ToString() => _nombre;
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) => Value = fileTypes;

        public IDictionary<DevicePlatform, IEnumerable<string>> Value { get; }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    public class FileResult
    {
        public FileResult(string fullPath) => FullPath = fullPath;

        public string FullPath { get; }
        public string FileName => Path.GetFileName(FullPath);

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        /// <summary>The phone user: answers the path of the chosen file, or null when cancelled.</summary>
        public static Func<PickOptions, Task<string>> Picker { get; set; }

        public static async Task<FileResult> PickAsync(PickOptions options = null)
        {
            // There is no system picker: the phone user types a path. No Picker, or an empty
            // answer, gives null, as a cancelled pick does.
            var ruta = Picker == null ? null : await Picker(options);
            return string.IsNullOrEmpty(ruta) ? null : new FileResult(ruta);
        }
    }
}
