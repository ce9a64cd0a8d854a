// The phone stand-in's start: reads commands from standard input (a terminal or a pipe) and prints the screen after each.
using System;
using System.IO;

namespace CalvoLia.Phone
{
    static class Program
    {
        static int Main(string[] args)
        {
            var api = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("CALVOLIA_API");
            if (string.IsNullOrEmpty(api))
            {
                Console.Error.WriteLine("Uso: CalvoLia.Phone <dirección del servidor> [carpeta de datos]  (o CALVOLIA_API)");
                return 2;
            }
            var datos = args.Length > 1 ? args[1] : Environment.GetEnvironmentVariable("CALVOLIA_DATOS") ?? Path.Combine(Environment.CurrentDirectory, "datos-telefono");
            // The screen goes to standard output; what the app itself writes to the console goes to standard error, as a log.
            var pantalla = Console.Out;
            Console.SetOut(Console.Error);
            using var telefono = new Telefono(api, datos);
            pantalla.WriteLine(telefono.Pantalla());
            string linea;
            while ((linea = Console.ReadLine()) != null)
            {
                pantalla.WriteLine("> " + linea);
                var texto = telefono.Ejecutar(linea);
                if (linea.Trim() == "quit") break;
                pantalla.WriteLine(texto);
            }
            return 0;
        }
    }
}
