/*
 * Exercises the file tree service against real temporary folders: building a tree and
 * resynchronizing it, renaming, moving, copying, deleting and numbered batch renames, plus the
 * lookup of standalone tools by file extension. Each test builds its own folder through Dosar.
 * Each file written there holds its own relative path as text, so reading a file back later shows
 * which original ended up under a new name.
 */
using VelviLin.Core.FileTree;
using Xunit;

namespace VelviLin.Tests;

public class FileTreeTests
{
    /// <summary>
    /// Creates a fresh temporary folder and writes each relative path into it, creating the
    /// subfolders first; nothing removes the folder afterwards.
    /// </summary>
    private static string Dosar(params string[] fisiere)
    {
        string d = Directory.CreateTempSubdirectory().FullName;
        foreach (string f in fisiere)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(d, f))!);
            File.WriteAllText(Path.Combine(d, f), f);
        }
        return d;
    }

    [Fact]
    public void ArborelePuneDosareleIntaiSiUrmeazaDiscul()
    {
        string d = Dosar("b.pdf", "A.dxf", "z/c.cgxml");
        var radacina = FileTreeService.BuildTree(d);
        Assert.True(radacina.IsPersistedRoot);
        // The folder "z" comes first although its name sorts last, so folders are placed before
        // files.
        Assert.Equal(new[] { "z", "A.dxf", "b.pdf" }, radacina.Children.Select(c => c.FileName));
        Assert.Equal("c.cgxml", Assert.Single(radacina.Children[0].Children).FileName);

        var z = radacina.Children[0];
        File.Delete(Path.Combine(d, "b.pdf"));
        File.WriteAllText(Path.Combine(d, "a0.txt"), "");
        FileTreeService.Synchronize(radacina);
        // Synchronize must keep the existing node for a folder still on disk, not replace it,
        // while dropping the deleted file and adding the new one.
        Assert.Same(z, radacina.Children[0]);
        Assert.Equal(new[] { "z", "A.dxf", "a0.txt" }, radacina.Children.Select(c => c.FileName));
    }

    [Fact]
    public void RedenumireaRefuzaUnNumeFolositSiMutaCopiazaSterge()
    {
        string d = Dosar("a.pdf", "b.pdf", "sub/x.txt");
        var s = new FileTreeService();
        string a = Path.Combine(d, "a.pdf");
        // A taken name makes ValidateRename return a message and Rename return null instead of
        // overwriting; a free name validates to null and Rename returns the new full path.
        Assert.NotNull(FileTreeService.ValidateRename(a, "b.pdf"));
        Assert.Null(s.Rename(a, "b.pdf"));
        Assert.Null(FileTreeService.ValidateRename(a, "c.pdf"));
        string c = s.Rename(a, "c.pdf")!;
        Assert.True(File.Exists(c) && !File.Exists(a));

        string sub = Path.Combine(d, "sub");
        string mutat = s.Move(c, sub)!;
        Assert.Equal(Path.Combine(sub, "c.pdf"), mutat);
        // Moving an item into the folder it already sits in returns its unchanged path, while
        // moving a folder into itself returns null.
        Assert.Equal(mutat, s.Move(mutat, sub));
        Assert.Null(s.Move(sub, sub));

        // Copying into the same folder adds a " (2)" suffix before the extension instead of
        // clashing with the existing "c.pdf".
        Assert.Equal(Path.Combine(sub, "c (2).pdf"), s.Copy(mutat, sub));
        string copieDosar = s.Copy(sub, d)!;
        Assert.True(File.Exists(Path.Combine(copieDosar, "x.txt")));

        // Delete returns the paths it removed, here the single folder, which is then gone from
        // disk.
        Assert.Equal(new[] { sub }, s.Delete(new[] { sub }, true));
        Assert.False(Directory.Exists(sub));
    }

    [Fact]
    public void RedenumireaInSerieNumeroteazaInOrdineaNumerica()
    {
        string d = Dosar("f10.txt", "f9.txt", "f1.txt");
        var cai = new[] { "f10.txt", "f9.txt", "f1.txt" }.Select(f => Path.Combine(d, f));
        // The expected names bear out prefix "P", numbering from 5 in steps of 2, padded to three
        // digits, in numeric order f1, f9, f10 rather than the order given or the ordinal order
        // f1, f10, f9; the extension is kept.
        var r = new FileTreeService().MultiRename(cai, "P", 5, 2, 3, true);
        Assert.Equal(new[] { "f1.txt>P005.txt", "f9.txt>P007.txt", "f10.txt>P009.txt" },
            r.Select(p => Path.GetFileName(p.Item1) + ">" + Path.GetFileName(p.Item2)));
        // P009.txt still holds the text Dosar wrote for "f10.txt", so the file was renamed, not
        // recreated.
        Assert.Equal("f10.txt", File.ReadAllText(Path.Combine(d, "P009.txt")));
    }

    [Fact]
    public void RegistrulGasesteUneltaDupaExtensie()
    {
        var unelte = new[] { StandaloneTool.Pdf, StandaloneTool.Dxf, StandaloneTool.Cgxml };
        Assert.Same(StandaloneTool.Pdf, StandaloneTool.PentruFisier(unelte, "act.pdf"));
        // The extension matches regardless of case and of the folders in the path; an unknown
        // extension gives null.
        Assert.Same(StandaloneTool.Dxf, StandaloneTool.PentruFisier(unelte, Path.Combine("sector", "plan.DXF")));
        Assert.Same(StandaloneTool.Cgxml, StandaloneTool.PentruFisier(unelte, "12.cgxml"));
        Assert.Null(StandaloneTool.PentruFisier(unelte, "nota.txt"));
    }
}
