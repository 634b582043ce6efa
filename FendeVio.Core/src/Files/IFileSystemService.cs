using System.Threading.Tasks;

namespace FendeVio.Core.Files
{
    public interface IFileSystemService
    {
        string BaseDirectoryPath();
        string TemporaryFilePath();
        Task<string[]> Search(string path, string searchPattern);
        bool Exists(string path);
        Task Move(string source, string destination);
        Task Delete(string path);
    }
}
