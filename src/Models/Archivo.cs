/*
 * Archivo holds a file's path, name, owning user number, domain and integer type as plain settable
 * properties.
 */
namespace CalvoLia.Models
{
    public class Archivo
    {
        public string Ruta { get; set; }
        public string Nombre { get; set; }
        public long Usuario { get; set; }
        public string Dominio { get; set; }
        public int Tipo { get; set; }
    }
}
