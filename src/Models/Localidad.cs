/*
 * Localidad names one location with an identifier and a principal flag; Localidades only wraps a
 * list of them.
 */
using System.Collections.Generic;

namespace CalvoLia.Models
{
    public class Localidad
    {
        public string nombreLocalidad { get; set; }
        public string identificador { get; set; }
        public bool principal { get; set; }
    }
    public class Localidades
    {
        public List<Localidad> lista { get; set; }
    }
}
