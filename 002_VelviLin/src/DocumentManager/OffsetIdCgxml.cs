using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FunctionLibrary;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;

namespace DocumentManager;

/// <summary>
/// Renumerotarea în bloc a documentelor lucrării (CgxmlDoc — nr. dosar = nr. cerere):
/// aplică un offset numeric pe:
/// <list type="bullet">
///   <item><description>baza de date — ID-ul principal al documentului + legăturile:
///     <c>Land.landId</c>, registration-urile ale căror entități referențiază documentul, clădirile
///     al căror <c>cadGenNo</c> începe cu ID-ul documentului, numele fișierului DXF al desenului.</description></item>
///   <item><description>desenele din cache — valoarea textului în layer-ul de ID + numele fișierului;</description></item>
///   <item><description>planșa cadastrală (DXF) — textele de ID.</description></item>
/// </list>
/// Tot ce poate eșua se pregătește înainte de orice scriere; înainte de scriere se face o copie
/// de siguranță a bazei de date și a fișierelor lucrării.
/// </summary>
public static class OffsetIdCgxml
{
    public const string LayerNrDosar = "NrDosar";

    /// <summary>Distanța suplimentară (în înălțimi de text) dintre ID și copia lui din layer-ul de dosar.</summary>
    private const double SpatiuSubId = 0.25;

    public const string FolderCopiiSiguranta = "copii-de-siguranta";

    /// <summary>Layer-ul de ID documentelor = layer-ul de NrDosar?</summary>
    public static bool LayerIdEsteSiLayerDosar()
        => EsteAcelasiLayer(ConfigLoader.Config.values[baa.cal.iE()],
            ConfigLoader.Config.values[baa.cal.iK()]);

    private static bool EsteAcelasiLayer(string layerId, string layerNrDosar)
        => !string.IsNullOrEmpty(layerId) && string.Equals(layerId, layerNrDosar, StringComparison.OrdinalIgnoreCase);

    /// <summary>Null = offsetul e admisibil; altfel mesajul pentru utilizator: niciun ID nu coboară
    /// sub 1 și niciunul nu depășește Int32.</summary>
    public static string? VerificaOffset(IReadOnlyCollection<int> idDocumente, int offset)
    {
        // An empty list is rejected before Min and Max are reached, because both would throw on an
        // empty collection.
        if (idDocumente.Count == 0)
        {
            return baa.cal.JO();
        }
        if (offset == 0)
        {
            return baa.cal.Jo();
        }
        int min = idDocumente.Min();
        // The sum is computed in long so that a large negative offset cannot wrap around Int32 and
        // slip past the lower bound of 1. For example, a minimum ID of 5 with an offset of -10
        // gives -5, which is rejected.
        if (min + (long)offset < 1)
        {
            return baa.cal.hC() + min + baa.cal.JP()+ ((long)min + offset) + baa.cal.Jp();
        }
        int max = idDocumente.Max();
        // This is also checked in long. In Int32, max + offset above int.MaxValue would wrap to a
        // negative number and pass this test.
        if (max + (long)offset > int.MaxValue)
        {
            return baa.cal.hC() + max + baa.cal.JQ();
        }
        return null;
    }

    /// <summary>Schimbarea ID-ului principal + a legăturilor: corpul cadastral prin landId,
    /// entitățile registration-urilor care referențiază documentul, clădirile și calea desenului.</summary>
    public static void DecaleazaDocument(CGXmlDoc doc, int offset)
    {
        int idVechi = doc.ID;
        int idNou = idVechi + offset;
        doc.ID = idNou;
        // The links are moved only when the land still points at the old ID. A land with a
        // different landId keeps its registrations and buildings untouched.
        if (doc.land != null && doc.land.landId == idVechi)
        {
            doc.land.landId = idNou;
            foreach (var registration in doc.registrations)
            {
                foreach (var rXE in registration.registrationXEntities ?? Enumerable.Empty<DxfClasses.RegistrationXEntity>())
                {
                    // Only entities of the matching type that reference the old ID are moved, so
                    // references to other documents keep their values.
                    if (string.Equals(rXE.type, baa.cal.bL(), StringComparison.OrdinalIgnoreCase) &&
                        rXE.reffrId == idVechi)
                    {
                        rXE.reffrId = idNou;
                    }
                }
            }
            // The separator after the ID stops a prefix match from hitting a longer ID. With the
            // ID 12, a cadGenNo starting with "123" does not match, and only the suffix after the
            // separator is kept.
            string prefix = idVechi + baa.cal.aC();
            foreach (var building in doc.buildings)
            {
                if (building.cadGenNo != null && building.cadGenNo.StartsWith(prefix, StringComparison.Ordinal))
                {
                    building.cadGenNo = idNou + baa.cal.aC() + building.cadGenNo[prefix.Length..];
                }
            }
        }
        // Only the file name is rebuilt, from the new ID. The folder stays the same, so the path
        // matches the name the cache regeneration gives each drawing.
        if (!string.IsNullOrEmpty(doc.CGDxfPath))
        {
            doc.CGDxfPath = Path.Combine(Path.GetDirectoryName(doc.CGDxfPath) ?? baa.cal.v(), idNou + baa.cal.io());
        }
    }

