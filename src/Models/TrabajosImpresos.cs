/*
 * TrabajosImpresos reports a print request through completed, error, not-found and
 * session-cancelled flags.
 */
namespace CalvoLia.Models
{
    public class TrabajosImpresos
    {
        public bool impresionCompletada { get; set; }
        public bool errorImpresion { get; set; }
        public bool noExiste { get; set; }
        public bool sesionCancelada { get; set; }
    }
}
