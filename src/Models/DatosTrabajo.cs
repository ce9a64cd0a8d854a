/*
 * DatosTrabajo describes one job to submit: domain, user and paper indices, name, file type, path,
 * color and duplex options, page range, raw bytes and a timeout. IWebApi.PostTrabajo sends it as a
 * serialized body.
 */
namespace CalvoLia.Models
{
    public class DatosTrabajo
    {
        public string dominio { get; set; }
        public long indiceUsuario { get; set; }
        public string nombreTrabajo { get; set; }
        /// <summary>
        /// grTipoArchivo has no zero member, so a tipoArchivo that was never set holds 0 and
        /// matches no named type.
        /// </summary>
        public grTipoArchivo tipoArchivo { get; set; }
        public long indiceTamPapel { get; set; }
        public string rutaArchivo { get; set; }
        public bool color { get; set; }
        public byte duplex { get; set; }
        public int paginaInicial { get; set; }
        public int paginaFinal { get; set; }
        public byte[] datosArchivo { get; set; }
        public int timeOut { get; set; }
    }
}