    #region Planșa cadastrală (DXF)

    /// <summary>Null = pregătirea planșei e admisibilă; altfel mesajul pentru utilizator: un ID
    /// de pe planșă ar coborî sub 1, layer-ul de ID coincide cu cel de NrDosar, ori layer-ul
    /// de NrDosar conține deja texte.</summary>
    public static string? VerificaPlansa(DxfDocument plansa, string layerId, int offset, string? layerNrDosar)
    {
        List<int> idDocument = IdNumerice(plansa, layerId);
        // Only texts that parse as integers count. With no numeric ID on the plan, the lower-bound
        // check is skipped.
        if (idDocument.Count > 0 && idDocument.Min() + (long)offset < 1)
        {
            return baa.cal.Jq() + idDocument.Min() + baa.cal.JR() +((long)idDocument.Min() + offset) + baa.cal.Jp();
        }
        if (layerNrDosar == null)
        {
            return null;
        }
        // This is checked before counting the NrDosar texts. When the two layers are the same, the
        // count would include the ID texts themselves.
        if (EsteAcelasiLayer(layerId, layerNrDosar))
        {
            return baa.cal.Jr() + layerNrDosar + baa.cal.JS();
        }
        int nrTexte = FunctionLibrary.DxfLib.TextFromDxf(layerNrDosar, plansa).Count;
        return nrTexte > 0 ? baa.cal.Js() + nrTexte + baa.cal.JT() + layerNrDosar + baa.cal.Jt() : null;
    }

    private static List<int> IdNumerice(DxfDocument dxf, string layerId)
        => FunctionLibrary.DxfLib.TextFromDxf(layerId, dxf).Select(t => (int?)(int.TryParse(t.Value, out int id)
            ? id : null)).Where(i => i.HasValue).Select(i => i!.Value).ToList();

    /// <summary>
    /// Renumerotează textele numerice din layer-ul de ID. Dacă e dat un layer de NrDosar, fiecare
    /// ID aflat într-o empriză primește o copie (nerenumerotată) în acel layer, iar textele
    /// nenumerice din layer-ul de ID se mută în layer-ul de NrDosar.
    /// </summary>
    public static RaportDesen RenumeroteazaDesen(DxfDocument dxf, string layerId, string layerImobile, int offset, string? layerNrDosar)
    {
        var raport = new RaportDesen();
        List<Text> textIds = DxfLib.TextFromDxf(layerId, dxf);
        // Texts that do not parse as Int32 are left out of renumbering. When a NrDosar layer is
        // given, they are moved to that layer further below.
        List<Text> textIdsValide = textIds.Where(t => int.TryParse(t.Value, out _)).ToList();
        if (layerNrDosar != null)
        {
            // The layer is reused if the drawing already has it, so a second layer with the same
            // name is never added.
            Layer layerDosar = dxf.Layers.Contains(layerNrDosar)
                ? dxf.Layers[layerNrDosar]
                : dxf.Layers.Add(new Layer(layerNrDosar));
            List<BoundingBox> emprize = DxfLib.PolylineFromDxf(layerImobile, dxf)
                .Select(p => new BoundingBox(p))
                .ToList();
            // textele duplicate (aceeași valoare în același loc) se copiază o singură dată
            var idDejaCopiate = new HashSet<(string Value, double X, double Y)>();
            foreach (Text id in textIdsValide)
            {
                // The first empriza whose contour contains the insertion point wins. IDs outside
                // every empriza get no copy.
                BoundingBox? emprize1 = emprize.FirstOrDefault(e => e.Contine(id.Position));
                if (emprize1 == null)
                {
                    continue;
                }
                // The key is the trimmed value and the position rounded to 6 decimals. Two
                // overlapping texts that differ only by floating-point noise produce a single
                // copy.
                if (idDejaCopiate.Add((id.Value.Trim(),
                        Math.Round(id.Position.X, 6), Math.Round(id.Position.Y, 6))))
                {
                    dxf.Entities.Add(DeseneazaId(id, layerDosar, emprize1));
                    raport.CopiiNrDosar++;
                }
            }
            // The list is materialised before the layer changes, because changing Layer moves the
            // text out of the layer the list came from.
            foreach (Text numar in textIds.Except(textIdsValide).ToList())
            {
                numar.Layer = layerDosar;
                raport.MutatePeNrDosar++;
            }
        }
        // Renumbering runs after the copies are made. Each copy therefore keeps the old ID value,
        // and only the source text receives the offset.
        foreach (Text id in textIdsValide)
        {
            // This cannot throw for these texts, since each one passed TryParse above. The sum can
            // overflow only if the offset was not validated beforehand.
            int valoare = int.Parse(id.Value) + offset;
            id.Value = valoare.ToString(System.Globalization.CultureInfo.InvariantCulture);
            raport.IdRenumerotate++;
        }
        return raport;
    }

