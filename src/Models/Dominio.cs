/*
 * Dominio is the id-and-type body sent with most IWebApi requests.
 */
namespace CalvoLia.Models
{
    public class Dominio
    {
        public string Id { get; set; }
        public int Tipo { get; set; }
    }
}
