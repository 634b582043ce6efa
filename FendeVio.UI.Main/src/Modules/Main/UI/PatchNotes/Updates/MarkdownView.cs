using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace FendeVio.UI.Common.Markdown;

/// <summary>
/// The desktop markdown renderer in its plainest form: shows the markdown text as it is and
/// fetches media named in it through <see cref="MediaResolver"/>, caching it by file name.
/// </summary>
public class MarkdownView : ContentControl
{
    public static readonly DependencyProperty MarkdownProperty = DependencyProperty.Register(
        nameof(Markdown), typeof(string), typeof(MarkdownView),
        new PropertyMetadata(string.Empty, (d, e) => ((MarkdownView)d).Content =
            new TextBlock { Text = (string)e.NewValue ?? string.Empty, TextWrapping = TextWrapping.Wrap }));

    private readonly Dictionary<string, MarkdownMedia> _mediaCache = new();

    public string Markdown
    {
        get => (string)GetValue(MarkdownProperty);
        set => SetValue(MarkdownProperty, value);
    }

    /// <summary>Resolves the files the markdown names; null shows no media.</summary>
    public IMarkdownMediaResolver MediaResolver { get; set; }

    /// <summary>Drops the media fetched so far.</summary>
    public void ClearMediaCache() => _mediaCache.Clear();

    /// <summary>Media for a file the markdown names, from the cache or the resolver.</summary>
    public async Task<MarkdownMedia> GetMediaAsync(string fileName)
    {
        if (_mediaCache.TryGetValue(fileName, out var cached))
            return cached;
        if (MediaResolver == null)
            return null;
        var media = await MediaResolver.GetMediaAsync(fileName);
        if (media != null)
            _mediaCache[fileName] = media;
        return media;
    }
}