    /// <summary>Copia ID-ului în layer-ul de dosar: aceeași valoare, rotație și înălțime ca sursa,
    /// așezată sub textul sursă. Dacă poziția calculată iese din empriză, copia rămâne
    /// în poziția sursei.</summary>
    private static Text DeseneazaId(Text id, Layer layerDosar, BoundingBox emprize)
    {
        // Cloning keeps the source's height, rotation and style. Layer, alignment and position are
        // then overridden.
        var numar = (Text)id.Clone();
        numar.Layer = layerDosar;
        (TextAlignment alignment, double jumate) = AliniereCopie(id.Alignment);
        numar.Alignment = alignment;

        // The rotation is stored in degrees. The vector (sin, -cos) points "down" in the text's
        // own frame: at rotation 0 it is (0,-1), and at 90 it is (1,0).
        double rot = id.Rotation * Math.PI / 180.0;
        var mana = new Vector3(Math.Sin(rot), -Math.Cos(rot), 0);
        // Example: MiddleCenter text with height 2 at (10,10) and rotation 0. The shift is (0.5 +
        // 0.25) * 2 = 1.5, so the top-aligned copy sits at (10, 8.5).
        Vector3 spatiu = id.Position + mana * ((jumate + SpatiuSubId) * id.Height);
        // If the shifted point leaves the empriza, the copy falls back onto the source position
        // rather than landing in a neighbouring parcel.
        numar.Position = emprize.Contine(spatiu) ? spatiu : id.Position;
        return numar;
    }

    /// <summary>(Alinierea copiei, cât coboară textul sursă sub punctul lui de inserție, în înălțimi de text).</summary>
    private static (TextAlignment Alignment, double Jumate) AliniereCopie(TextAlignment alignment) => alignment switch
    {
        TextAlignment.TopLeft => (TextAlignment.TopLeft, 1.0),
        TextAlignment.TopCenter => (TextAlignment.TopCenter, 1.0),
        TextAlignment.TopRight => (TextAlignment.TopRight, 1.0),
        TextAlignment.MiddleLeft => (TextAlignment.TopLeft, 0.5),
        TextAlignment.MiddleCenter or TextAlignment.Middle => (TextAlignment.TopCenter, 0.5),
        TextAlignment.MiddleRight => (TextAlignment.TopRight, 0.5),
        TextAlignment.BottomCenter or TextAlignment.BaselineCenter => (TextAlignment.TopCenter, 0.0),
        TextAlignment.BottomRight or TextAlignment.BaselineRight => (TextAlignment.TopRight, 0.0),
        _ => (TextAlignment.TopLeft, 0.0),
    };

    #endregion

    #region Orchestrare

