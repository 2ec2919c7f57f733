/*
 * Fills CGXmlDoc instances from three sources: the linked file record (ApplyPreset), the
 * downloaded IE files in the district's IE folder (LoadFromIE, ParceleDinIE), and a person list
 * kept in persoane.xml and keyed by trimmed CNP. The constructor reads the person list;
 * importPersoane and AdaugaPersoana add to it and rewrite the whole file. PrevizualizeazaImportIE
 * runs LoadFromIE on a deep copy made by CloneazaDocument and compares the copy with the original.
 * All paths come from Config.districtPath and Config.values, so Config.Load must already have set
 * them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using ConfigLoader;
using DxfClasses;
using PresetManager;

namespace DocumentManager
{
    /// <summary>
    /// Presetările documentelor: datele dosarului, datele din IE (fișierele CGXML descărcate, în
    /// folderul de IE al sectorului) și lista locală de persoane, după CNP.
    /// </summary>
    public class PresetReader
    {
        public const string FisierPersoane = "persoane.xml";

        /// <summary>
        /// Reports carry a fraction from 0 to 1 and a message; it may be null.
        /// </summary>
        private readonly IProgress<(double Procent, string Mesaj)> _progres;

        /// <summary>
        /// Keyed by trimmed IdCode with ordinal comparison, so a given CNP holds one Person.
        /// </summary>
        public Dictionary<string, Person> persoaneLista = new(StringComparer.Ordinal);

        public PresetReader(IProgress<(double Procent, string Mesaj)> progres)
        {
            _progres = progres;
            string cale = CalePersoane;
            // With no open district or no file, the list stays empty and nothing is reported.
            if (cale == null || !File.Exists(cale)) return;
            // Lista e păstrată ca un document cu o singură înscriere care are toate persoanele.
            var pastrat = new Document();
            // The file has the same CGXML form that SalveazaPersoane writes, so it is read back
            // into a throwaway Document.
            FormatCgxml.Citeste(XElement.Load(cale), pastrat);
            foreach (var p in pastrat.registrations.SelectMany(r => r.Persons)) AdaugaInLista(p);
            _progres?.Report((1.0, $"{persoaneLista.Count} persoane"));
        }

        private static string CalePersoane => Config.districtPath == null ? null : Path.Combine(Config.districtPath, FisierPersoane);

        /// <summary>
        /// The folder name is the config value under the key from baa.cal.Gz(). The Config.values
        /// indexer throws KeyNotFoundException if that key is missing.
        /// </summary>
        private static string FolderIe => Path.Combine(Config.districtPath, Config.values[baa.cal.Gz()]);

        private void AdaugaInLista(Person p)
        {
            // Persons without an IdCode are dropped. A repeated CNP replaces the earlier Person,
            // so the last one read wins.
            if (!string.IsNullOrWhiteSpace(p?.IdCode)) persoaneLista[p.IdCode.Trim()] = p;
        }

        private void SalveazaPersoane()
        {
            // Without a district there is nowhere to save, so the in-memory list changes only.
            if (CalePersoane == null) return;
            var pastrat = new Document();
            // Wraps every person in one registration, which is the shape the constructor reads
            // back.
            pastrat.registrations.Add(new Registration { Persons = persoaneLista.Values.ToList() });
            FormatCgxml.Scrie(pastrat, new XElement("CGXML")).Save(CalePersoane);
        }

        /// <summary>Adaugă în listă persoanele din toate IE-urile sectorului și o salvează.</summary>
        public void importPersoane()
        {
            // A missing folder gives no files, but the person list is still saved afterwards.
            var fisiere = Directory.Exists(FolderIe) ? Directory.GetFiles(FolderIe, "*" + baa.cal.GZ()) : Array.Empty<string>();
            for (int i = 0; i < fisiere.Length; i++)
            {
                var ie = new IEPreset { ShowMessages = false };
                // A file that fails to load is skipped without a progress report. With four files
                // where the second fails, the reports are 0.25, 0.75 and 1.0.
                try { ie.Load(fisiere[i]); }
                catch (Exception) { continue; }
                foreach (var p in ie.registrations.SelectMany(r => r.Persons ?? new())) AdaugaInLista(p);
                _progres?.Report(((i + 1.0) / fisiere.Length, Path.GetFileName(fisiere[i])));
            }
            SalveazaPersoane();
        }

        public void AdaugaPersoana(Person persoana)
        {
            AdaugaInLista(persoana);
            SalveazaPersoane();
        }

        private static IEPreset CitesteIe(string ie)
        {
            // The file name is the trimmed IE plus the suffix from baa.cal.GZ(). A missing file
            // gives null, but load errors in an existing file propagate.
            string cale = Path.Combine(FolderIe, ie.Trim() + baa.cal.GZ());
            if (!File.Exists(cale)) return null;
            var preset = new IEPreset { ShowMessages = false };
            preset.Load(cale);
            return preset;
        }

        /// <summary>Parcelele IE-ului <paramref name="key"/>; goală când IE-ul nu e în folder.</summary>
        public List<Parcel> ParceleDinIE(string key) =>
            CitesteIe(key)?.parcels.Select(p => new Parcel(p)).ToList() ?? new List<Parcel>();

        /// <summary>
        /// Preia din IE-ul documentului datele de carte funciară: terenul (fără contur), parcelele
        /// aduse la aria măsurată, datele clădirilor cu același număr și înscrierile.
        /// </summary>
        public void LoadFromIE(CGXmlDoc doc, bool cuMesaje)
        {
            // A blank IE skips the lookup and takes the same path as a missing file.
            var ie = string.IsNullOrWhiteSpace(doc.IeEfectiv) ? null : CitesteIe(doc.IeEfectiv);
            if (ie == null)
            {
                if (cuMesaje) VelviLin.Helpers.MessageManager.SendMessage($"IE {doc.IeEfectiv}: fișierul lipsește din {FolderIe}");
                return;
            }
            // The IE's land id is kept here because land links in the IE registrations are
            // remapped from it to the document's land id.
            int terenIe = ie.land.landId;
            doc.land.legalArea = ie.land.legalArea;
            doc.land.paperCadNo = ie.land.paperCadNo;
            doc.land.paperLbNo = ie.land.paperLbNo;
            doc.land.TopoNo = ie.land.TopoNo;
            // The document keeps its own address when the IE has none.
            doc.land.address = ie.land.address ?? doc.land.address;
            doc.ActiveIeID = true;

            // An IE without parcels leaves the document's parcels as they were. Otherwise copies
            // are brought to the measured land area, when there is one.
            if (ie.parcels.Count > 0)
            {
                var parcele = ie.parcels.Select(p => new Parcel(p)).ToList();
                if (doc.land.Area > 0) AriiParcele.AjusteazaLaTotal(parcele, doc.land.Area);
                doc.parcels = parcele;
            }

            // Maps IE building id to document building id by matching buildNo. IE buildings with
            // no match are skipped, and document buildings absent from the IE keep their data. For
            // example, IE building 7 with buildNo 1 and document building 3 with buildNo 1 map 7 →
            // 3, so a link to 7 becomes 3.
            var cladiri = new Dictionary<int, int>();
            foreach (var c in ie.buildings)
            {
                // If several document buildings share a buildNo, only the first gets the IE data.
                var cladire = doc.buildings.FirstOrDefault(b => b.buildNo == c.buildNo);
                if (cladire == null) continue;
                cladiri[c.buildingId] = cladire.buildingId;
                cladire.buildingDestination = c.buildingDestination;
                cladire.legalArea = c.legalArea;
                cladire.isLegal = c.isLegal;
                cladire.levelsNo = c.levelsNo;
                cladire.paperCadNo = c.paperCadNo;
                cladire.paperLbNo = c.paperLbNo;
                cladire.e2Identifier = c.e2Identifier;
            }

            // Legăturile înscrierilor trec de pe terenul și clădirile IE-ului pe ale documentului.
            foreach (var x in ie.registrations.SelectMany(r => r.registrationXEntities))
                x.reffrId = string.Equals(x.type, FormatCgxml.TipTeren, StringComparison.OrdinalIgnoreCase) && x.reffrId == terenIe ? doc.land.landId
                    : cladiri.GetValueOrDefault(x.reffrId, x.reffrId);
            // The document's previous registrations are dropped and replaced by the IE's own
            // objects, whose links were just remapped.
            doc.registrations = ie.registrations;
        }

        /// <summary>Aplică datele dosarului documentului: aria legală, parcelele, adresa și observațiile.</summary>
        public void ApplyPreset(CGXmlDoc doc)
        {
            // Without a linked file record nothing changes; blank fields below also leave the
            // document's values.
            var dosar = doc.dosar;
            if (dosar == null) return;
            if (!string.IsNullOrWhiteSpace(dosar.ArieLegala)) doc.land.legalArea = dosar.ArieLegala.Trim();
            if (!string.IsNullOrWhiteSpace(dosar.Observatii)) doc.land.notes = dosar.Observatii;

            // An empty or unparsable parcel string leaves the document's parcels untouched.
            var parcele = ParseazaParceleDosar(dosar.Parcele);
            if (parcele.Count > 0)
            {
                if (doc.land.Area > 0) AriiParcele.AjusteazaLaTotal(parcele, doc.land.Area);
                // Called while both the old and new lists are still at hand; after the assignment
                // the old list is no longer reachable from the document.
                AriiParcele.PastreazaTarlaParcela(doc.parcels, parcele);
                doc.parcels = parcele;
            }

            // Adresa dosarului: "TIP,DENUMIRE,NR".
            var adresa = dosar.AdresaSpecifica?.Split(new[] { ',' }, 3);
            // Splitting into at most three parts lets the number contain commas: "Str,Mihai
            // Viteazu,12,A" gives number "12,A". Fewer than three parts leaves the address
            // unchanged.
            if (adresa is { Length: 3 })
            {
                doc.land.address ??= new Address();
                doc.land.address.StreetType = adresa[0].Trim();
                doc.land.address.StreetName = adresa[1].Trim();
                doc.land.address.PostalNumber = adresa[2].Trim();
            }
        }

        /// <summary>
        /// Compară fiecare document cu ce ar deveni după importul din IE, pe o copie; documentul
        /// nu se schimbă.
        /// </summary>
        public List<ComparatieImportIE> PrevizualizeazaImportIE(IEnumerable<CGXmlDoc> documente, IProgress<int> progres, CancellationToken anulare)
        {
            var rezultate = new List<ComparatieImportIE>();
            // Seturile active ale sectorului, ca la validarea din editorul CGXML.
            var seturi = VelviLin.Core.CgxmlEditor.Validare.ValidatorCgxml.SeturiPentru(true);
            // Rule sets are resolved once, before the loop, and shared by every document.
            var reguli = seturi.Select(s => (s.Nume, s.Reguli)).ToList();
            // Warnings are counted only when at least one active set belongs to the district.
            bool avertismente = seturi.Any(s => s.AlSectorului);
            foreach (var doc in documente)
            {
                // Cancellation is checked before each document and throws, so results gathered so
                // far are not returned.
                anulare.ThrowIfCancellationRequested();
                var rezultat = new ComparatieImportIE(doc);
                // Each document ends in one of three states: IE inactive, IE file missing, or a
                // full comparison.
                if (!AriaTintaIe.AreIe(doc))
                    rezultat.SeteazaProblema(StareComparatieIE.IeInactiv, "Documentul nu are un IE activ.");
                else if (!File.Exists(Path.Combine(FolderIe, doc.IeEfectiv.Trim() + baa.cal.GZ())))
                    rezultat.SeteazaProblema(StareComparatieIE.Eroare, $"IE {doc.IeEfectiv} lipsește din {FolderIe}.");
                else
                {
                    // LoadFromIE runs on the copy, without messages, so the caller's document
                    // stays as it was.
                    var dupa = CloneazaDocument(doc);
                    LoadFromIE(dupa, false);
                    // Both the after and before states are checked with the same rules, so the
                    // comparison can show errors that appear or disappear.
                    var greseli = new GreseliComparatie(GreseliReguli.DinReguli(dupa, reguli, avertismente), GreseliReguli.DinReguli(doc, reguli, avertismente));
                    ComparaImobilIE.Compara(doc, dupa, rezultat, null, greseli);
                    rezultat.StabilesteStare();
                }
                rezultate.Add(rezultat);
                // Reports the count of documents processed so far, not a fraction.
                progres?.Report(rezultate.Count);
            }
            return rezultate;
        }

        /// <summary>Parcelele dosarului, "ARIE,CATEGORIE,INTRAVILAN;..."; un dosar de categorie dă o parcelă fără arie.</summary>
        public static List<Parcel> ParseazaParceleDosar(string parcele)
        {
            var rezultat = new List<Parcel>();
            if (string.IsNullOrWhiteSpace(parcele)) return rezultat;
            // A category-only string becomes one parcel with area 0, numbered "1".
            if (ValidareDosar.EsteDoarCategorie(parcele))
            {
                rezultat.Add(new Parcel(0, parcele.Trim(), false, "1"));
                return rezultat;
            }
            foreach (string p in parcele.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                // "1200,A,true;300,CC,false" gives (1200, "A", true, "1") and (300, "CC", false,
                // "2"). Entries without three parts or with a non-integer area are skipped, and
                // numbering counts only the kept parcels.
                string[] parte = p.Split(new[] { ',' }, 3);
                if (parte.Length != 3 || !int.TryParse(parte[0].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int arie)) continue;
                // A value bool.TryParse rejects, such as "da", leaves intravilan false.
                bool.TryParse(parte[2].Trim(), out bool intravilan);
                rezultat.Add(new Parcel(arie, parte[1].Trim(), intravilan, (rezultat.Count + 1).ToString(CultureInfo.InvariantCulture)));
            }
            return rezultat;
        }

        /// <summary>Cheia unei înscrieri, cu părțile despărțite de '§': tip, drept, act, data actului, CNP-urile.</summary>
        public static string RegistrationKey(Registration r) => string.Join("§",
            r.RegistrationType?.Trim(), r.RightType?.Trim(), r.deed?.DeedNumber?.Trim(), r.deed?.DeedDate?.Trim(),
            string.Join(",", (r.Persons ?? new()).Select(p => p.IdCode?.Trim()).OrderBy(c => c, StringComparer.Ordinal)));

        /// <summary>Copie adâncă a documentului, cu aceeași ordine a entităților.</summary>
        public static CGXmlDoc CloneazaDocument(CGXmlDoc doc)
        {
            // Deep copy by round-tripping through the database node. Fields that node does not
            // carry are copied by hand below.
            var copie = new CGXmlDoc(doc.ID);
            var nod = doc.ToDatabaseNode();
            copie.LoadFrom(nod);
            // Identity attributes are read back from the same node, so the copy gets the same file
            // number and IE fields.
            copie.IncarcaIdentitateaDinBazaDeDate(nod);
            // The Dosar is shared by reference, not copied.
            copie.dosar = doc.dosar;
            copie.CGXmlPath = doc.CGXmlPath;
            copie.IEArea = doc.IEArea;
            copie.IeLipsaInCache = doc.IeLipsaInCache;
            // NotesDinIE is copied by index, which relies on the round trip keeping registrations
            // in the same order and count.
            for (int i = 0; i < copie.registrations.Count; i++)
                copie.registrations[i].NotesDinIE = doc.registrations[i].NotesDinIE;
            return copie;
        }
    }
}
