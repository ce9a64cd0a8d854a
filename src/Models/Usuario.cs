/*
 * Usuario holds a Guid id, first name, surnames, email and a type stored as a string.
 */
using System;

namespace CalvoLia.Models
{
    public class Usuario
    {
        public Guid Id { get; set; }
        public string Nombre { get; set; }
        public string Apellidos { get; set; }
        public string Email { get; set; }
        public string Tipo { get; set; }
    }
}
