/*
 * IQrScanningService runs a QR scan asynchronously and returns its result as a string.
 */
using System.Threading.Tasks;

namespace CalvoLia.Services
{
    public interface IQrScanningService
    {
        Task<string> ScanAsync();
    }
}
