/*
 * VistaPreviaObtenido carries a job index, a got flag, preview bytes and a session-cancelled flag.
 */
namespace CalvoLia.Models
{
    public class VistaPreviaObtenido
    {
        public long indiceTrabajo { get; set; }
        public bool obtenido { get; set; }
        public byte[] datosVista { get; set; }
        public bool sesionCancelada { get; set; }
    }
}
