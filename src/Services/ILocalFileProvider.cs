/*
 * ILocalFileProvider writes a stream to disk under a given file name and returns a string result
 * asynchronously.
 */
using System.IO;
using System.Threading.Tasks;

namespace CalvoLia.Services
{
    public interface ILocalFileProvider
    {
        Task<string> SaveFileToDisk(Stream stream, string fileName);
    }
}
