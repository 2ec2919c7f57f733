/*
 * Sorts loaded CGXmlDoc documents into part groups and reconciles each group. The key is the IE
 * (ieDesen first, then electronicID) or, failing that, the trimmed file number (NrDosar). Unifica
 * is the entry point: it groups the documents, spreads the active-IE flag, and sends all warnings
 * through MessageManager while the documents are still unchanged. It then goes through the groups,
 * and for each split group that has a first part it redistributes parcels, checks registrations
 * against that part and keeps electronicID only on it. Every document's land.notes is rewritten on
 * the way. The class holds no state of its own: all results are changes made directly to the
 * CGXmlDoc objects passed in.
 */
using System.Globalization;
using System.Windows.Media;
using DxfClasses;
using VelviLin.CitireActe;
using VelviLin.Core.FunctionLibrary;
using VelviLin.Helpers;
using MahApps.Metro.Controls;
using PresetManager;

namespace DocumentManager
{
    public static class PartiDosar
    {
        /// <summary>
        /// Sentences that contain this term are removed from the existing notes before a new note
        /// is written, so a second run replaces the note instead of adding it twice.
        /// </summary>
        private const string TermenNota = "Diferenta de suprafata";

        /// <summary>
        /// Documents are visited in ID order, so each group's Parti list comes out ascending by ID.
        /// The part-number flag is part of the key, so documents with a part number and documents
        /// without one land in separate groups even when their IE or file number is the same. The
        /// key compares Nr ordinally, so keys that differ only in case form separate groups.
        /// </summary>
        public static List<GrupParti> Grupeaza(IEnumerable<CGXmlDoc> documente)
        {
            var grupuri = new Dictionary<(TipGrupParti Tip, string Nr, bool NrParte), List<CGXmlDoc>>();

            foreach (var doc in documente.OrderBy(m => m.ID))
            {
                var identificator = IdentificaGrup(doc);
                // Documents with neither an IE nor a file number belong to no group; Unifica gives
                // them notes separately.
                if (identificator == null) continue;

                var (tip, nr) = identificator.Value;
                var nrParte = IdentificatorParte.EsteNumarDeParte(GrupParti.NumarParte(tip, doc));
                var cheie = (tip, nr, nrParte);

                if (!grupuri.TryGetValue(cheie, out var lista))
                {
                    lista = [];
                    grupuri[cheie] = lista;
                }

                lista.Add(doc);
            }

            // Groups are ordered by Tip in enum order, then by number ignoring case, then groups
            // with a part number ahead of those without (true sorts after false, so the order is
            // descending).
            return grupuri
                .OrderBy(kvp => kvp.Key.Tip)
                .ThenBy(kvp => kvp.Key.Nr, StringComparer.OrdinalIgnoreCase)
                .ThenByDescending(kvp => kvp.Key.NrParte)
                .Select(kvp => new GrupParti(kvp.Key.Tip, kvp.Key.Nr, kvp.Value))
                .ToList();
        }

        /// <summary>
        /// Maps each document ID to its group. If an ID appears in more than one group, the group
        /// enumerated last wins because the indexer overwrites.
        /// </summary>
        public static Dictionary<int, GrupParti> Indexeaza(IEnumerable<GrupParti> grupuri)
        {
            var index = new Dictionary<int, GrupParti>();
            foreach (var grup in grupuri)
                foreach (var doc in grup.Parti)
                    index[doc.ID] = grup;
            return index;
        }

        /// <summary>
        /// In grupurile IE cu cel putin doua parti, daca un document are IE activ,
        /// toate celelalte parti sunt marcate prin <see cref="CGXmlDoc.ActiveIeID"/>.
        /// </summary>
        public static void PropagaStareaIe(IEnumerable<GrupParti> grupuri)
        {
            foreach (var grup in grupuri)
            {
                // Groups keyed by file number and single-document groups are left untouched.
                if (grup.Tip != TipGrupParti.Ie || grup.Parti.Count < 2) continue;
                if (!grup.Parti.Any(d => d.ActiveIeID)) continue;

                foreach (var parte in grup.Parti.Where(d => !d.ActiveIeID))
                    parte.ActiveIeID = true;
            }
        }

