/*
 * TrabajoRecibido reports an upload result: sent, protected, retrieval error, a job index and
 * whether the session was cancelled.
 */
namespace CalvoLia.Models
{
    public class TrabajoRecibido
    {
        public bool enviado { get; set; }
        public bool protegido { get; set; }
        public bool errorRecuperacion { get; set; }
        public long indiceTrabajo { get; set; }
        public bool sesionCancelada { get; set; }
    }
}
