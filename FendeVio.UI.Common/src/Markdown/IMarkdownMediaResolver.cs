using System.Threading.Tasks;

namespace FendeVio.UI.Common.Markdown;

/// <summary>
/// Resolves markdown media for the desktop markdown renderer.
/// </summary>
public interface IMarkdownMediaResolver
{
    /// <summary>
    /// Resolves a file named in markdown to media for rendering.
    /// </summary>
    Task<MarkdownMedia> GetMediaAsync(string fileName);
}
