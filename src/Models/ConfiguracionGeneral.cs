/*
 * ConfiguracionGeneral is a flat settings bag with no behaviour. It mixes account options (billing
 * flag, quota system, client access mode, color and simplex permissions, balances, paper sizes and
 * lock flags) with the user's identity, usage counters, rating and total cost. Its lists stay null
 * until something assigns them.
 */
using System.Collections.Generic;

namespace CalvoLia.Models
{
    public class ConfiguracionGeneral
    {
        public bool tarificacion { get; set; }
        /// <summary>
        /// The quota system is one of the grSistemaCuotas values: 0 Ninguno, 1 Contador, 2 Costo.
        /// </summary>
        public grSistemaCuotas sistemaCuotas { get; set; }
        public grModoAccesoCliente modoAccesoCliente { get; set; }
        public bool permitirColor { get; set; }
        public bool permitirSimplex { get; set; }
        public decimal saldoCosto { get; set; }
        public int saldoImagenColor { get; set; }
        public int saldoImagenNegro { get; set; }
        public List<TamPapel> tamPapeles { get; set; }
        public bool bloqueoCopiado { get; set; }
        public bool bloqueoImpresion { get; set; }
        public bool bloqueoUsuario { get; set; }
        public string usuario { get; set; }
        public string nombre { get; set; }
        public string correo { get; set; }
        public int negro { get; set; }
        public int color { get; set; }
        public int simplex { get; set; }
        public int duplex { get; set; }
        public int escaner { get; set; }
        public int calificacion { get; set; }
        public List<byte> puntosCalificacion { get; set; }
        public decimal costoTotal { get; set; }
        public decimal coberturaPromedio { get; set; }
        public bool sesionCancelada { get; set; }
    }
}
