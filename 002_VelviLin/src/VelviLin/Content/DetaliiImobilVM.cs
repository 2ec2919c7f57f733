/*
 * Builds a read-only detail model for one ImobilIEVM from its import comparison. The constructor
 * copies the header texts and message lists, filters the entries, counts the hidden and error
 * entries, and joins the per-category counts into one summary string. It also wraps the land,
 * building and parcel sections. Every value is computed once in the constructor, and the remaining
 * properties derive from those values, so a different arataNeschimbate needs a new instance.
 */
using baa;
using PresetManager;
#nullable enable
namespace VelviLin.Content
{
    /// <summary>
    /// ViewModel read-only pentru panoul de detalii al unui <see cref="ImobilIEVM"/>. Rezuma comparatia
    /// inscrierilor si a sectiunilor (teren, cladiri, parcele) in proprietati legate de view.
    /// </summary>
    public sealed class DetaliiImobilVM
    {
        public DetaliiImobilVM(ImobilIEVM imobil, bool arataNeschimbate)
        {
            Imobil = imobil;
            ComparatieImportIE comparatie = imobil.Comparatie;

            Titlu = $"{cal.hC()}{imobil.Id}";
            Subtitlu = imobil.Subtitlu;
            // Problema is never null afterwards because a missing problem is replaced here, which
            // lets AreProblema read Length directly.
            Problema = comparatie.Problema ?? cal.v();
            Avertismente = comparatie.Avertismente;
            Informatii = comparatie.Informatii;
            NoteCladiri = comparatie.NoteCladiri;

            // An entry is kept if arataNeschimbate is true, or it changed, or it was added at
            // save, or it has errors. So only plain unchanged entries without errors can be
            // hidden.
            Inscrieri = comparatie.Inscrieri
                .Where(d => arataNeschimbate || d.Tip != PresetManager.TipSchimbare.Neschimbat || d.AdaugataLaSalvare || d.AreGreseliIe)
                .Select(d => new InscriereVM(d, arataNeschimbate, ModFisaInscriere.ImportIE)).ToList();

            // Counts exactly the entries the filter above hides when arataNeschimbate is false:
            // unchanged, not added at save, and without errors.
            int modificate = comparatie.Inscrieri.Count(d => d.Tip == PresetManager.TipSchimbare.Neschimbat && !d.AdaugataLaSalvare && !d.AreGreseliIe);
            // Unchanged entries with errors are counted separately; the filter always keeps them
            // visible.
            int greseli = comparatie.Inscrieri.Count(d => d.Tip == PresetManager.TipSchimbare.Neschimbat && !d.AdaugataLaSalvare && d.AreGreseliIe);
            // This is zero when arataNeschimbate is true. Example: with 10 entries of which 3 are
            // plain unchanged and the flag is false, 7 are shown and ascunse is 3.
            int ascunse = comparatie.Inscrieri.Count - Inscrieri.Count;
            // A count of 1 picks the singular text, and zero yields the same fallback used for
            // Problema.
            InscrieriAscunse = ascunse > 0 ? $"{ascunse} {ImobilIEVM.PluralInscrieri(ascunse)} {(ascunse == 1 ? cal.apj() : cal.apJ())}" : cal.v();

            // Each category with a non-zero count adds one piece, in this fixed order. If no
            // category applies, the summary uses a single fallback text.
            List<string> chestiiModificate = [];
            if (comparatie.InscrieriAdaugate > 0)
                chestiiModificate.Add($"{comparatie.InscrieriAdaugate}{cal.aPN()}");
            if (comparatie.InscrieriModificate > 0)
                chestiiModificate.Add($"{comparatie.InscrieriModificate} {(comparatie.InscrieriModificate == 1 ? cal.apk() : cal.apK())}{cal.apL()}");
            if (comparatie.InscrieriEliminate > 0)
                chestiiModificate.Add($"{comparatie.InscrieriEliminate}{cal.aPn()}");
            if (comparatie.InscrieriAdaugateLaSalvare > 0)
                chestiiModificate.Add($"{comparatie.InscrieriAdaugateLaSalvare} {(comparatie.InscrieriAdaugateLaSalvare == 1 ? cal.aMa() : cal.apl())}{cal.apM()}");
            if (comparatie.InscrieriIgnorate > 0)
                chestiiModificate.Add($"{comparatie.InscrieriIgnorate} {(comparatie.InscrieriIgnorate == 1 ? cal.apN() : cal.apm())}");
            if (greseli > 0)
                chestiiModificate.Add($"{greseli}{cal.apn()}");
            if (modificate > 0)
                chestiiModificate.Add($"{modificate}{cal.apO()}");
            RezumatInscrieri = chestiiModificate.Count > 0 ? string.Join(cal.gj(), chestiiModificate) : cal.apo();

            // Teren and Parcele stay null when the comparison lacks them, while Cladiri is always
            // a list, possibly empty.
            Teren = comparatie.Teren != null ? new SectiuneVM(comparatie.Teren, arataNeschimbate, ModFisaInscriere.ImportIE) : null;
            Cladiri = comparatie.Cladiri.Select(d => new SectiuneVM(d, arataNeschimbate, ModFisaInscriere.ImportIE)).ToList();
            Parcele = comparatie.Parcele != null ? new SectiuneVM(comparatie.Parcele, arataNeschimbate, ModFisaInscriere.ImportIE) : null;

            AreComparatie = comparatie.PoateFiImportat;
        }

        /// <summary>Imobilul sursa.</summary>
        public ImobilIEVM Imobil { get; }

        public string Titlu { get; }
        public string Subtitlu { get; }
        public string Problema { get; }
        public bool AreProblema => Problema.Length > 0;
        public IReadOnlyList<string> Avertismente { get; }
        public bool AreAvertismente => Avertismente.Count > 0;
        public IReadOnlyList<string> Informatii { get; }
        public bool AreInformatii => Informatii.Count > 0;
        public bool AreComparatie { get; }

        public IReadOnlyList<InscriereVM> Inscrieri { get; }
        public string RezumatInscrieri { get; }
        public string InscrieriAscunse { get; }
        public bool AreInscrieriAscunse => InscrieriAscunse.Length > 0;
        public SectiuneVM? Teren { get; }
        public IReadOnlyList<SectiuneVM> Cladiri { get; }
        /// <summary>
        /// This is also true when there are only building notes and no building sections.
        /// </summary>
        public bool AreCladiri => Cladiri.Count > 0 || NoteCladiri.Count > 0;
        public IReadOnlyList<string> NoteCladiri { get; }
        public SectiuneVM? Parcele { get; }
    }
}