    /// <param name="progres">Fracția 0…1 și mesajul de stare; pregătirea desenelor ocupă
    /// intervalul 0…0.8.</param>
    /// <exception cref="OffsetIdException">Oprire cu mesaj pentru utilizator, cu desenele/DB-ul
    /// încă intacte (pregătirea stă înainte de prima scriere).</exception>
    public static Rezultat Executa(
        CGDocManager manager, int offset, bool modificaDxf, string folderCopii,
        IProgress<(double Procent, string Stare)>? progres = null)
    {
        // Documentele în ordinea ID-ului vechi.
        var documente = manager.xmlDocList.Values.OrderBy(d => d.ID).ToList();
        string? eroareOffset = VerificaOffset(documente.Select(d => d.ID).ToList(), offset);
        if (eroareOffset != null)
        {
            throw new OffsetIdException(eroareOffset);
        }
        // When the ID layer and the NrDosar layer coincide, a different NrDosar layer name is used
        // for the drawings. The config is updated to this name only after the drawings are
        // prepared and written.
        string? numeRedus = modificaDxf && LayerIdEsteSiLayerDosar() ? baa.cal.Bx() : null;
        string folderCadastru = Path.Combine(ConfigLoader.Config.districtPath, baa.cal.JU());
        string folderShapefile = Path.Combine(ConfigLoader.Config.districtPath, baa.cal.B());
        string caleDesene = Path.GetFullPath(
            Path.Combine(ConfigLoader.Config.districtPath, ConfigLoader.Config.values[baa.cal.iD()]));
        string caleCache = Path.GetFullPath(
            Path.Combine(ConfigLoader.Config.districtPath, ConfigLoader.Config.values[baa.cal.id()]));
        // Locks are checked before any preparation or copying, so a file held open by another
        // process stops the run with nothing changed. A path that is not an existing file is not
        // checked.
        VerificaBlocare(manager.DbPath);
        VerificaBlocare(folderCadastru);
        VerificaBlocare(folderShapefile);
        if (modificaDxf)
        {
            VerificaBlocare(caleDesene);
        }

        DeseneRenumerotate? deseneRenumerotate = null;
        try
        {
            if (modificaDxf)
            {
                // Preparation reports progress in 0…1, which is scaled into 0…0.8 of the overall
                // bar. Backups and saving use the range above that.
                deseneRenumerotate = DeseneRenumerotate.Pregateste(
                    caleDesene, caleCache,
                    ConfigLoader.Config.values[baa.cal.iE()], ConfigLoader.Config.values[baa.cal.ie()],
                    offset, numeRedus,
                    progres == null ? null : new VelviLin.Helpers.ProgresDirect<(double Procent, string Stare)>(
                        p => progres.Report((0.8 * p.Procent, p.Stare))));
            }
            progres?.Report((0.82, baa.cal.Ju()));
            // Backups are taken after the drawings are prepared but before anything is
            // overwritten. A copy failure still ends with the data intact.
            Directory.CreateDirectory(folderCopii);
            CopiaFisier(manager.DbPath, folderCopii);
            CopiaFisier(folderCadastru, folderCopii);
            CopiaFisier(folderShapefile, folderCopii);
            if (modificaDxf)
            {
                CopiaFisier(caleDesene, folderCopii);
            }
        }
        catch (Exception ex)
        {
            // On any failure before the first write, the prepared cache folder is deleted, so no
            // half-built folder is left next to the real cache.
            deseneRenumerotate?.Renunta();
            if (ex is OffsetIdException)
            {
                throw;
            }
            // Failures that are not already user-facing are wrapped, with the backup folder in the
            // message.
            throw new OffsetIdException(baa.cal.JV() + folderCopii + baa.cal.Jv() + ex.Message);
        }
        if (deseneRenumerotate != null)
        {
            progres?.Report((0.86, baa.cal.JW()));
            // The old cache is moved into the backup folder under its own name, which makes it the
            // backup of the cache. The plan itself was already copied above.
            deseneRenumerotate.Scrie(Path.Combine(folderCopii, Path.GetFileName(deseneRenumerotate.FolderCache)));
        }
        var rezultat = new Rezultat
        {
            Documente = documente.Count(),
            Offset = offset,
            DesenModificat = modificaDxf,
            Plansa = deseneRenumerotate?.Plansa,
            DeseneCache = deseneRenumerotate?.DeseneCache ?? 0,
            LayerDosarSchimbat = numeRedus != null,
            FolderCopii = folderCopii,
        };
        // The layer name in the config changes only after the drawings were written with it, so
        // the config never points at a layer the files lack.
        if (numeRedus != null)
        {
            ConfigLoader.Config.UpdateLayerName(baa.cal.iK(), numeRedus);
        }
        progres?.Report((0.90, baa.cal.Jw()));
        AdaugaOffset(baa.cal.JX(), offset, rezultat.Avertismente);
        AdaugaOffset(baa.cal.iR(), offset, rezultat.Avertismente);
        // All IDs are shifted before reindexing, so the index is rebuilt once from the final IDs
        // and not from a mix of old and new keys.
        foreach (CGXmlDoc d in documente)
        {
            DecaleazaDocument(d, offset);
        }
        manager.ReindexeazaDocumentele();
        manager.RecalculeazaGrupuriParti();
        foreach (CGXmlDoc d in documente)
        {
            // Notes are recomputed after the part groups are rebuilt from the new IDs, because the
            // groups depend on them.
            GrupParti? grup = manager.GrupPentru(d);
            if (grup != null && grup.EsteImpartit)
            {
                d.land.notes = PartiDosar.NoteCuDiferentaSuprafata(d, grup, manager.PartiInAltSector);
            }
        }
        progres?.Report((0.94, baa.cal.Jx()));
        // The database is saved last among the core steps. The spreadsheet update below is no
        // longer able to undo it.
        manager.SaveDatabase();
        progres?.Report((0.98, baa.cal.JY()));
        try
        {
            rezultat.RanduriImobile = XlsxManager.Instance.DecaleazaIdImobile(offset);
        }
        catch (Exception ex)
        {
            // O eroare aici nu mai întoarce nimic (copia și DB-ul sunt gata): rămâne avertisment.
            rezultat.Avertismente.Add(baa.cal.Jy() + ex.Message + baa.cal.JZ());
        }
        progres?.Report((1.0, baa.cal.Jz()));
        return rezultat;
    }

