/*
 * Pdf only wraps a byte array of data.
 */
namespace CalvoLia.Models
{
    public class Pdf
    {
        public byte[] datos { get; set; }
    }
}
