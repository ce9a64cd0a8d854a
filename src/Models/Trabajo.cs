/*
 * Trabajo describes one listed job: name, index, color, cost as a decimal and as text, image
 * count, quota overrun, icon name, billing flag, paper size, file size and printed state. esDuplex
 * and esSimplex are separate booleans, so nothing here keeps them mutually exclusive.
 */
namespace CalvoLia.Models
{
    public class Trabajo
    {
        public string nombreTrabajo { get; set; }
        public long indiceTrabajo { get; set; }
        public bool esColor { get; set; }
        public decimal costo { get; set; }
        public string costoTexto { get; set; }
        public int imagenes { get; set; }
        public bool excedeCuota { get; set; }
        public string nombreIcono { get; set; }
        public bool tarificacion { get; set; }
        public string tamPapel { get; set; }
        public bool esDuplex { get; set; }
        public bool esSimplex { get; set; }
        public int tamArchivo { get; set; }
        public bool impreso { get; set; }
    }
}
