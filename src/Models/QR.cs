/*
 * QR pairs a Guid key with a QR string and an integer type.
 */
using System;

namespace CalvoLia.Models
{
    public class QR
    {
        public Guid Llave { get; set; }
        public string Qr { get; set; }
        public int Tipo { get; set; }
    }
}
