/*
 * View models that turn PresetManager comparison results into ready-made strings, lists and flags
 * for a list of properties and a detail pane of entries, sections, fields and people. Each class
 * computes its display values once in its constructor from the comparison object it receives,
 * choosing wording by ModFisaInscriere mode and change type. ImobilIEVM is the only class with a
 * settable value, Bifat, and the only one that raises change notifications. InscriereVM builds its
 * PersoanaVM and CampVM children, and SectiuneVM builds CampVM rows, passing its own mode down so
 * child wording matches.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace VelviLin.Content
{
    /// <summary>O insignă (etichetă mică, colorată) de pe o linie din listă.</summary>
    public sealed class InsignaVM
    {
        /// <summary>
        /// Immutable text and type pair, so it never needs to raise change notifications.
        /// </summary>
        public InsignaVM(string text, TipInsigna tip) { Text = text; Tip = tip; }

        public string Text { get; }
        public TipInsigna Tip { get; }
    }

    /// <summary>
    /// Un imobil comparat cu IE, prezentat listei din stânga — câte o linie pentru fiecare. <c>Stare</c> spune <i>dacă</i>
    /// a ieșit ceva la iveală, iar insignele <i>ce</i>.
    /// </summary>
    public sealed class ImobilIEVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for Bifat. It starts false and is changed only through the Bifat setter,
        /// which keeps it false whenever PoateFiBifat is false.
        /// </summary>
        private bool _bifat;

        /// <summary>
        /// Insigne, Dosar, Subtitlu and TextCautare are captured here once, so later changes to
        /// comparatie.Doc are not reflected in them.
        /// </summary>
        public ImobilIEVM(PresetManager.ComparatieImportIE comparatie)
        {
            Comparatie = comparatie;
            Insigne    = ConstruiesteInsigne(comparatie);

            DocumentManager.CGXmlDoc doc = comparatie.Doc;
            // The piece number is appended only when a dossier number exists. For example, NrDosar
            // " 123 " with dosarPieceNR "4" gives "123 · 4", while a blank NrDosar drops the piece
            // number entirely and gives "".
            string dosar = string.IsNullOrWhiteSpace(doc.NrDosar) ? "" : doc.NrDosar.Trim();
            if (dosar.Length > 0 && !string.IsNullOrWhiteSpace(doc.dosarPieceNR))
                dosar += " · " + doc.dosarPieceNR.Trim();
            Dosar     = dosar;
            // With the dossier above the subtitle reads "IE " + Ie + " · 123 · 4"; without one it
            // is just "IE " + Ie.
            Subtitlu  = dosar.Length > 0
                ? "IE " + comparatie.Ie + " · " + dosar
                : "IE " + comparatie.Ie;
            // Toate într-un șir, ca aceeași căutare să poată potrivi atât ID-ul cât și numărul IE.
            TextCautare = $"{doc.ID} {comparatie.Ie} {dosar}".ToUpperInvariant();
        }

        public PresetManager.ComparatieImportIE Comparatie { get; }

        /// <summary>
        /// Unlike Subtitlu, Id and Titlu are read through Comparatie on every access.
        /// </summary>
        public int    Id       => Comparatie.Doc.ID;
        public string Titlu    => "ID " + Id;

        /// <summary>„IE … · nr. dosar" — numărul IE și, dacă există, numerele dosarului.</summary>
        public string Subtitlu { get; }

        /// <summary>„Nr. dosar · Nr. pieces dosar". Gol dacă nu au fost completate.</summary>
        public string Dosar { get; }

        /// <summary>Tot ce se caută — ID-ul, numărul IE și numerele dosarului, într-un singur șir.</summary>
        public string TextCautare { get; }

        /// <summary>
        /// Read live from the comparison, as PoateFiBifat is, not copied at construction.
        /// </summary>
        public PresetManager.StareComparatieIE Stare => Comparatie.Stare;

        /// <summary>Dacă apare în listă o căsuță de bifat — nu și dacă e bifat (aia spune <c>Bifat</c>).</summary>
        public bool PoateFiBifat => Comparatie.PoateFiImportat;

        public IReadOnlyList<InsignaVM> Insigne { get; }

        /// <summary>
        /// Any state other than the three listed, IeInactiv included, falls through to "IE
        /// inactiv".
        /// </summary>
        public string StareText
        {
            get
            {
                switch (Stare)
                {
                    case PresetManager.StareComparatieIE.Modificari: return "cu modificări";
                    case PresetManager.StareComparatieIE.FaraModificari: return "fără modificări";
                    case PresetManager.StareComparatieIE.Eroare: return "de verificat";
                    default: return "IE inactiv";
                }
            }
        }

        /// <summary>
        /// Imobilul se bifează pentru import — doar când <c>PoateFiBifat</c>; altfel valoarea rămâne false.
        /// </summary>
        public bool Bifat
        {
            get => _bifat;
            set
            {
                // The requested value is ANDed with PoateFiBifat, so setting true on an item that
                // cannot be imported leaves it false and, when it was already false, raises
                // nothing.
                bool nou = value && PoateFiBifat;
                // Both notifications are skipped when nothing changes, so a handler that sets
                // Bifat back to the same value does not loop.
                if (_bifat == nou) return;
                _bifat = nou;
                // PropertyChanged is raised before BifatSchimbat, so BifatSchimbat handlers
                // already see the new value.
                Notifica();
                BifatSchimbat?.Invoke(this);
            }
        }

        /// <summary>Notifică fereastra că s-a bifat/debifat.</summary>
        public event System.Action<ImobilIEVM> BifatSchimbat;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in "Bifat" when this is called from that setter.
        /// </summary>
        private void Notifica([CallerMemberName] string nume = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nume));

        /// <summary>O insignă pentru fiecare categorie de schimbare găsită la comparație.</summary>
        private static IReadOnlyList<InsignaVM> ConstruiesteInsigne(PresetManager.ComparatieImportIE c)
        {
            // Eroare and IeInactiv each return a single badge and skip the counters. Otherwise one
            // badge is added per non-zero counter, in this fixed order, and a comparison with
            // nothing to report yields an empty list. For example, 2 added entries and 1 ignored
            // one give "2 înscrieri noi" then "1 filă semnată".
            var insigne = new List<InsignaVM>();

            if (c.Stare == PresetManager.StareComparatieIE.Eroare)
            {
                insigne.Add(new InsignaVM("nu s-a putut verifica", TipInsigna.Eliminat));
                return insigne;
            }
            if (c.Stare == PresetManager.StareComparatieIE.IeInactiv)
            {
                insigne.Add(new InsignaVM("mai e un IE curent", TipInsigna.Info));
                return insigne;
            }

            if (c.InscrieriAdaugate   > 0) insigne.Add(new InsignaVM(TextAdaugate(c.InscrieriAdaugate), TipInsigna.Adaugat));
            if (c.InscrieriEliminate  > 0) insigne.Add(new InsignaVM(TextEliminate(c.InscrieriEliminate), TipInsigna.Eliminat));
            if (c.InscrieriModificate > 0) insigne.Add(new InsignaVM(PluralModificariInscriere(c.InscrieriModificate), TipInsigna.Modificat));
            if (c.InscrieriIgnorate   > 0) insigne.Add(new InsignaVM(c.InscrieriIgnorate == 1 ? "1 filă semnată" : $"{c.InscrieriIgnorate} file semnate", TipInsigna.Info));
            if (c.CampuriTerenModificate > 0) insigne.Add(new InsignaVM($"Teren: {c.CampuriTerenModificate} {PluralTeren(c.CampuriTerenModificate)} {(c.CampuriTerenModificate == 1 ? "modificată" : "modificate")}", TipInsigna.Modificat));
            if (c.CladiriModificate   > 0) insigne.Add(new InsignaVM(c.CladiriModificate == 1 ? "1 clădire schimbată" : $"{c.CladiriModificate} clădiri schimbate", TipInsigna.Modificat));
            // ParceleModificate only switches the badge on; its count is not shown.
            if (c.ParceleModificate   > 0) insigne.Add(new InsignaVM("plan schimbat", TipInsigna.Modificat));
            if (c.GreseliIeNenumarate > 0) insigne.Add(new InsignaVM(AreGreseli(c.GreseliIeNenumarate), TipInsigna.Info));
            // Avertismente and PartiImpreuna are dereferenced for Count, so they must not be null.
            if (c.Avertismente.Count  > 0) insigne.Add(new InsignaVM(c.Avertismente.Count == 1 ? "1 neclaritate" : $"{c.Avertismente.Count} neclarități", TipInsigna.Avertisment));
            if (c.PartiImpreuna.Count > 0) insigne.Add(new InsignaVM("aceleași partiuni", TipInsigna.Info));

            return insigne;
        }

        /// <summary>„1 greșeală apreciată ca identitate diferită" / „2 greșeli apreciate ca identități diferite".</summary>
        internal static string AreGreseli(int n) =>
            n == 1 ? "1 greșeală apreciată ca identitate diferită" : $"{n} greșeli apreciate ca identități diferite";

        /// <summary>
        /// Only exactly 1 takes the singular; 0 and every larger count take the plural.
        /// </summary>
        internal static string PluralInscrieri(int n) => n == 1 ? "înscriere" : "înscrieri";

        /// <summary>„2 înscrieri noi".</summary>
        internal static string TextAdaugate(int n) => $"{n} {PluralInscrieri(n)} noi";

        /// <summary>„2 înscrieri care lipsesc".</summary>
        internal static string TextEliminate(int n) => $"{n} {PluralInscrieri(n)} care lipsesc";

        /// <summary>„1 înscriere cu modificări" / „2 înscrieri cu modificări".</summary>
        internal static string PluralModificariInscriere(int n) => n == 1 ? "1 înscriere cu modificări" : $"{n} înscrieri cu modificări";

        /// <summary>„1 dată" / „2 date" — pentru insigna terenului.</summary>
        private static string PluralTeren(int n) => n == 1 ? "dată" : "date";
    }

    /// <summary>Un câmp comparat, pe un rând „înainte → acum".</summary>
    public sealed class CampVM
    {
        /// <summary>
        /// Placeholder substituted for empty values, so Acum and Dupa are never empty strings.
        /// </summary>
        private const string Gol = "(necompletat)";

        public CampVM(PresetManager.CampComparat camp, ModFisaInscriere mod = ModFisaInscriere.ImportIE)
        {
            Camp      = camp.Camp;
            Tip       = camp.Tip;
            // camp.Acum and camp.Dupa are read through Length, so neither may be null.
            Acum      = camp.Acum.Length > 0 ? camp.Acum : Gol;
            Dupa      = camp.Dupa.Length > 0 ? camp.Dupa : Gol;
            // Coloana de dinainte e goală la o inscripție nouă; cea de după, la una ștearsă — cea rămasă e ce rămâne în carte.
            Valoare   = camp.Tip == PresetManager.TipSchimbare.Eliminat ? Acum : Dupa;
            GresealaIe  = FormateazaGresealaIe(camp.GresealaIe, mod);
        }

        /// <summary>„→ IE, …" — sau <c>""</c> dacă nu e nimic de corectat.</summary>
        internal static string FormateazaGresealaIe(string mesaj, ModFisaInscriere mod)
        {
            // Null or whitespace gives "", which AreGreseaIe detects through Length.
            if (string.IsNullOrWhiteSpace(mesaj)) return "";
            // With mesaj "X", ImportIE yields "→ IE, X." and every other mode yields "→ IE, X (în
            // vederea unei reduceri).".
            if (mod != ModFisaInscriere.ImportIE) return "→ IE, " + mesaj + " (în vederea unei reduceri).";
            return "→ IE, " + mesaj + ".";
        }

        public string Camp { get; }
        public string Acum { get; }
        public string Dupa { get; }
        public string Valoare { get; }
        public PresetManager.TipSchimbare Tip { get; }

        /// <summary>„→ IE, Cont valabil. ... Autoritatea emitentă: ADEVERINȚĂ" — <c>""</c> dacă nu e nimic de corectat.</summary>
        public string GresealaIe { get; }

        public bool AreGreseaIe => GresealaIe.Length > 0;
    }

    /// <summary>O secțiune a comparației — titlul ei și rândurile cu câmpurile comparate.</summary>
    public sealed class SectiuneVM
    {
        public SectiuneVM(PresetManager.SectiuneComparata sectiune, bool arataNeschimbate, ModFisaInscriere mod = ModFisaInscriere.ImportIE)
        {
            Titlu      = sectiune.Titlu;
            Subtitlu   = sectiune.Subtitlu ?? "";
            Note       = sectiune.Note;

            // A field is kept if unchanged fields are requested, if it is context, if it changed,
            // or, in ImportIE only, if GresealaIe is not null. A whitespace GresealaIe keeps the
            // row, but CampVM then shows no error text for it.
            Randuri = sectiune.Campuri
                .Where(d => arataNeschimbate || d.Context || d.Tip != PresetManager.TipSchimbare.Neschimbat
                         || (mod == ModFisaInscriere.ImportIE && d.GresealaIe != null))
                .Select(d => new CampVM(d, mod))
                .ToList();

            // The change count comes from sectiune.Schimbari, not from the kept rows. Every hidden
            // field failed the filter, so it is unchanged and not context, which is why the label
            // calls them unchanged. For example, 10 fields with 3 kept gives "7 câmpuri
            // neschimbate".
            int schimbari   = sectiune.Schimbari;
            int ascunse     = sectiune.Campuri.Count - Randuri.Count;

            AreSchimbari = schimbari > 0;
            Rezumat      = schimbari == 0 ? "nimic schimbat"
                         : schimbari == 1 ? "o schimbare"
                         : $"{schimbari} schimbări";
            Ascunse      = ascunse <= 0 ? "" : $"{ascunse} {(ascunse == 1 ? "câmp neschimbat" : "câmpuri neschimbate")}";
        }

        public string Titlu { get; }
        public string Subtitlu { get; }
        public string Rezumat { get; }
        public bool AreSchimbari { get; }
        public IReadOnlyList<CampVM> Randuri { get; }
        public IReadOnlyList<string> Note { get; }
        public string Ascunse { get; }
        public bool AreAscunse => Ascunse.Length > 0;
        public bool AreRanduri => Randuri.Count > 0;
    }
    /// <summary>
    /// One person of an entry, with an optional change mark and an optional note about identity or
    /// CNP source.
    /// </summary>
    public sealed class PersoanaVM
    {
        public PersoanaVM(PresetManager.PersoanaComparata persoana, bool cuMarcaj, ModFisaInscriere mod = ModFisaInscriere.ImportIE)
        {
            Nume         = persoana.Nume;
            Cod          = persoana.Cod ?? "";
            Tip          = persoana.Tip;
            Decedat      = persoana.Decedat;

            // The note is chosen by priority: an IE identity error first, then a CNP present only
            // in the IE side, then one present only in the document, else "". The "only in"
            // wording has three variants: ImportIE, Grup, and all other modes. An empty CodIe is
            // shown as "—".
            GresealaIe = persoana.GresealaIe != null
                ? $"IE: CNP-ul din acest denumit » pus, la rescrierea în act, pe {(string.IsNullOrEmpty(persoana.CodIe) ? "—" : persoana.CodIe)}, care trimite la „{persoana.GresealaIe}”" + "."
                : persoana.CnpDoarInIe    ? (mod == ModFisaInscriere.ImportIE ? "Doar în Info extrem." : mod == ModFisaInscriere.Grup ? "Doar în ce e pe tastatură." : "Doar în fișierul de intrare.")
                : persoana.CnpDoarInDocument ? (mod == ModFisaInscriere.ImportIE ? "Doar în act/formular." : mod == ModFisaInscriere.Grup ? "Doar în templatul bazei de date." : "Doar în fișierul bazei de date.")
                : "";
            // Without cuMarcaj the mark is "". Any type other than Adaugat or Eliminat, Neschimbat
            // included, is labelled "modificată", and Grup uses plain words where other modes use
            // "+ IE" and "− IE".
            Marcaj = !cuMarcaj ? "" : (mod == ModFisaInscriere.Grup
                ? (persoana.Tip == PresetManager.TipSchimbare.Adaugat ? "nouă"
                : persoana.Tip == PresetManager.TipSchimbare.Eliminat ? "ștearsă"
                : "modificată")
                : (persoana.Tip == PresetManager.TipSchimbare.Adaugat ? "+ IE"
                : persoana.Tip == PresetManager.TipSchimbare.Eliminat ? "− IE"
                : "modificată"));
        }

        public string Nume { get; }
        public string Cod { get; }
        public string Marcaj { get; }
        public bool AreMarcaj => Marcaj.Length > 0;
        public PresetManager.TipSchimbare Tip { get; }
        public bool Decedat { get; }
        public string GresealaIe { get; }
        public bool AreGreseaIe => GresealaIe.Length > 0;
    }

    /// <summary>
    /// O înscriere prezentată zonei din dreapta: antetul ei (titlul, înscrierea CF, actul), persoanele, apoi câmpurile.
    /// </summary>
    public sealed class InscriereVM
    {
        public InscriereVM(PresetManager.InscriereComparata inscriere, bool arataNeschimbate, ModFisaInscriere mod = ModFisaInscriere.ImportIE, string stare = null)
        {
            Tip          = inscriere.Tip;
            // ImportIE always uses Titlu; other modes prefer TipSiDrept and fall back to Titlu
            // when it is empty.
            Titlu        = mod == ModFisaInscriere.ImportIE || inscriere.TipSiDrept.Length == 0 ? inscriere.Titlu : inscriere.TipSiDrept;
            // Only VerificareCuIe with a non-blank InscriereCf produces this line.
            LinieCf      = mod == ModFisaInscriere.VerificareCuIe && !string.IsNullOrWhiteSpace(inscriere.InscriereCf)
                           ? "în cartea funciară actuală " + inscriere.InscriereCf : "";
            Act          = inscriere.Act;
            // People are marked only inside a Modificat entry. In an added or removed entry the
            // entry itself carries the state.
            Persoane     = inscriere.Persoane.Select(d => new PersoanaVM(d, Tip == PresetManager.TipSchimbare.Modificat, mod)).ToList();
            DoarGreseliIe = mod != ModFisaInscriere.DoarDocument && Tip == PresetManager.TipSchimbare.Modificat && inscriere.AreGreseliIe;
            // Outside ImportIE, notes that also appear in NoteDespreImport are removed; ImportIE
            // keeps the list as given.
            Note         = mod == ModFisaInscriere.ImportIE ? inscriere.Note
                         : inscriere.Note.Where(d => !inscriere.NoteDespreImport.Contains(d)).ToList();
            AdaugataLaSalvare = inscriere.AdaugataLaSalvare;
            // DoarDocument entries and added, removed or ignored ones are shown whole, in one
            // column.
            EsteIntreaga = mod == ModFisaInscriere.DoarDocument || Tip is PresetManager.TipSchimbare.Adaugat or PresetManager.TipSchimbare.Eliminat or PresetManager.TipSchimbare.Ignorat;
            // The non-short-circuit | gives the same result as || for these bools. Whole entries
            // keep every field. Unlike SectiuneVM, there is no Context condition here.
            Campuri      = inscriere.Campuri
                .Where(d => EsteIntreaga | arataNeschimbate || d.Tip != PresetManager.TipSchimbare.Neschimbat
                         || (mod == ModFisaInscriere.ImportIE && d.GresealaIe != null))
                .Select(d => new CampVM(d, mod))
                .ToList();
            // An explicit stare wins. Otherwise the first match applies: DoarDocument, then Grup
            // wording by type, then AdaugataLaSalvare, then DoarGreseliIe, then the plain type.
            // For example, a Modificat ImportIE entry with only IE identity errors reads "doar
            // greșeli de identitate în IE", unless it is also AdaugataLaSalvare.
            Stare       = stare ?? (mod == ModFisaInscriere.DoarDocument ? "doar în document" :
                          mod == ModFisaInscriere.Grup    ? (Tip == PresetManager.TipSchimbare.Adaugat ? "se va adăuga pentru imobilele bifate" :
                                                             Tip == PresetManager.TipSchimbare.Eliminat ? "se va șterge din imobilele bifate" :
                                                             Tip == PresetManager.TipSchimbare.Modificat ? "cu modificări în imobilele bifate" : "fără modificări") :
                          AdaugataLaSalvare  ? "se va adăuga la salvare" :
                          DoarGreseliIe  ? (mod == ModFisaInscriere.ImportIE ? "doar greșeli de identitate în IE" : "se va atâta suspiciunea") :
                          Tip == PresetManager.TipSchimbare.Adaugat ? "nouă" : Tip == PresetManager.TipSchimbare.Eliminat ? "ștearsă" : Tip == PresetManager.TipSchimbare.Modificat ? "modificată" : "neschimbată");
        }

        public PresetManager.TipSchimbare Tip { get; }
        public string Stare { get; }

        /// <summary>Modificată, dar doar prin greșeli de identitate din IE.</summary>
        public bool DoarGreseliIe { get; }
        public bool AdaugataLaSalvare { get; }
        public string Titlu { get; }

        /// <summary>Rândul „în cartea funciară actuală D182" — sub titlu, în modul Verificarea cu IE. Gol dacă nu se știe.</summary>
        public string LinieCf { get; }
        public bool AreLinieCf => LinieCf.Length > 0;
        public string Act { get; }
        public IReadOnlyList<PersoanaVM> Persoane { get; }
        public IReadOnlyList<CampVM> Campuri { get; }
        public IReadOnlyList<string> Note { get; }

        /// <summary>Înscrierea adăugată/ștearsă/ignorată — afișată într-o singură coloană, fără „înainte → acum".</summary>
        public bool EsteIntreaga { get; }

        public bool ArePersoane => Persoane.Count > 0;
        /// <summary>
        /// At most one of these two is true, and both are false when there are no fields.
        /// </summary>
        public bool AreCampuriComparate => !EsteIntreaga && Campuri.Count > 0;
        public bool AreCampuriSimple => EsteIntreaga && Campuri.Count > 0;
    }
}
