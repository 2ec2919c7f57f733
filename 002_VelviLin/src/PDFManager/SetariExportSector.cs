using System.IO;
using System.Xml.Linq;

namespace PDFManager;

/// <summary>
/// Setari persistente ale unui sector, pastrate in fisierul setari-export.xml din folderul sectorului.
/// Layerele suplimentare (nume + semneFU) se memoreaza per sector si se restaureaza la urmatoarea
/// deschidere a aceluiasi sector.
/// </summary>
public static class SetariExportSector
{
    public const string FisierSetari = "setari-export.xml";

    public static string CaleFisier(string folderSector)
    {
        return Path.Combine(folderSector ?? "", FisierSetari);
    }

    /// <summary>
    /// Dictionar layer -> semneFU (true/false), asa cum e scris in fisier. Fisier lipsa sau ilizibil -> gol.
    /// </summary>
    public static Dictionary<string, bool> CitesteLayereSuplimentare(string folderSector)
    {
        // Names are case-insensitive, so a later entry differing only in case overwrites an
        // earlier one.
        var rez = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        try
        {
            string cale = CaleFisier(folderSector);

            if (string.IsNullOrWhiteSpace(folderSector) || !File.Exists(cale))
            {
                return rez;
            }

            var layereElement = XDocument.Load(cale).Root?.Element("LayereSuplimentare");

            foreach (var layer in layereElement?.Elements("Layer") ?? Enumerable.Empty<XElement>())
            {
                string nume = (string?)layer.Attribute("nume") ?? "";

                if (!string.IsNullOrWhiteSpace(nume))
                {
                    // Only "false" turns the flag off; a missing or other value reads as true.
                    rez[nume] = !string.Equals((string?)layer.Attribute("semneFU") ?? "", "false", StringComparison.OrdinalIgnoreCase);
                }
            }
        }
        catch
        {
        }

        return rez;
    }

    /// <summary>
    /// Scrie layerele suplimentare (nume + semneFU). Pastreaza orice alta setare deja persistata in acelasi fisier.
    /// </summary>
    public static void ScrieLayereSuplimentare(string folderSector, IEnumerable<(string Nume, bool SemneFU)> layere)
    {
        if (string.IsNullOrWhiteSpace(folderSector) || !Directory.Exists(folderSector))
        {
            return;
        }

        // Entries with blank names are skipped; other duplicates are written as given.
        var lista = (layere ?? Enumerable.Empty<(string, bool)>()).Where(l => !string.IsNullOrWhiteSpace(l.Nume)).ToList();
        var cale = CaleFisier(folderSector);

        // No layers and no file yet means no file is created just for an empty section.
        if (lista.Count == 0 && !File.Exists(cale))
        {
            return;
        }

        XDocument doc;

        try
        {
            doc = File.Exists(cale) ? XDocument.Load(cale) : null!;
        }
        catch
        {
            // An unreadable file is replaced by a new root, so its other settings are lost.
            doc = null!;
        }

        if (doc?.Root == null)
        {
            doc = new XDocument(new XElement("SetariSectorExport"));
        }

        // The old section is removed first so the root holds one LayereSuplimentare; its other
        // children stay.
        doc.Root.Element("LayereSuplimentare")?.Remove();
        doc.Root.Add(new XElement("LayereSuplimentare",
            lista.Select(l => new XElement("Layer",
                new XAttribute("nume", l.Nume),
                new XAttribute("semneFU", l.SemneFU ? "true" : "false")))));

        doc.Save(cale);
    }
}