        /// <summary>Cheia de grup: IE-ul (IeDesen, apoi ElectronicID), sau in lipsa Nr. Dosar.</summary>
        private static (TipGrupParti Tip, string Nr)? IdentificaGrup(CGXmlDoc doc)
        {
            // A non-blank ieDesen takes precedence over electronicID. The value is trimmed so that
            // copies with extra whitespace still share a key.
            var ie = !string.IsNullOrWhiteSpace(doc.ieDesen) ? doc.ieDesen : doc.electronicID;
            if (!string.IsNullOrWhiteSpace(ie))
                return (TipGrupParti.Ie, ie.Trim());

            if (!string.IsNullOrWhiteSpace(doc.NrDosar))
                return (TipGrupParti.Dosar, doc.NrDosar.Trim());

            return null;
        }

        /// <summary>
        /// Grupeaza documentele dupa IE sau Nr. Dosar si raporteaza neconcordantele.
        /// In grupurile impartite se face repartitia parcelelor; tuturor documentelor li se completeaza notele de diferenta.
        /// </summary>
        public static List<GrupParti> Unifica(
            IEnumerable<CGXmlDoc> documente,
            PresetReader presetReader,
            IReadOnlyCollection<IdentificatorParte> partiAlteSectoare)
        {
            // The input is materialized because it is read twice: once for grouping and once for
            // the pass over documents without a key.
            var lista = documente.ToList();
            var grupuri = Grupeaza(lista);

            // Propagation runs before the reports, so the reports and GetParceleContinut see the
            // flag on every part of an IE group.
            PropagaStareaIe(grupuri);
            RaporteazaDosareInMaiMulteGrupuri(grupuri);

            // Raportari — toate se fac inainte de impartiri, pe starea initiala
            TrimiteMesaje(ParcelesMissingResource(grupuri), Brushes.Red);
            TrimiteMesaje(ParcelesDoubleResource(grupuri), Brushes.Yellow);
            TrimiteMesaje(ParcelesDoubleResourceMultizone(grupuri, partiAlteSectoare), Brushes.Red);
            TrimiteMesaje(ParteFinalaDeAltaZonaFaraSigilii(grupuri, partiAlteSectoare), Brushes.Yellow);
            TrimiteMesaje(ParteFinalaDeAltaZonaCuSigilii(grupuri, partiAlteSectoare), Brushes.Yellow);

            foreach (var grup in grupuri)
            {
                if (grup.EsteImpartit)
                {
                    // A split group with no first part is reported and skipped entirely, so its
                    // notes, parcels and electronicID stay as they were loaded.
                    if (!GrupImpartitComplet(grup, partiAlteSectoare)) continue;
                    ImparteAriaSubgrup(grup, presetReader);
                }

                // Se adauga "Diferenta de suprafata" unde aria masurata nu corespunde cu aria suprafetei cadastrale
                foreach (var doc in grup.Parti)
                    doc.land.notes = NoteCuDiferentaSuprafata(doc, grup, partiAlteSectoare);

                if (grup.EsteImpartit)
                {
                    // GrupHotar runs before PastreazaIePrimaParte, so the descriptions it prints
                    // still show each part's electronicID before it is cleared.
                    GrupHotar(grup);
                    PastreazaIePrimaParte(grup);
                }
            }

            // Documentele fara IE si fara Nr. Dosar nu intra in niciun grup
            foreach (var doc in lista.Where(doc => IdentificaGrup(doc) == null))
                doc.land.notes = NoteCuDiferentaSuprafata(doc, null, partiAlteSectoare);

            // Runs last, because it reads the file numbers of all grouped documents.
            VerificaDosare(grupuri);

            return grupuri;
        }

        private static void TrimiteMesaje(IEnumerable<string> toate, Brush culoare)
        {
            foreach (var mesaj in toate)
                MessageManager.SendMessage(mesaj, culoare);
        }

