using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;

namespace VelviLin;

/// <summary>Alegerea căii în ferestrele de Setări: marchează, deschide și scrie.</summary>
public static class AlegereCaleSetare
{
    /// <summary>
    /// Consultă marcajele: dacă câmpul e nominalizat în mapare ca foldere/fișiere de date,
    /// întoarce o copie marcată în consecință.
    /// </summary>
    public static DefaultValueItem CuCale(DefaultValueItem item,
        IReadOnlyDictionary<string, (bool IsFolder, string FileFilter)> pathFields)
    {
        // Bool fields never become paths, even if named in the map; unmapped items are returned
        // unchanged, not copied.
        if (item.IsBool || !pathFields.TryGetValue(item.Name, out var m))
            return item;
        return new DefaultValueItem(item.Name, item.Value, item.IsBool, item.Label, item.Required)
        {
            IsPath = true,
            IsFolder = m.IsFolder,
            FileFilter = m.FileFilter,
        };
    }

    /// <summary>
    /// <paramref name="folderSector"/> — folderul setului de setări care se editează. Căile incluse
    /// în pachet (în el sau sub el) se relativizează la el; restul — ca în <see cref="PentruConfig"/>.
    /// </summary>
    public static void Alege(DefaultValueItem item, string folderSector, Window owner)
    {
        // An empty sector folder means no base: values are then only accepted and saved as
        // absolute paths.
        string? baza = string.IsNullOrWhiteSpace(folderSector)
            ? null : Path.GetFullPath(folderSector);
        string? deLa = SpreAbsolut(item.Value, baza);

        string? aleasa = item.IsFolder
            ? AlegeOFolder(item, deLa, baza, owner)
            : AlegeUnFisier(item, deLa, baza, owner);

        // Cancelling leaves the value untouched.
        if (aleasa != null)
            item.Value = PentruConfig(aleasa, baza);
    }

    /// <summary>Dialogul modern de foldere (Ookii).</summary>
    private static string? AlegeOFolder(DefaultValueItem item, string? deLa, string? baza, Window? owner)
    {
        VistaFolderBrowserDialog dlg = new()
        {
            Description = item.DisplayLabel,
            UseDescriptionForTitle = true,
        };
        string? start = DeFolder(deLa) ?? DeFolder(baza);
        if (start != null)
            dlg.SelectedPath = start + Path.DirectorySeparatorChar;

        bool? rasp = owner != null ? dlg.ShowDialog(owner) : dlg.ShowDialog();
        return rasp == true && !string.IsNullOrWhiteSpace(dlg.SelectedPath)
            ? dlg.SelectedPath
            : null;
    }

    private static string? AlegeUnFisier(DefaultValueItem item, string? deLa, string? baza, Window? owner)
    {
        OpenFileDialog o = new()
        {
            Title = item.DisplayLabel,
            Filter = string.IsNullOrWhiteSpace(item.FileFilter)
                ? "Toate fișierele (*.*)|*.*" : item.FileFilter,
            CheckFileExists = false,  // se poate cere un nou-nou
        };
        // Start beside the current value's file when that folder exists, else at the base folder,
        // else the dialog's own default.
        if (DeFolder(Path.GetDirectoryName(deLa)) is string dir)
            o.InitialDirectory = dir;
        else if (DeFolder(baza) is string various)
            o.InitialDirectory = various;
        if (deLa != null)
            o.FileName = Path.GetFileName(deLa);

        bool? rasp = owner != null ? o.ShowDialog(owner) : o.ShowDialog();
        return rasp == true && !string.IsNullOrWhiteSpace(o.FileName) ? o.FileName : null;
    }

    private static string? SpreAbsolut(string deLa, string? baza)
    {
        if (string.IsNullOrWhiteSpace(deLa))
            return null;
        try
        {
            string valoare = deLa.Trim();
            // A relative value with no base cannot be resolved, so the dialog opens without a
            // starting point.
            return Path.IsPathRooted(valoare) ? Path.GetFullPath(valoare)
                : baza != null ? Path.GetFullPath(Path.Combine(baza, valoare))
                : null;
        }
        catch (Exception)
        {
            // Malformed paths throw from GetFullPath; treating them as absent keeps the picker
            // usable.
            return null;  // o cale nulă ca valoare curentă nu strică dialogul
        }
    }

    /// <summary>
    /// Calea pentru valoarea din configurare: relativ la <paramref name="baza"/> atunci când e sub
    /// ea, astfel încât setările să rămână purtabile.
    /// </summary>
    public static string PentruConfig(string aleasa, string? baza)
    {
        // Normalizes the choice so the relative comparison works on a full path.
        string absolut = Path.GetFullPath(aleasa);
        if (baza == null)
            return absolut;
        string relativ = Path.GetRelativePath(baza, absolut);
        // GetRelativePath yields a rooted path when the roots differ (other drive), and a ".."
        // lead when the choice is outside the base; both cases fall back to absolute. Example:
        // base C:\s, choice C:\s\d\a.txt gives "d\a.txt"; C:\x\a.txt gives "..\x\a.txt", so it is
        // written absolute.
        return !Path.IsPathRooted(relativ)
            && relativ != ".."
            && !relativ.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            && !relativ.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal)
                ? relativ
                : absolut;  // e în afara bazei: o scriem absolut
    }

    private static string? DeFolder(string? cale)
        => !string.IsNullOrWhiteSpace(cale) && Directory.Exists(cale) ? cale : null;
}
