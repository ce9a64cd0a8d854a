/*
 * Login holds an id, username, password and key, and IWebApi.PostAuth sends it as the request
 * body.
 */
namespace CalvoLia.Models
{
    public class Login
    {
        public long Id { get; set; }
        public string Usuario { get; set; }
        public string Password { get; set; }
        public string Llave { get; set; }
    }
}