        /// <summary>
        /// Builds the new notes text. Text from "Scris la notarul public" onward is dropped, and
        /// sentences containing the term are removed from the rest. The fresh note from
        /// NotaDiferentaSuprafata is then appended after ". ". For example, "A. Scris la notarul
        /// public si ..." becomes "A. " before the sentence filter runs.
        /// </summary>
        public static string NoteCuDiferentaSuprafata(CGXmlDoc doc, GrupParti? grup, IReadOnlyCollection<IdentificatorParte> partiAlteSectoare)
        {
            var textOriginal = doc.land.notes;
            // In a split group without a first part (here or in another sector), the notes are
            // returned unchanged. Within Unifica, GrupImpartitComplet has already made sure of
            // this, so the check matters to other callers.
            if (grup is { EsteImpartit: true } && !ArePrimaParte(grup, partiAlteSectoare))
                return textOriginal;

            // Notele adaugate la o rulare anterioara (cu sfarsit de propozitie) se inlocuiesc la fiecare rulare;
            // nota scrisa la notar contine puncte ("Nr. hot."), deci se taie de la inceputul ei.
            var text = textOriginal ?? "";
            var inceputNota = text.IndexOf("Scris la notarul public", StringComparison.Ordinal);
            var notaExistenta = StringHelpers.RemoveSentencesContaining(inceputNota < 0 ? text : text[..inceputNota], [TermenNota]);
            var nota = NotaDiferentaSuprafata(doc, grup, partiAlteSectoare);
            if (nota == null)
                return notaExistenta.Length == 0 && textOriginal == null ? null : notaExistenta;

            if (!string.IsNullOrWhiteSpace(notaExistenta))
                return notaExistenta.TrimEnd() + ". " + nota;

            return nota;
        }

        /// <summary>
        /// Decides the note text. When a split group has other parts, the notary text listing them
        /// is always returned, and the area term is appended only when there is no effective IE,
        /// there is a part in another sector and the areas differ. Otherwise the result is null
        /// unless the areas differ and there is no effective IE.
        /// </summary>
        internal static string NotaDiferentaSuprafata(
            CGXmlDoc doc,
            GrupParti? grup,
            IReadOnlyCollection<IdentificatorParte> partiAlteSectoare)
        {
            var grupImpartit = grup is { EsteImpartit: true };
            var celelalteParti = grupImpartit ? grup!.CelelalteParti(doc) : [];
            var parteInAltSector = AreParteInAltSector(doc, partiAlteSectoare);
            var adaugaNr = string.IsNullOrWhiteSpace(doc.IeEfectiv);
            // A split group compares its total measured area against the document's legal area,
            // while a single document uses its own land area. For example, a total of 1000 against
            // a legalArea of "1000,00" parses to 1000.00, which is equal, so there is no
            // difference.
            var arieSursa = grupImpartit ? grup!.ArieMasurataTotala : doc.land.Area;
            // A missing, unparseable or non-positive legal area never counts as a difference.
            var difSuprafata = (AriaCadastrala(doc) is decimal arieCadastrala && arieSursa != arieCadastrala);

            if (celelalteParti.Count > 0)
            {
                var listaParti = string.Join(Constanta.SeparatorLista, celelalteParti);
                return !adaugaNr || !parteInAltSector || !difSuprafata
                    ? $"Scris la notarul public si modificat Nr. hot. {listaParti}"
                    : $"Scris la notarul public si modificat Nr. hot. {listaParti} Diferenta de suprafata";
            }

            if (!difSuprafata || !adaugaNr) return null;
            if (!parteInAltSector)
                return "Diferenta de suprafata";
            return "Scris la notarul public si Diferenta de suprafata";
        }

        /// <summary>
        /// The comma is turned into a dot before the invariant parse, so "1234,5" gives 1234.5.
        /// "1.234,5" becomes "1.234.5", which fails to parse and gives null.
        /// </summary>
        private static decimal? AriaCadastrala(CGXmlDoc doc)
        {
            var legal = doc.land.legalArea?.Trim();
            if (string.IsNullOrEmpty(legal)) return null;

            if (!decimal.TryParse(legal.Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out var area))
                return null;

            return area > 0 ? area : null;
        }

        /// <summary>
        /// True when the document has a numeric part number in its file and some identifier from
        /// another sector has the same base but a different part number. An identifier with a null
        /// NumarParte also counts as different, because null != numar is true.
        /// </summary>
        internal static bool AreParteInAltSector(
            CGXmlDoc doc,
            IReadOnlyCollection<IdentificatorParte> partiAlteSectoare)
        {
            if (NumarParteDosar(doc) is not { } numar) return false;

            return partiAlteSectoare.Any(f => Same(f.Baza, doc.NrDosar) && f.NumarParte != numar);
        }

