/*
 * PanelDesbloqueado reports an unlock outcome as four independent flags: not found, unlocked,
 * unlock error and access denied.
 */
namespace CalvoLia.Models
{
    public class PanelDesbloqueado
    {
        public bool noExiste { get; set; }
        public bool panelDesbloqueado { get; set; }
        public bool errorDesbloqueo { get; set; }
        public bool accesoDenegado { get; set; }
    }
}
