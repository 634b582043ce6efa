using System.Threading.Tasks;

namespace FendeVio.Core.Files
{
    public interface ICompressionService
    {
        Task Decompress(string filePath, string directoryPath);
    }
}