        /// <summary>
        /// Returns null unless there is a file number and dosarPieceNR passes EsteNumarDeParte.
        /// int.Parse relies on that check having accepted the string.
        /// </summary>
        private static int? NumarParteDosar(CGXmlDoc doc)
        {
            if (string.IsNullOrWhiteSpace(doc.NrDosar) || !IdentificatorParte.EsteNumarDeParte(doc.dosarPieceNR))
                return null;

            return int.Parse(doc.dosarPieceNR);
        }

        /// <summary>
        /// Compares trimmed values ignoring case. A blank value on either side never matches, not
        /// even another blank.
        /// </summary>
        private static bool Same(string primul, string alDoilea)
        {
            return (!string.IsNullOrWhiteSpace(primul) && !string.IsNullOrWhiteSpace(alDoilea)
                && string.Equals(primul.Trim(), alDoilea.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Each part is described by its measured area, the summed area of its intravilan parcels
        /// and the summed area of its buildings. RepartitieParti.Imparte fills each Rezultat. Each
        /// document's parcels are then replaced by that result, after PastreazaTarlaParcela has
        /// been applied with the old and new parcel lists.
        /// </summary>
        internal static void ImparteAriaSubgrup(GrupParti grup, PresetReader presetReader)
        {
            var parcele = GetParceleContinut(grup, presetReader);
            // Without a parcel source, the parts keep their current parcels.
            if (parcele == null || parcele.Count == 0) return;
            var parti = grup.Parti.Select(m => new ParteRepartitie() { Id = m.ID, ArieMasurata = m.land.Area, ArieIntravilan = m.parcels.Where(p => p.intravilan).Sum(p => p.Area), ArieCladiri = m.buildings.Sum(b => b.Area) }).ToList();

            RepartitieParti.Imparte(parcele, parti, grup.Descriere);

            foreach (var parte in parti)
            {
                // Matches by ID, so if a group held duplicate IDs, all of them would be resolved
                // to the first document.
                var doc = grup.Parti.First(m => m.ID == parte.Id);
                AriiParcele.PastreazaTarlaParcela(doc.parcels, parte.Rezultat);
                doc.parcels = parte.Rezultat;
            }
        }

        /// <summary>
        /// Parcels from the IE preset are preferred, but only for IE groups with an active IE and
        /// only if the list is not empty. Otherwise the Parcele text of the first document whose
        /// dosar has any is parsed. Null means no source was found.
        /// </summary>
        private static List<Parcel> GetParceleContinut(GrupParti grup, PresetReader presetReader)
        {
            var parceleIe = grup.Tip == TipGrupParti.Ie && grup.Parti.Any(m => m.ActiveIeID)
                ? presetReader.ParceleDinIE(grup.Cheie) : null;
            if (parceleIe != null && parceleIe.Count > 0) return parceleIe;

            var dosar = grup.Parti.Select(m => m.dosar).FirstOrDefault(m => !string.IsNullOrWhiteSpace(m?.Parcele));
            if (dosar != null) return PresetReader.ParseazaParceleDosar(dosar.Parcele);

            return null;
        }

        /// <summary>
        /// Besides a first part within the group, a file-number group with no member that is a
        /// first part also counts as complete when an identifier from another sector is the first
        /// part of the same base.
        /// </summary>
        internal static bool ArePrimaParte(GrupParti grup, IReadOnlyCollection<IdentificatorParte> partiAlteSectoare)
        {
            if (grup.PrimaParte != null)
                return true;

            return grup.Tip == TipGrupParti.Dosar
                && !grup.Parti.Any(grup.EstePrimaParte)
                && partiAlteSectoare.Any(f => f.EstePrimaParte && Same(f.Baza, grup.Cheie));
        }

        /// <summary>
        /// Groups all documents by file number across groups. A file whose only document lacks a
        /// part number is acceptable. Several such documents, or any mix with numbered ones, are
        /// reported. For example, IDs 3 (no part) and 5 (part 2) in one file produce the mixed
        /// message.
        /// </summary>
        internal static List<string> ParcelesMissingResource(List<GrupParti> grupuri)
        {
            var rapoarte = new List<string>(0);

            foreach (var grup in DocsPerDosar(grupuri))
            {
                var faraNumarParte = grup.Where(doc => !AreNumarParte(doc)).Select(m => m.ID).ToList();
                var cuNumarParte = grup.Where(AreNumarParte).Select(m => m.ID).ToList();

                if (faraNumarParte.Count == 0) continue;
                if (faraNumarParte.Count == 1 && cuNumarParte.Count == 0) continue;

                var dosar = grup.Key;
                var mesaj = cuNumarParte.Count > 0
                    ? $"Dosarul {dosar} exista Doc. ID {string.Join(Constanta.SeparatorLista, faraNumarParte)} fara numar de parte si ID {string.Join(Constanta.SeparatorLista, cuNumarParte)} cu numar de parte (dosar {dosar})"
                    : $"Dosarul {dosar} exista Doc. ID {string.Join(Constanta.SeparatorLista, faraNumarParte)} fara numar de parte (dosar {dosar}, baza {dosar})";
                rapoarte.Add(mesaj);
            }

            return rapoarte;
        }

        /// <summary>
        /// Sorting by ID before grouping keeps the ID lists ascending. Each key takes the spelling
        /// of the lowest-ID document in its case-insensitive group.
        /// </summary>
        private static IEnumerable<IGrouping<string, CGXmlDoc>> DocsPerDosar(List<GrupParti> grupuri)
        {
            return grupuri
                .SelectMany(m => m.Parti)
                .Where(doc => !string.IsNullOrWhiteSpace(doc.NrDosar))
                .OrderBy(m => m.ID)
                .GroupBy(m => m.NrDosar.Trim(), StringComparer.OrdinalIgnoreCase)
                .OrderBy(m => m.Key, StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A part number may come from the file's piece number or from IEPieceNr.
        /// </summary>
        private static bool AreNumarParte(CGXmlDoc doc)
        {
            return NumarParteDosar(doc).HasValue || IdentificatorParte.EsteNumarDeParte(doc.IEPieceNr);
        }

        /// <summary>
        /// Grupeaza splits one IE into separate groups by part flag. Here those groups are joined
        /// again by IE, and an IE that has both a parts-only group and a group with other documents
        /// is reported.
        /// </summary>
        internal static List<string> ParcelesDoubleResource(List<GrupParti> grupuri)
        {
            var rapoarte = new List<string>();

            foreach (var grupuriIe in grupuri.Where(g => g.Tip == TipGrupParti.Ie).GroupBy(g => (g.Tip, g.Cheie)))
            {
                var doarParti = grupuriIe.Where(g => g.Parti.All(g.EsteParte)).SelectMany(g => g.Parti).ToList();
                var cuAlteDocumente = grupuriIe.Where(g => !g.Parti.All(g.EsteParte)).SelectMany(g => g.Parti).ToList();
                if (doarParti.Count == 0 || cuAlteDocumente.Count == 0) continue;

                var grup = grupuriIe.First();
                rapoarte.Add($"{grup.Descriere}: ID {string.Join(Constanta.SeparatorLista, cuAlteDocumente.Select(m => m.ID))} si partile ID {string.Join(Constanta.SeparatorLista, doarParti.Select(m => m.ID))} au acelasi IE {grup.Cheie}.");
            }

            return rapoarte;
        }

        private static ILookup<(string Nr, int Numar), CGXmlDoc> DocsPerParteDosar(List<GrupParti> grupuri)
        {
            return grupuri
                .SelectMany(m => m.Parti)
                .Where(m => NumarParteDosar(m).HasValue)
                .ToLookup(m => (m.NrDosar.Trim().ToUpperInvariant(), NumarParteDosar(m)!.Value));
        }

        /// <summary>
        /// Reports each part from another sector whose base and part number also appear among the
        /// loaded documents. Identifiers without a part number are skipped, and a missing lookup
        /// key yields an empty sequence.
        /// </summary>
        internal static List<string> ParcelesDoubleResourceMultizone(
            List<GrupParti> grupuri,
            IReadOnlyCollection<IdentificatorParte> partiAlteSectoare)
        {
            var docsPerParte = DocsPerParteDosar(grupuri);
            var rapoarte = new List<string>();

            foreach (var identificatorParte in partiAlteSectoare)
            {
                if (identificatorParte.NumarParte is not { } numarParte)
                    continue;

                var bazaNormalizata = identificatorParte.Baza.Trim().ToUpperInvariant();
                var partiGasite = docsPerParte[(bazaNormalizata, numarParte)].ToList();
                if (partiGasite.Count == 0) continue;

                rapoarte.Add($"Parte următoarea {identificatorParte.Baza}{identificatorParte.Parte} este (deja) livrată acum mult timp, parte gasita pentru " +
                    $"{string.Join(Constanta.SeparatorLista, partiGasite.Select(m => m.ID))}");
            }

            return rapoarte;
        }

        /// <summary>
        /// For each part from another sector, a report is sent unless a loaded document in the same
        /// file has a numeric file part number; IEPieceNr is not considered here. The message says
        /// whether the file has only unnumbered documents or is not loaded at all.
        /// </summary>
        internal static List<string> ParteFinalaDeAltaZonaFaraSigilii(List<GrupParti> grupuri, IReadOnlyCollection<IdentificatorParte> partiAlteSectoare)
        {
            var docs = grupuri.SelectMany(grup => grup.Parti).ToList();
            var rapoarte = new List<string>();

            foreach (var parte in partiAlteSectoare)
            {
                var docsSameParte = docs.Where(doc => Same(doc.NrDosar, parte.Baza))
                    .ToList();

                if (docsSameParte.Any(m => NumarParteDosar(m).HasValue)) continue;

                var prefix = $"Parte {parte.Baza}{parte.Parte} este gasita";

                rapoarte.Add(docsSameParte.Count != 0
                    ? $"{prefix}, dar dosarul {parte.Baza} are doar ID {string.Join(Constanta.SeparatorLista, docsSameParte.Select(m => m.ID))} fara numar de parte (baza {parte.Baza})."
                    : $"{prefix}, dar dosarul {parte.Baza} nu este incarcat.");
            }

            return rapoarte;
        }

        /// <summary>
        /// Reports single-document groups whose document is a part but has no counterpart part in
        /// another sector. Files that already hold unnumbered documents are skipped, since
        /// ParcelesMissingResource reports those.
        /// </summary>
        internal static List<string> ParteFinalaDeAltaZonaCuSigilii(List<GrupParti> grupuri, IReadOnlyCollection<IdentificatorParte> partiAlteSectoare)
        {
            var rapoarte = new List<string>();
            var dosareCuDocumenteFaraParte = DocsPerDosar(grupuri)
                .Where(dosar => dosar.Any(m => !AreNumarParte(m)))
                .Select(dosar => dosar.Key)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            foreach (var grup in grupuri.Where(grup => grup.Parti.Count == 1))
            {
                var doc = grup.Parti[0];
                if (!grup.EsteParte(doc) || AreParteInAltSector(doc, partiAlteSectoare)) continue;
                if (!string.IsNullOrWhiteSpace(doc.NrDosar) && dosareCuDocumenteFaraParte.Contains(doc.NrDosar.Trim())) continue;

                var dosar = string.IsNullOrWhiteSpace(doc.NrDosar) ? "" : $"({doc.NrDosar.Trim()}) ";
                rapoarte.Add($"Parte nepereche Doc.ID = {doc.ID} ({grup.Cheie}).{grup.NumarParte(doc)} - care nu are doc parte 00+ {dosar}");
            }

            return rapoarte;
        }

        /// <summary>
        /// Collects the groups in which each trimmed file number appears. A warning is sent when
        /// these groups have different (Tip, Cheie). Groups split only by part flag share both
        /// values, so they do not trigger it.
        /// </summary>
        private static void RaporteazaDosareInMaiMulteGrupuri(List<GrupParti> grupuri)
        {
            var grupuriPerDosar = new Dictionary<string, HashSet<GrupParti>>(StringComparer.OrdinalIgnoreCase);
            foreach (var grup in grupuri)
            {
                foreach (var doc in grup.Parti)
                {
                    if (string.IsNullOrWhiteSpace(doc.NrDosar)) continue;

                    var nrDosar = doc.NrDosar.Trim();
                    if (!grupuriPerDosar.TryGetValue(nrDosar, out var grupuriDosar))
                    {
                        grupuriDosar = [];
                        grupuriPerDosar[nrDosar] = grupuriDosar;
                    }

                    grupuriDosar.Add(grup);
                }
            }

            foreach (var (dosar, grupuriDosar) in grupuriPerDosar.OrderBy(kvp => kvp.Key, StringComparer.OrdinalIgnoreCase))
            {
                if (grupuriDosar.Select(g => (g.Tip, g.Cheie)).Distinct().Count() <= 1) continue;

                var iduri = grupuriDosar.SelectMany(g => g.Parti).Select(m => m.ID).Distinct().OrderBy(id => id);
                MessageManager.SendMessage($"Dosarul {dosar} apare in mai multe grupuri: ID {string.Join(Constanta.SeparatorLista, iduri)}.", Brushes.Yellow);
            }
        }

        /// <summary>
        /// The reference is the group's first part, or the lowest-ID document when there is none.
        /// "ABROGAT" lists keys that the reference has and the other part lacks; "INITIAL" lists
        /// the reverse.
        /// </summary>
        private static void GrupHotar(GrupParti grup)
        {
            var parteZero = grup.PrimaParte ?? grup.Parti[0];
            var cheiParteZero = CheiRegistrari(parteZero);

            foreach (var parte in grup.Parti)
            {
                if (parte.ID == parteZero.ID) continue;
                if (CheiRegistrari(parte).SetEquals(cheiParteZero)) continue;

                var sursa = RegistrariLipsa(parteZero, parte);
                var tinta = RegistrariLipsa(parte, parteZero);
                if (sursa.Count == 0 && tinta.Count == 0) continue;

                var texte = new List<string>();

                if (sursa.Count > 0)
                    texte.Add("ABROGAT" + string.Join("; ", sursa));

                if (tinta.Count > 0)
                    texte.Add("INITIAL" + string.Join("; ", tinta));

                MessageManager.SendMessage(
                    $"{grup.Descriere} ID {parte.ID} fata de ID {parteZero.ID}: {string.Join(Constanta.SeparatorLista, texte)} — {DescriereDoc(parteZero)} --> {DescriereDoc(parte)}",
                    Brushes.Red);
            }
        }

        /// <summary>
        /// Gives the distinct, sorted descriptions of the source registrations whose key is missing
        /// from the target, not counting those moved to buildings.
        /// </summary>
        private static List<string> RegistrariLipsa(CGXmlDoc sursa, CGXmlDoc tinta)
        {
            var cheiTinta = CheiRegistrari(tinta);
            return (sursa.registrations ?? [])
                .Where(registration => !cheiTinta.Contains(PresetReader.RegistrationKey(registration)))
                .Where(registration => !EsteMutataInCladiri(registration, sursa, tinta))
                .Select(registration => DescriereCheie(PresetReader.RegistrationKey(registration)))
                .Distinct()
                .OrderBy(m => m)
                .ToList();
        }

        /// <summary>
        /// True only when every entity is a "Building", at least one of them resolves to a source
        /// building with a cadGenNo, and none of those numbers exist among the target's buildings.
        /// </summary>
        private static bool EsteMutataInCladiri(Registration registration, CGXmlDoc sursa, CGXmlDoc tinta)
        {
            var entitati = registration.registrationXEntities;
            if (entitati == null || entitati.Count == 0) return false;
            if (entitati.Any(entitate => entitate.type != "Building")) return false;

            var cladiriSursa = entitati
                .Select(entitate => sursa.buildings.FirstOrDefault(b => b.buildingId == entitate.reffrId))
                .Where(b => b != null && !string.IsNullOrWhiteSpace(b.cadGenNo))
                .Select(b => b.cadGenNo)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            if (cladiriSursa.Count == 0) return false;

            var cladiriTinta = tinta.buildings
                .Where(b => !string.IsNullOrWhiteSpace(b.cadGenNo))
                .Select(b => b.cadGenNo)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            return !cladiriSursa.Any(cladiriTinta.Contains);
        }

        private static string DescriereCheie(string cheie)
        {
            // Uses at most the first three '§'-separated components and drops blanks. For example,
            // "A§§C§D" takes "A", "" and "C", which gives "A.C".
            var componente = cheie.Split('§').Take(3).Where(m => !string.IsNullOrWhiteSpace(m)).ToList();
            if (componente.Count <= 0)
                return "(fara cheie)";

            return string.Join(".", componente);
        }

        private static string DescriereDoc(CGXmlDoc doc)
        {
            var ie = string.IsNullOrWhiteSpace(doc.IeEfectiv) ? "fara IE" : doc.IeEfectiv;
            // The source label checks electronicID before ieDesen, which is the opposite of the
            // precedence used in IdentificaGrup.
            var sursaIe = !string.IsNullOrWhiteSpace(doc.electronicID) ? "ElectronicID"
                : !string.IsNullOrWhiteSpace(doc.ieDesen) ? "IeDesen" : "-";
            var stare = doc.ActiveIeID ? "IE activ" : "IE inactiv";
            return $"(ID {doc.ID}, IE {ie} din {sursaIe}{Constanta.SeparatorLista}{stare}; dosar {doc.NrDosar ?? "-"}{Constanta.SeparatorLista}{doc.registrations?.Count ?? 0} inregistrari)";
        }

        private static HashSet<string> CheiRegistrari(CGXmlDoc doc)
        {
            // Null registrations give an empty set; keys compare with the default ordinal
            // comparer.
            return [.. (doc.registrations ?? []).Select(PresetReader.RegistrationKey)];
        }

        /// <summary>
        /// Applies only to IE groups with a known first part. Only electronicID is cleared on the
        /// other parts; ieDesen is left as it is.
        /// </summary>
        private static void PastreazaIePrimaParte(GrupParti grup)
        {
            if (grup.Tip != TipGrupParti.Ie) return;

            var prima = grup.PrimaParte;
            if (prima == null) return;

            foreach (var parte in grup.Parti.Where(m => m.ID != prima.ID))
                parte.electronicID = null;

            MessageManager.SendMessage($"IE {grup.Cheie} ramane doar pe prima parte.", Brushes.Orange);
        }

        /// <summary>
        /// Returns true when a first part is known. Otherwise it sends a red message and returns
        /// false. The wording depends on whether at most one member, or several, look like a first
        /// part.
        /// </summary>
        private static bool GrupImpartitComplet(GrupParti grup, IReadOnlyCollection<IdentificatorParte> partiAlteSectoare)
        {
            if (ArePrimaParte(grup, partiAlteSectoare)) return true;

            var perechileCurente = grup.Parti.Select(m => m.ID).OrderBy(id => id).ToList();
            var primaParteExpected = grup.Parti.Where(grup.EstePrimaParte).Select(m => m.ID).ToList();
            string mesaj;
            if (primaParteExpected.Count <= 1)
                mesaj = $"{grup.Descriere} pentru parti {string.Join(Constanta.SeparatorLista, perechileCurente)} " +
                    $"exact o parte cu {grup.Cheie} " +
                    (grup.Tip == TipGrupParti.Dosar ? $"- baza {grup.Cheie} " : "éste concordantă");
            else
                mesaj = $"{grup.Descriere} trebuie partea una gasita pentru {string.Join(Constanta.SeparatorLista, primaParteExpected)}";
            MessageManager.SendMessage(mesaj, Brushes.Red);
            return false;
        }

        private static void VerificaDosare(List<GrupParti> grupuri)
        {
            // Without an initialized CGDocManager there is no file list to compare against, so
            // nothing is reported.
            if (!CGDocManager.IsInitialized) return;

            // The file numbers in use are trimmed and compared ignoring case. Files listed but
            // unused are reported in orange; used files missing from the list are reported in red.
            var folosite = grupuri
                .SelectMany(g => g.Parti)
                .Select(m => m.NrDosar)
                .Where(nr => !string.IsNullOrWhiteSpace(nr))
                .Select(nr => nr.Trim())
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            var dosare = CGDocManager.Instance.xmlDosarList;

            var nefolosite = dosare.Keys
                .Where(nr => !folosite.Contains(nr))
                .OrderBy(nr => nr, StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (nefolosite.Count > 0)
                MessageManager.SendMessage("Dosare fara documente: " + string.Join(Constanta.SeparatorLista, nefolosite) + ".", Brushes.Orange);

            var necunoscute = folosite
                .Where(nr => !dosare.ContainsKey(nr))
                .OrderBy(nr => nr, StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (necunoscute.Count > 0)
                MessageManager.SendMessage("Dosare lipsa din lista de dosare: " + string.Join(Constanta.SeparatorLista, necunoscute) + ".", Brushes.Red);
        }
    }
}
