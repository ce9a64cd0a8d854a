// Plain stand-in for the print-management server: the data it starts from (datos.json) and what it holds in memory.
using System;
using System.Collections.Generic;
using CalvoLia.Models;

namespace CalvoLia.Server
{
    public class Datos
    {
        public List<Sitio> sitios { get; set; }
        public List<Usuario> usuarios { get; set; }
        public List<TamPapel> tamPapeles { get; set; }
        public decimal precioNegro { get; set; }
        public decimal precioColor { get; set; }
        public List<Trabajo> trabajos { get; set; }
    }

    public class Sitio
    {
        public string sitio { get; set; }
        public string llave { get; set; }
        public List<string> impresoras { get; set; }
        public List<Localidad> localidades { get; set; }
    }

    public class Localidad
    {
        public string nombreLocalidad { get; set; }
        public string identificador { get; set; }
        public bool principal { get; set; }
        public int modoAcceso { get; set; }
    }

    public class Usuario
    {
        public long id { get; set; }
        public string usuario { get; set; }
        public string nombre { get; set; }
        public string correo { get; set; }
        public string pin { get; set; }
        public string password { get; set; }
        public bool permitirColor { get; set; }
        public bool permitirSimplex { get; set; }
        public bool tarificacion { get; set; }
        public int sistemaCuotas { get; set; }
        public int saldoImagenNegro { get; set; }
        public int saldoImagenColor { get; set; }
        public decimal saldoCosto { get; set; }
        public int escaner { get; set; }
        public bool bloqueoImpresion { get; set; }
        public bool bloqueoUsuario { get; set; }
    }

    /// <summary>A job: pending until printed; printed ones make the user's history.</summary>
    public record Trabajo
    {
        public long indiceTrabajo { get; set; }
        public long usuario { get; set; }
        public string nombreTrabajo { get; set; }
        public int paginas { get; set; }
        public bool esColor { get; set; }
        public bool esDuplex { get; set; }
        public long indiceTamPapel { get; set; }
        public int tamArchivo { get; set; }
        public int copias { get; set; }
        public bool impreso { get; set; }
    }

    /// <summary>An uploaded file, kept until a job is made of it.</summary>
    public class Subida
    {
        public string ruta { get; set; }
        public string nombre { get; set; }
        public long usuario { get; set; }
        public byte[] datos { get; set; }
        public bool protegido { get; set; }
    }
}
