/*
 * Holds the result of comparing an IE with a document, as sections, fields, persons and entries.
 * Each field normalizes its before and after values and derives its change type from them. A field
 * with a real difference can later be marked as an IE error, which turns it back to unchanged.
 * Sections and entries count changes and IE errors from their fields and persons.
 */
namespace PresetManager
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DxfClasses;

    public sealed class CampComparat
    {
        public CampComparat(string camp, string acum, string dupa, bool context = false)
        {
            Camp = camp;
            Acum = Normalizeaza(acum);
            Dupa = Normalizeaza(dupa);
            Context = context;
            // Values differing only in letter case or in whitespace runs count as unchanged.
            // Otherwise an empty current value means added, an empty new value means removed, and
            // anything else is modified.
            Tip = Cheie(Acum).Equals(Cheie(Dupa), StringComparison.Ordinal) ? TipSchimbare.Neschimbat : Acum.Length == 0 ? TipSchimbare.Adaugat : Dupa.Length == 0 ? TipSchimbare.Eliminat : TipSchimbare.Modificat;
        }

        public string Camp { get; }

        public string Acum { get; }

        public string Dupa { get; }

        public TipSchimbare Tip { get; private set; }

        public string GresealaIe { get; private set; }

        internal void MarcheazaGresealaIe(string greseala)
        {
            // Unchanged fields keep no error, so IE errors are only counted on fields that really
            // differed.
            if (Tip == TipSchimbare.Neschimbat)
            {
                return;
            }

            GresealaIe = greseala;
            // Resetting the type removes the field from Schimbari while keeping the error text.
            Tip = TipSchimbare.Neschimbat;
        }

        public bool Context { get; }

        /// <summary>
        /// Splitting on null separates on any whitespace and drops empty pieces, then rejoins with
        /// baa.cal.V(); a null value starts from baa.cal.v().
        /// </summary>
        private static string Normalizeaza(string valoare) => string.Join(baa.cal.V(), (valoare ?? baa.cal.v()).Split(null as char[], StringSplitOptions.RemoveEmptyEntries));
        private static string Cheie(string valoare) => valoare.ToUpperInvariant();
    }

    public sealed class SectiuneComparata
    {
        public SectiuneComparata(string titlu) => Titlu = titlu;
        public string Titlu { get; }
        public string Subtitlu { get; init; }
        public List<CampComparat> Campuri { get; } = new();
        public List<string> Note { get; } = new();
        public int Schimbari => Campuri.Count((c) => c.Tip != TipSchimbare.Neschimbat);
    }

    public sealed class PersoanaComparata
    {
        public PersoanaComparata(string nume, string cod, TipSchimbare tip)
        {
            Nume = nume;
            Cod = cod;
            Tip = tip;
        }

        public string Nume { get; }

        public string Cod { get; }

        public TipSchimbare Tip { get; }

        public bool Decedat { get; init; }

        public string GresealaIe { get; init; }

        public string CodIe { get; init; }

        public bool CnpDoarInIe { get; init; }

        public bool CnpDoarInDocument { get; init; }
    }

    public sealed class InscriereComparata
    {
        public InscriereComparata(TipSchimbare tip, string titlu, string act)
        {
            Tip = tip;
            Titlu = titlu;
            Act = act;
        }

        public TipSchimbare Tip { get; }

        public string Titlu { get; }

        public string Act { get; }

        public string InscriereCf { get; init; }

        public string TipSiDrept { get; init; } = baa.cal.v();

        public List<PersoanaComparata> Persoane { get; } = new();

        public List<CampComparat> Campuri { get; } = new();

        public List<string> Note { get; } = new();

        /// <summary>
        /// The ordinal set marks which entries of Note came from the import; a repeated note is
        /// added to Note again but stored once here.
        /// </summary>
        public HashSet<string> NoteDespreImport { get; } = new(StringComparer.Ordinal);

        public bool AdaugataLaSalvare { get; init; }

        public bool AreGreseliIe => Campuri.Any((c) => c.GresealaIe != null) || Persoane.Any((p) => p.GresealaIe != null);

        /// <summary>
        /// Counts fields and persons carrying an IE error, so it is non-zero exactly when
        /// AreGreseliIe is true.
        /// </summary>
        public int GreseliIe => Campuri.Count((c) => c.GresealaIe != null) + Persoane.Count((p) => p.GresealaIe != null);

        internal void AdaugaNotaDespreImport(string nota)
        {
            Note.Add(nota);
            NoteDespreImport.Add(nota);
        }
    }
}
