/*
 * Defines three byte-backed enums for client access mode, quota system and file type.
 * grTipoArchivo starts at 1, so its default value 0 has no name.
 */
namespace CalvoLia.Models
{
    public enum grModoAccesoCliente : byte
    {
        Ninguno = 0,
        PIN = 1,
        UsuarioPIN = 2,
        Usuario = 3
    }
    public enum grSistemaCuotas : byte
    {
        Ninguno = 0,
        Contador = 1,
        Costo = 2
    }
    public enum grTipoArchivo : byte
    {
        PDF = 1,
        PPTX = 2,
        DOCX = 3,
        XLSX = 4
    }
}
