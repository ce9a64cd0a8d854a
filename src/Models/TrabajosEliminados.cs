/*
 * TrabajosEliminados reports a deletion as a completed flag and an error flag.
 */
namespace CalvoLia.Models
{
    public class TrabajosEliminados
    {
        public bool tareaCompletada { get; set; }
        public bool errorTarea { get; set; }
    }
}
