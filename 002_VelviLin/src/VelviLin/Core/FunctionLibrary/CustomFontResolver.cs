using PdfSharp.Fonts;

namespace VelviLin.Core.FunctionLibrary;

/// <summary>
/// Resolver de fonturi PdfSharp: Tahoma si Arial pe stiluri, cu fallback pe stilul normal al
/// familiei si apoi pe Tahoma; fisierele se citesc din folderul de fonturi al sistemului.
/// </summary>
internal class CustomFontResolver : IFontResolver
{
    private static readonly Dictionary<(string FamilyName, bool IsBold, bool IsItalic), string> _map = new()
    {
        { ("Tahoma", false, false), "tahoma" },
        { ("Tahoma", true,  false), "tahomabd" },
        { ("Tahoma", false, true ), "tahoma" },
        { ("Tahoma", true,  true ), "tahomabd" },

        { ("Arial", false, false), "arial" },
        { ("Arial", true,  false), "arialbd" },
        { ("Arial", false, true ), "ariali" },
        { ("Arial", true,  true ), "arialbi" },
    };

    private static readonly string _fontsDir =
        Environment.GetFolderPath(Environment.SpecialFolder.Fonts);

    public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        string fam = familyName.Trim();

        // The family name must match the map key exactly, including case, after trimming.
        if (_map.TryGetValue((fam, isBold, isItalic), out var face))
        {
            return new FontResolverInfo(face);
        }

        // fallback pe stilul regular al aceleiasi familii, apoi Tahoma
        if (_map.TryGetValue((fam, false, false), out face))
        {
            return new FontResolverInfo(face);
        }

        // Any family not in the map resolves to Tahoma regular, whatever style was asked for.
        return new FontResolverInfo("Tahoma");
    }

    public byte[] GetFont(string faceName)
    {
        // numele fisierului ca atare, apoi cu majuscule, apoi Tahoma
        string path = Path.Combine(_fontsDir, faceName + ".ttf");
        if (File.Exists(path))
        {
            return File.ReadAllBytes(path);
        }

        // If neither file name exists, the read falls to tahoma.ttf, and that read throws when the
        // file is missing too.
        path = Path.Combine(_fontsDir, faceName.ToUpper() + ".ttf");
        if (File.Exists(path))
        {
            return File.ReadAllBytes(path);
        }

        path = Path.Combine(_fontsDir, "tahoma.ttf");
        return File.ReadAllBytes(path);
    }
}
