/*
 * Builds, from the shared document manager, a record of a document that is split into parts or has
 * a part in another sector.
 */
using DocumentManager;

namespace VelviLin.Core.Verificare;

public sealed record PartiImobil(int ArieMasurataTotala,
    IReadOnlyList<int> AlteParti, bool InAltSector)
{
    public bool Impartit => AlteParti.Count > 0;

    /// <summary>Null cand documentul nu e impartit si nici nu are parti in alt sector.</summary>
    public static PartiImobil? Din(CGXmlDoc doc)
    {
        // Null also when the manager is not yet initialized.
        if (!CGDocManager.IsInitialized)
        {
            return null;
        }
        var manager = CGDocManager.Instance;
        var grup = manager.GrupPentru(doc);

        bool impartit = grup is { EsteImpartit: true };
        bool altSector = PartiDosar.AreParteInAltSector(doc, manager.PartiInAltSector);

        if (!impartit && !altSector)
        {
            return null;
        }

        // Unsplit documents use their own land area and no other parts, so Impartit is false.
        return impartit
            ? new PartiImobil(grup!.ArieMasurataTotala, grup.CelelalteParti(doc), altSector)
            : new PartiImobil(doc.land.Area, Array.Empty<int>(), altSector);
    }
}
