using PdfSharp.Fonts;

namespace Quaremex.IO.Export;

/// <summary>
/// PDFsharp brings no fonts of its own: it gets them here, from an installed font that has
/// Cyrillic (DejaVu Sans on Linux, Arial on Windows).
/// </summary>
internal sealed class PdfFontResolver : IFontResolver
{
    public const string Family = "DejaVu Sans";

    private const string Regular = "regular";
    private const string Bold = "bold";

    private static readonly PdfFontResolver Instance = new();
    private static readonly Lock Gate = new();

    /// <summary>Regular and bold faces, the first pair whose files exist wins.</summary>
    private static readonly (string Regular, string Bold)[] Candidates =
    [
        ("/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf", "/usr/share/fonts/truetype/dejavu/DejaVuSans-Bold.ttf"),
        ("/usr/share/fonts/TTF/DejaVuSans.ttf", "/usr/share/fonts/TTF/DejaVuSans-Bold.ttf"),
        (Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf"),
         Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arialbd.ttf")),
    ];

    /// <summary>PDFsharp takes its resolver once, before the first font is used.</summary>
    public static void Register()
    {
        lock (Gate)
            GlobalFontSettings.FontResolver ??= Instance;
    }

    public FontResolverInfo? ResolveTypeface(string familyName, bool bold, bool italic) =>
        new(bold ? Bold : Regular);

    public byte[]? GetFont(string faceName)
    {
        // With none installed, reading the first pair names the missing DejaVu Sans file.
        var (regular, bold) = Candidates.FirstOrDefault(pair => File.Exists(pair.Regular), Candidates[0]);
        return File.ReadAllBytes(faceName == Bold && File.Exists(bold) ? bold : regular);
    }
}
