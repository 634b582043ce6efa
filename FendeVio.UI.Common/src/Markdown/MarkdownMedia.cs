namespace FendeVio.UI.Common.Markdown;

/// <summary>In-memory bytes and Content-Type for a resolved markdown-local attachment.</summary>
public class MarkdownMedia
{
	/// <summary>
	/// Stores the given array reference without copying, so later changes to it show through Data.
	/// </summary>
	public MarkdownMedia(byte[] data, string contentType)
	{
		Data = data;
		ContentType = contentType;
	}

	public byte[] Data { get; }

	public string ContentType { get; }
}
