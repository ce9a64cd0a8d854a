/*
 * Impresion lists job indices together with a QR string, black-and-white and duplex conversion
 * flags, copy count, cost center, subject and domain. IWebApi sends the same shape to both the
 * print and delete routes.
 */
using System.Collections.Generic;

namespace CalvoLia.Models
{
    public class Impresion
    {
        public string qr { get; set; }
        public List<long> trabajos { get; set; }
        public bool convertirBN { get; set; }
        public bool convertirDuplex { get; set; }
        public int copias { get; set; }
        public long indiceCentroCosto { get; set; }
        public long indiceAsunto { get; set; }
        public string dominio { get; set; }
    }
}