    /// <summary>Oprește renumerotarea dacă fișierul e deschis de alt proces (nu se poate deschide
    /// exclusiv pentru citire și scriere).</summary>
    private static void VerificaBlocare(string cale)
    {
        // A path that does not exist as a file is skipped rather than treated as locked.
        if (!File.Exists(cale))
        {
            return;
        }
        try
        {
            // Opening with FileShare.None fails if any other handle is open. The stream is closed
            // at once and is only a probe.
            using var inspect = new FileStream(cale, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new OffsetIdException(Path.GetFileName(cale) + baa.cal.jA());
        }
    }

    /// <summary>Un folder nou de copii, cu data și ora curentă în nume; la coliziune se adaugă un sufix numeric.</summary>
    public static string FolderCopiiNou()
    {
        string radacina = Path.Combine(ConfigLoader.Config.districtPath, baa.cal.ja());
        string baza = Path.Combine(radacina, baa.cal.jB() + DateTime.Now.ToString(baa.cal.jb()));
        string candidat = baza;
        int n = 2;
        // The suffix starts at 2, so a second run in the same timestamp gets "...<separator>2",
        // then 3, and so on.
        while (Directory.Exists(candidat))
        {
            candidat = baza + baa.cal.aC() + n++;
        }
        return Path.GetFullPath(candidat);
    }

    /// <summary>Copie renumerotată (ID + offset) a cache-ului de desene; fișierele fără ID numeric
    /// în nume și subdirectoarele se copiază identic.</summary>
    /// <returns>Numărul de desene cu ID renumerotat.</returns>
    private static int RegenereazaCache(string caleVeche, string folderNou, int offset, string layerId, string layerImobile, string? layerNrDosar,
        IProgress<double>? progres)
    {
        // A prepared folder left by an earlier failed run is removed first, so stale drawings
        // cannot mix into this copy.
        StergeFolder(folderNou);
        Directory.CreateDirectory(folderNou);
        if (!Directory.Exists(caleVeche))
        {
            return 0;
        }
        var desene = new List<(string Cale, int ID)>();
        foreach (string fisier in Directory.GetFiles(caleVeche))
        {
            // Only files with the drawing extension whose name parses as Int32 are renumbered.
            // Everything else is copied byte for byte.
            if (string.Equals(Path.GetExtension(fisier), baa.cal.io(), StringComparison.OrdinalIgnoreCase)
                && int.TryParse(Path.GetFileNameWithoutExtension(fisier), out int id))
            {
                desene.Add((fisier, id));
            }
            else
            {
                // fișierele fără nr. dosar în nume nu au ce renumerota: se copiază identic
                File.Copy(fisier, Path.Combine(folderNou, Path.GetFileName(fisier)));
            }
        }
        foreach (string sursa in Directory.GetDirectories(caleVeche))
        {
            CopiazaFolder(sursa, Path.Combine(folderNou, Path.GetFileName(sursa)));
        }
        if (desene.Count == 0)
        {
            return 0;
        }

        // The smallest ID is checked against the lower bound of 1 before any file is processed.
        var (cale1, id1) = desene.MinBy(d => d.ID);
        if (id1 + (long)offset < 1)
        {
            throw new OffsetIdException(baa.cal.jC() + Path.GetFileName(cale1)
                + baa.cal.jc() + (id1 + (long)offset) + baa.cal.Jp());
        }
        // Two file names can parse to the same ID, for example "7" and "007". Both would be saved
        // under one new name, so the run stops and lists them.
        var puncte = desene.GroupBy(d => d.ID).FirstOrDefault(g => g.Count() > 1);
        if (puncte != null)
        {
            throw new OffsetIdException(baa.cal.jD() + string.Join(baa.cal.aQ(), puncte.Select(d => Path.GetFileName(d.Cale)))
                + baa.cal.jd());
        }
        var erori = new ConcurrentQueue<string>();
        int gata = 0;
        int ultimulProcent = -1;
        var lacatProgres = new object();
        // Drawings are processed in parallel. Errors are collected per file rather than stopping
        // the loop, so one report lists every failure.
        Parallel.ForEach(desene, desen =>
        {
            try
            {
                DxfDocument dxf = VelviLin.Core.DxfEditor.DxfFisier.Incarca(desen.Cale);
                RenumeroteazaDesen(dxf, layerId, layerImobile, offset, layerNrDosar);
                VelviLin.Core.DxfEditor.DxfFisier.Salveaza(dxf, Path.Combine(folderNou, (desen.ID + offset) + baa.cal.io()));
            }
            catch (Exception ex)
            {
                erori.Enqueue(Path.GetFileName(desen.Cale) + baa.cal.df() + ex.Message);
            }
            if (progres == null)
            {
                return;
            }
            // The counter is incremented atomically. Progress is reported only when the whole
            // percent grows, which limits reports to about 100.
            int terminat = Interlocked.Increment(ref gata);
            lock (lacatProgres)
            {
                int procent = terminat * 100 / desene.Count;
                if (procent > ultimulProcent)
                {
                    ultimulProcent = procent;
                    progres.Report((double)terminat / desene.Count);
                }
            }
        });
        if (!erori.IsEmpty)
        {
            // Only the first five failures are listed. A trailing marker is added when there were
            // more.
            var fisiere = erori.Take(5).ToList();
            throw new OffsetIdException(erori.Count + baa.cal.jE() + string.Join(baa.cal.je(), fisiere)
                + (erori.Count > fisiere.Count ? baa.cal.jF() : baa.cal.v()));
        }
        return desene.Count;
    }

    /// <summary>Ștergere tolerantă a unui folder: erorile se ignoră.</summary>
    private static void StergeFolder(string folder)
    {
        try
        {
            if (Directory.Exists(folder))
            {
                Directory.Delete(folder, recursive: true);
            }
        }
        catch
        {
        }
    }

    private static void CopiazaFolder(string sursa, string destinatie)
    {
        Directory.CreateDirectory(destinatie);
        foreach (string fisier in Directory.GetFiles(sursa))
        {
            File.Copy(fisier, Path.Combine(destinatie, Path.GetFileName(fisier)));
        }
        foreach (string subfolder in Directory.GetDirectories(sursa))
        {
            CopiazaFolder(subfolder, Path.Combine(destinatie, Path.GetFileName(subfolder)));
        }
    }

    private static void CopiaFisier(string sursa, string folderDestinatie)
    {
        if (File.Exists(sursa))
        {
            File.Copy(sursa, Path.Combine(folderDestinatie, Path.GetFileName(sursa)));
        }
    }

    private static void AdaugaOffset(string cheie, int offset, List<string> avertismente)
    {
        string valoare = ConfigLoader.Config.values[cheie];
        if (!int.TryParse(valoare, out int valoareVeche))
        {
            avertismente.Add(cheie + baa.cal.jf() + valoare + baa.cal.jG());
            return;
        }
        // The sum is computed in long so that overflow in either direction shows up as a value out
        // of range instead of wrapping.
        long valoareNoua = valoareVeche + (long)offset;
        // A value that would fall below 1 is left unchanged and only produces a warning. The run
        // itself is not stopped.
        if (valoareNoua < 1)
        {
            avertismente.Add(cheie + baa.cal.JP() + valoareNoua + baa.cal.jg() + valoareVeche + baa.cal.jH());
            return;
        }
        try
        {
            ConfigLoader.Config.UpdateValue(cheie, valoareNoua.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        catch (Exception ex)
        {
            avertismente.Add(cheie + baa.cal.jh() + ex.Message);
        }
    }

    #endregion

    /// <summary>Conturul unei emprize, cu dreptunghiul lui de încadrare.</summary>
    /// <remarks>Cuprinde punctul aflat în interior SAU pe limita conturului.</remarks>
    private sealed class BoundingBox
    {
        private readonly Polyline2D _contur;
        private readonly double _minX;
        private readonly double _minY;
        private readonly double _maxX;
        private readonly double _maxY;

        public BoundingBox(Polyline2D emprize)
        {
            _contur = emprize;
            _minX = emprize.Vertexes.Min(v => v.Position.X);
            _maxX = emprize.Vertexes.Max(v => v.Position.X);
            _minY = emprize.Vertexes.Min(v => v.Position.Y);
            _maxY = emprize.Vertexes.Max(v => v.Position.Y);
        }

        /// <summary>
        /// The rectangle test is a cheap prefilter. The exact contour test, which counts points on
        /// the boundary as inside, runs only for points inside the rectangle.
        /// </summary>
        public bool Contine(Vector3 punct)
            => punct.X >= _minX && punct.X <= _maxX && punct.Y >= _minY && punct.Y <= _maxY
               && FunctionLibrary.NetTopology.IsPointInsidePolygonOrLimit(new DxfClasses.Vertex(punct.X, punct.Y), _contur);
    }

    /// <summary>
    /// Planșa renumerotată în memorie și cache-ul de desene renumerotat într-un folder pregătit.
    /// Nimic nu se scrie peste datele existente până la <c>Scrie</c>.
    /// </summary>
    public sealed class DeseneRenumerotate
    {
        private readonly DxfDocument _plansa;
        private readonly string _calePlansa;
        private readonly string _folderPregatit;

        /// <summary>Calea cache-ului de desene.</summary>
        public string FolderCache { get; }

        public OffsetIdCgxml.RaportDesen Plansa { get; }

        public int DeseneCache { get; }

        private DeseneRenumerotate(DxfDocument plansa, string calePlansa, string folderCache, string folderPregatit,
            OffsetIdCgxml.RaportDesen planșaRaport, int deseneCache)
        {
            _plansa = plansa;
            _calePlansa = calePlansa;
            FolderCache = folderCache;
            _folderPregatit = folderPregatit;
            Plansa = planșaRaport;
            DeseneCache = deseneCache;
        }

        /// <exception cref="OffsetIdException">Eșec la pregătirea planșei sau a cache-ului; folderul
        /// pregătit se șterge, iar datele existente rămân neatinse.</exception>
        public static DeseneRenumerotate Pregateste(string calePlansa, string folderCache,
            string layerId, string layerImobile, int offset, string? layerNrDosar,
            IProgress<(double Procent, string Stare)>? progres = null)
        {
            // Trailing separators are trimmed so that the suffix extends the folder name and does
            // not create a subfolder inside the cache.
            folderCache = folderCache.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string folderPregatit = folderCache + baa.cal.awC();
            try
            {
                progres?.Report((0.0, baa.cal.awc()));
                DxfDocument plansa = VelviLin.Core.DxfEditor.DxfFisier.Incarca(calePlansa);
                string? eroare = OffsetIdCgxml.VerificaPlansa(plansa, layerId, offset, layerNrDosar);
                if (eroare != null)
                {
                    throw new OffsetIdException(eroare);
                }
                progres?.Report((0.08, baa.cal.awD()));
                OffsetIdCgxml.RaportDesen planșaRaport =
                    OffsetIdCgxml.RenumeroteazaDesen(plansa, layerId, layerImobile, offset, layerNrDosar);
                int deseneCache = OffsetIdCgxml.RegenereazaCache(folderCache, folderPregatit, offset, layerId, layerImobile, layerNrDosar,
                    progres == null ? null : new VelviLin.Helpers.ProgresDirect<double>(f =>
                        progres.Report((0.1 + 0.9 * f, baa.cal.BIp() + (int)(f * 100) + baa.cal.yQ()))));
                return new DeseneRenumerotate(plansa, calePlansa, folderCache, folderPregatit, planșaRaport, deseneCache);
            }
            catch (Exception ex)
            {
                // Any failure removes the prepared folder. The existing cache and plan have not
                // been touched at this point.
                OffsetIdCgxml.StergeFolder(folderPregatit);
                if (ex is OffsetIdException)
                {
                    throw;
                }
                throw new OffsetIdException(baa.cal.awd() + ex.Message);
            }
        }

        public void Renunta()
        {
            OffsetIdCgxml.StergeFolder(_folderPregatit);
        }

        /// <summary>Mută cache-ul vechi în <paramref name="folderCacheVechi"/>, pune în locul lui
        /// cache-ul pregătit și salvează planșa; la eșec, mutările se întorc.</summary>
        public void Scrie(string folderCacheVechi)
        {
            // The flags record which moves happened, so the rollback reverses only those, in
            // reverse order.
            bool vecheMutat = false, pregatitMutat = false;
            try
            {
                if (Directory.Exists(FolderCache))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(folderCacheVechi)!);
                    Directory.Move(FolderCache, folderCacheVechi);
                    vecheMutat = true;
                }
                Directory.Move(_folderPregatit, FolderCache);
                pregatitMutat = true;
                VelviLin.Core.DxfEditor.DxfFisier.Salveaza(_plansa, _calePlansa);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or VelviLin.Core.DxfEditor.DxfFisierException)
            {
                string mesaj = ex is VelviLin.Core.DxfEditor.DxfFisierException
                    ? baa.cal.awF() + ex.Message
                    : baa.cal.awE() + FolderCache + baa.cal.awe() + ex.Message;
                try
                {
                    if (pregatitMutat)
                    {
                        // The prepared cache goes back first, freeing the cache path before the
                        // old cache is returned to it.
                        Directory.Move(FolderCache, _folderPregatit);
                    }
                    if (vecheMutat)
                    {
                        Directory.Move(folderCacheVechi, FolderCache);
                    }
                }
                catch (Exception ram) when (ram is IOException or UnauthorizedAccessException)
                {
                    // If the rollback itself fails, the message names both folders so they can be
                    // restored by hand.
                    throw new IOException(mesaj + baa.cal.awf() + ram.Message + baa.cal.nY()
                        + baa.cal.awG() + folderCacheVechi + baa.cal.awg() + FolderCache + baa.cal.az(), ram);
                }
                // After a successful rollback, the prepared copy is discarded, leaving the data as
                // it was before the write.
                Renunta();
                throw new OffsetIdException(mesaj + baa.cal.awH());
            }
        }
    }

    /// <summary>Rezumatul renumerotării unui desen.</summary>
    public sealed class RaportDesen
    {
        /// <summary>Textele de ID renumerotate.</summary>
        public int IdRenumerotate { get; set; }

        /// <summary>Copiile ID-urilor adăugate în layer-ul de NrDosar.</summary>
        public int CopiiNrDosar { get; set; }

        /// <summary>Textele nenumerice mutate în layer-ul de NrDosar.</summary>
        public int MutatePeNrDosar { get; set; }
    }

    /// <summary>Rezultatul renumerotării.</summary>
    public sealed class Rezultat
    {
        public int Documente { get; init; }
        public int Offset { get; init; }
        public bool DesenModificat { get; init; }
        public OffsetIdCgxml.RaportDesen? Plansa { get; init; }
        public int DeseneCache { get; init; }
        public bool LayerDosarSchimbat { get; init; }
        public int RanduriImobile { get; set; }
        public string FolderCopii { get; init; } = baa.cal.v();
        public List<string> Avertismente { get; } = new();
    }
}
