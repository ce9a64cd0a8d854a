/*
 * Auth pairs a token with its expiry, given both as a day count and as a DateTime, and adds the
 * user's id, name, login and email.
 */
using System;

namespace CalvoLia.Models
{
    public class Auth
    {
        public long Id { get; set; }
        public string Token { get; set; }
        public int DiasExp { get; set; }
        public DateTime DTExp { get; set; }
        public string Nombre { get; set; }
        public string Usuario { get; set; }
        public string Correo { get; set; }
    }
}
