/*
 * TamPapel names a paper size with an ordering number and a long index.
 */
namespace CalvoLia.Models
{
    public class TamPapel
    {
        public string nombre { get; set; }
        public int orden { get; set; }
        public long indiceTamPapel { get; set; }
    }
}
