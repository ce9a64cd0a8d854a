// Plain stand-in for the print-management server: writes the small PDFs it answers (an Office file converted).
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CalvoLia.Server
{
    public static class Pdf
    {
        /// <summary>A PDF of the given pages, each showing the text.</summary>
        public static byte[] Generar(int paginas, string texto)
        {
            var objetos = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>" };
            var hijos = new StringBuilder();
            for (int i = 1; i <= paginas; i++)
            {
                var contenido = "BT /F1 18 Tf 72 720 Td (" + texto.Replace("(", "[").Replace(")", "]") + " - " + i + ") Tj ET";
                objetos.Add("<< /Length " + contenido.Length + " >>\nstream\n" + contenido + "\nendstream");
                objetos.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objetos.Count) + " 0 R >>");
                hijos.Append(objetos.Count + " 0 R ");
            }
            objetos[1] = "<< /Type /Pages /Kids [" + hijos + "] /Count " + paginas + " >>";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var posiciones = new List<int>();
            for (int i = 0; i < objetos.Count; i++)
            {
                posiciones.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objetos[i]).Append("\nendobj\n");
            }
            var xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objetos.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var p in posiciones) pdf.Append(p.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objetos.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
    }
}
