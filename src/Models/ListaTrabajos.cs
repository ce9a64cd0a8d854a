/*
 * ListaTrabajos wraps a list of Trabajo with session-cancelled, user-blocked and printing-blocked
 * flags; it is internal to its assembly.
 */
using System.Collections.Generic;

namespace CalvoLia.Models
{
    class ListaTrabajos
    {
        public List<Trabajo> trabajos { get; set; }
        public bool sesionCancelada { get; set; }
        public bool bloqueoUsuario { get; set; }
        public bool bloqueoImpresion { get; set; }
    }
}
