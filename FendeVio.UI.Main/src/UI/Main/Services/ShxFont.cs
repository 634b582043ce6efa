/*
 * Holds a font's name and file path, both fixed at construction.
 */
using System.IO;

namespace FendeVio.UI.Main.Services;

public sealed class ShxFont
{
    public ShxFont(string name, string path) {
        Name = name;
        Path = path;
    }

    public string Name { get; }
    public string Path { get; }
}
