using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace RuleEngine;

    public static class SeturiReguli
    {
        public const string Extensie = ".rulexml";

        public const string FisierSetari = "setari-reguli.xml";

        /// <summary>
        /// Setul folosit de editorul încorporat în modulul de validare CGXML (modulul CgxmlAI).
        /// El nu depinde de setul instalat în sector: este o copie „plan" (plan-cg.rulexml) aflată
        /// lângă setul implicit de la server, pentru ca editorul să compileze și să salveze chiar
        /// fișierul evaluat de CGXML → editare + salvare direct valide acolo, fără copii duble.
        /// </summary>
        public const string SetEditorCgxml = "validareCgxml";

        /// <summary>Seturile care au apărut odată cu introducerea lor în aplicație. Cele care lipsesc
        /// dintr-o instalare mai veche sunt completate la pornire, ca să „apară din nou" — restul nu.</summary>
        public static readonly IReadOnlyList<string> PornitePeServer = new[] { SetEditorCgxml };

        // lista de seturi e citită de mai multe ori la fiecare afișare (combobox + meniul de import/export)
        static readonly object _blocare = new();

        /// <summary>
        /// Cache of the last preference file read, keyed by path and last write time; a change on
        /// disk gives a new timestamp and forces a fresh read.
        /// </summary>
        static (string cale, DateTime marcaj, Dictionary<string, bool> voi)? _setari;

        /// <summary>Lista seturilor: întâi cele de la server, apoi cele care există pe sector
        /// (în ordine alfabetică). <paramref name="server"/>
        /// este mapat Nume -> conținutul deja citit (null dacă fișierul nu s-a putut citi).
        /// <paramref name="detalii"/>=false sare peste extrageri și hash-uri scumpe — destul
        /// pentru combobox-ul principal, care nu are nevoie decât de nume, descriere și starea
        /// de activ. Fișierele se citesc oricum o singură dată (WPF nu poate lega direct
        /// XDocument), ca meniul de import/export să nu le mai citească încă o dată — citirea
        /// rulexml-urilor mari pe rețea era ceea ce făcea fereastra să stea blocată.</summary>
        public static List<SetReguli> Listeaza(
            string folderSector,
            IReadOnlyDictionary<string, System.Xml.Linq.XDocument?> server,
            bool detalii = true)
        {
            var preferinte = string.IsNullOrWhiteSpace(folderSector)
                ? new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase)
                : CitestePreferinte(folderSector);
            var rezultat = new List<SetReguli>();

            // Server entries whose content could not be read (null) are skipped, and the CGXML
            // editor's set is never listed; sets from PornitePeServer come first in their listed
            // order, then the rest alphabetically.
            foreach (var (nume, continut) in server
                         .Where(d => d.Value != null
                                     && !string.Equals(d.Key, SetEditorCgxml, StringComparison.OrdinalIgnoreCase))
                         .OrderBy(d => PozitiePornit(d.Key))
                         .ThenBy(d => d.Key, StringComparer.OrdinalIgnoreCase))
            {
                var pornitPeServer = PornitePeServer.Contains(nume, StringComparer.OrdinalIgnoreCase);
                rezultat.Add(new SetReguli
                {
                    Sursa = SursaSetReguli.Server,
                    Nume = nume,
                    Continut = continut!,
                    // seturile introduse noi (ex. validareCgxml) pornesc active și nu depind de sector
                    ActivImplicit = pornitPeServer,
                    Activ = preferinte.TryGetValue(SetReguli.Cheie(SursaSetReguli.Server, nume), out var vAct)
                        ? vAct : pornitPeServer,
                    Descriere = (string?)continut!.Root?.Attribute("descriere"),
                    NumarReguli = detalii ? FisierReguli.DinXml(continut!).NumarReguli : 0
                });
            }

            // A missing or blank sector folder is not an error: only the server sets are returned.
            if (string.IsNullOrWhiteSpace(folderSector) || !Directory.Exists(folderSector))
                return rezultat;

            foreach (var fisier in Directory.GetFiles(folderSector, "*" + Extensie, SearchOption.TopDirectoryOnly)
                         .Where(f => f.EndsWith(Extensie, StringComparison.OrdinalIgnoreCase))
                         .OrderBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase))
            {
                System.Xml.Linq.XDocument? doc = null;
                string? eroare = null;
                // A file that fails to load is still listed, with Continut null and the message in
                // EroareCitire, so the user can see and delete it; Plan leaves it out.
                try { doc = RuleEngineRunner.IncarcaDocument(fisier); }
                catch (Exception ex) { eroare = ex.Message; }

                var r = doc?.Root;
                var copieDupa = ((string?)r?.Attribute("copieDupa"))?.Trim();
                var amprenta = ((string?)r?.Attribute("amprentaSursa"))?.Trim();
                System.Xml.Linq.XDocument? original = null;
                if (!string.IsNullOrEmpty(copieDupa))
                    original = server.FirstOrDefault(d => string.Equals(d.Key, copieDupa, StringComparison.OrdinalIgnoreCase)).Value;

                rezultat.Add(new SetReguli
                {
                    Sursa = SursaSetReguli.Sector,
                    Nume = Path.GetFileNameWithoutExtension(fisier),
                    Cale = fisier,
                    Continut = doc,
                    EroareCitire = eroare,
                    ActivImplicit = true, // preferința de la sector o poate opri
                    Activ = !(preferinte.TryGetValue(SetReguli.Cheie(SursaSetReguli.Sector, Path.GetFileName(fisier)), out var vAct) && !vAct),
                    Descriere = (string?)r?.Attribute("descriere"),
                    CopieDupa = string.IsNullOrEmpty(copieDupa) ? null : copieDupa,
                    AmprentaSursa = amprenta,
                    CopiatLa = DateTime.TryParse((string?)r?.Attribute("copiatLa"),
                        System.Globalization.CultureInfo.InvariantCulture,
                        System.Globalization.DateTimeStyles.RoundtripKind, out var la)
                        ? la : null,
                    OriginalExista = original != null,
                    OriginalSchimbat = detalii && original != null
                        && !string.IsNullOrEmpty(amprenta)
                        && !string.Equals(Amprenta(original), amprenta, StringComparison.OrdinalIgnoreCase),
                    NumarReguli = detalii && doc != null ? FisierReguli.DinXml(doc).NumarReguli : 0
                });
            }

            return rezultat;
        }

        /// <summary>Poziția setului în <see cref="PornitePeServer"/>; cele care nu sunt acolo vin la final.</summary>
        static int PozitiePornit(string nume)
        {
            var i = PornitePeServer.ToList().FindIndex(n => string.Equals(n, nume, StringComparison.OrdinalIgnoreCase));
            // int.MaxValue sorts every set not in PornitePeServer after the listed ones.
            return i >= 0 ? i : int.MaxValue;
        }

        /// <summary>Ordinea în care pornesc reguli de la server, fiecare urmată de copiile ei de
        /// pe sector (copieDupa), apoi restul seturilor de pe sector; doar cele active. Reprezintă ce se
        /// execută cu adevărat, nu doar ce e în combobox.</summary>
        public static List<SetReguli> Plan(IReadOnlyList<SetReguli> seturi)
        {
            var sectorul = seturi.Where(s => s.Sursa == SursaSetReguli.Sector).ToList();
            var plan = new List<SetReguli>();
            // Tracks sector copies already placed after their server original, even inactive ones,
            // so the final pass does not add them a second time.
            var puseDejaInPlan = new HashSet<SetReguli>();
            foreach (var server in seturi.Where(s => s.Sursa == SursaSetReguli.Server))
            {
                if (server.Activ && server.Continut != null)
                    plan.Add(server);

                // A copy follows its original even when the original itself is inactive, so
                // switching the server set off does not move its copies to the end.
                foreach (var copie in sectorul.Where(s => string.Equals(s.CopieDupa, server.Nume, StringComparison.OrdinalIgnoreCase)))
                {
                    puseDejaInPlan.Add(copie);
                    if (copie.Activ && copie.Continut != null)
                        plan.Add(copie);
                }
            }

            // Remaining sector sets keep the order of the input list, which Listeaza sorts by file
            // name.
            plan.AddRange(sectorul.Where(s => !puseDejaInPlan.Contains(s) && s.Activ && s.Continut != null));
            return plan;
        }

        /// <summary>Amprenta definiției regulilor (Root fără atribute), independentă de
        /// formatare: textul format doar din spații se ignoră, iar comentariile se compară
        /// fără spațiile de la capete.</summary>
        public static string Amprenta(System.Xml.Linq.XDocument doc)
        {
            // Only the root's child nodes are hashed, under a root with no attributes, so
            // attributes such as copieDupa, amprentaSursa or descriere on the copy do not change
            // the fingerprint.
            var definita = new System.Xml.Linq.XElement(doc.Root?.Name ?? AliasFisierReguli.Definitie,
                doc.Root?.Nodes().Select(Inlaturapaie).Where(n => n != null));
            return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                Encoding.UTF8.GetBytes(definita.ToString(System.Xml.Linq.SaveOptions.DisableFormatting)))).ToLowerInvariant();
        }

        /// <summary>
        /// Whitespace-only text is dropped and comments trimmed at every depth, so reindenting a
        /// file keeps its fingerprint the same.
        /// </summary>
        internal static System.Xml.Linq.XNode? Inlaturapaie(System.Xml.Linq.XNode n) => n switch
        {
            System.Xml.Linq.XText t when string.IsNullOrWhiteSpace(t.Value) => null,
            System.Xml.Linq.XElement e => new System.Xml.Linq.XElement(e.Name, e.Attributes(),
                e.Nodes().Select(Inlaturapaie).Where(x => x != null)),
            System.Xml.Linq.XComment c => new System.Xml.Linq.XComment(c.Value.Trim()),
            _ => n
        };

        /// <summary>null = sectorul nu are o preferință salvată pentru această cheie.</summary>
        public static bool? StareInSector(string folderSector, string cheie)
        {
            if (string.IsNullOrWhiteSpace(folderSector))
                return null;
            return CitestePreferinte(folderSector).TryGetValue(cheie, out var activ) ? activ : null;
        }

        public static void SeteazaActiv(string folderSector, SetReguli set, bool activ)
        {
            var preferinte = CitestePreferinte(folderSector);

            // ce se potrivește cu implicitul nu se scrie în fișier
            if (activ == set.ActivImplicit)
                preferinte.Remove(set.Cheie());
            else
                preferinte[set.Cheie()] = activ;

            ScrieAtomic(folderSector, preferinte);
        }

        static Dictionary<string, bool> CitestePreferinte(string folderSector)
        {
            var cale = Path.Combine(folderSector, FisierSetari);
            lock (_blocare)
            {
                var marcaj = File.Exists(cale) ? File.GetLastWriteTimeUtc(cale) : DateTime.MinValue;
                // Callers get a copy, because SeteazaActiv, Redenumeste and Sterge edit the
                // returned dictionary before writing it back, and the cached one must not change
                // with it.
                if (_setari is { } c && c.cale.Equals(cale, StringComparison.OrdinalIgnoreCase) && c.marcaj == marcaj)
                    return new Dictionary<string, bool>(c.voi, StringComparer.OrdinalIgnoreCase);

                var rezultat = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
                if (File.Exists(cale))
                {
                    try
                    {
                        foreach (var e in System.Xml.Linq.XDocument.Load(cale).Root?.Elements("voi") ?? Enumerable.Empty<System.Xml.Linq.XElement>())
                        {
                            var cheie = ((string?)e.Attribute("set"))?.Trim();
                            // Entries with an empty key or an activ value that is not a boolean
                            // are ignored; a later duplicate key overwrites an earlier one.
                            if (!string.IsNullOrEmpty(cheie) && bool.TryParse((string?)e.Attribute("activ"), out var activ))
                                rezultat[cheie] = activ;
                        }
                    }
                    catch (Exception) { /* setările corupte nu blochează nimic */ }
                }

                _setari = (cale, marcaj, rezultat);
                return new Dictionary<string, bool>(rezultat, StringComparer.OrdinalIgnoreCase);
            }
        }

        static void ScrieAtomic(string folderSector, Dictionary<string, bool> preferinte)
        {
            var cale = Path.Combine(folderSector, FisierSetari);
            lock (_blocare)
            {
                // The cache is dropped before writing, so the next read goes to disk even if the
                // new file keeps the same write time.
                _setari = null;
                // An empty preference set means every set is at its default, so the file is
                // removed instead of writing an empty table.
                if (preferinte.Count == 0)
                {
                    if (File.Exists(cale)) File.Delete(cale);
                    return;
                }

                var doc = new System.Xml.Linq.XDocument(
                    new System.Xml.Linq.XDeclaration("1.0", "UTF-8", null),
                    new System.Xml.Linq.XComment(" Ce seturi de reguli pornesc la analiză: tabelul de mai jos aplică peste valorile implicite (trimise și gestionate de server). "),
                    new System.Xml.Linq.XElement("setari",
                        preferinte.OrderBy(p => p.Key, StringComparer.OrdinalIgnoreCase)
                            .Select(p => new System.Xml.Linq.XElement("voi",
                                new System.Xml.Linq.XAttribute("set", p.Key),
                                new System.Xml.Linq.XAttribute("activ", p.Value ? "true" : "false")))));

                // rename atomic: citirile concurente văd fie fișierul vechi, fie cel complet (fără
                // scrieri parțiale care ar pica aplicarea listei de reguli)
                var temp = cale + ".tmp";
                doc.Save(temp);
                // Writing to a sibling .tmp and moving it over the target means a reader sees
                // either the old file or the complete new one.
                File.Move(temp, cale, overwrite: true);
            }
        }

        /// <summary>Problema la numele ales (gol, caractere de sistem, exists deja…), null dacă e în regulă.</summary>
        public static string? ProblemaNume(string folderSector, string nume, string? caleExceptata = null)
        {
            nume = (nume ?? "").Trim();
            if (nume.Length == 0) return "Numele setului nu poate fi gol.";
            if (nume.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return "Numele conține caractere care nu sunt permise într-un nume de fișier Windows.";
            // Checked after trimming, so trailing spaces cannot hide a final dot.
            if (nume.EndsWith('.'))
                return "Numele nu se poate termina cu un punct — Windows îl taie la salvare.";
            if (nume.Length > 100)
                return "Numele e prea lung — păstrează-l sub 100 de caractere.";

            var cale = CaleFisier(folderSector, nume);
            // When renaming, the set's own current file is excluded, so a name that differs only
            // in letter case is accepted.
            if (File.Exists(cale) && !string.Equals(
                    Path.GetFullPath(cale), caleExceptata is null ? null : Path.GetFullPath(caleExceptata),
                    StringComparison.OrdinalIgnoreCase))
                return $"Există deja un set „{nume}\" pe acest sector.";

            return null;
        }

        public static string CaleFisier(string folderSector, string nume)
            => Path.Combine(folderSector, nume.Trim() + Extensie);

        /// <summary>Înlocuiește caracterele neadecvate ca nume de fișier Windows cu
        /// „_", apoi dacă fișierul cu numele ales există deja pe sector, returns
        /// baza cu sufixul „-2", „-3"... primul liber. Pentru importul bulk
        /// dintr-un director — zeci de fișiere o dată nu se potolesc adăugând nume
        /// la rând dintr-un dialog Opțiuni.</summary>
        public static string NumeLiber(string folderSector, string numeDorit)
        {
            // A null name becomes "set", and every invalid character becomes "_", so "a/b" gives
            // "a_b"; if a_b.rulexml exists the result is "a_b-2", then "a_b-3", until a free name
            // is found.
            var baza = string.Concat((numeDorit ?? "set").Trim()
                .Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            // A name made only of spaces trims to empty and also falls back to "set".
            if (baza.Length == 0) baza = "set";
            if (!File.Exists(CaleFisier(folderSector, baza))) return baza;

            for (var n = 2; ; n++)
            {
                var nume = $"{baza}-{n}";
                if (!File.Exists(CaleFisier(folderSector, nume))) return nume;
            }
        }

        /// <summary>Creează un set dintr-o definiție deja construită (grilă nouă, import din fișier).</summary>
        public static string Creeaza(string folderSector, string nume, FisierReguli continut)
        {
            // Validation runs before any write, so an invalid or taken name leaves the sector
            // folder unchanged.
            var problema = ProblemaNume(folderSector, nume);
            if (problema != null)
                throw new InvalidOperationException(problema);

            var cale = CaleFisier(folderSector, nume);
            continut.Salveaza(cale);
            // The runner's cache is cleared after each change to the folder so the next run loads
            // the current set of files.
            RuleEngineRunner.ClearCache();
            return cale;
        }

        /// <summary>Noua copie poartă amprenta conținutului original, ca să poată fi recunoscută
        /// dacă ulterior sursa de la server e actualizată. Descrierea se ia de la copie dacă e
        /// completată — de la server rămân doar regulile.</summary>
        public static string CopiazaDinServer(string folderSector, SetReguli original,
            string numeCopie, string descriere, bool opresteOriginalul)
        {
            if (original.Sursa != SursaSetReguli.Server || original.Continut == null)
                throw new InvalidOperationException("Doar seturile de la server pot fi copiate pe sector.");

            var fisier = FisierReguli.DinXml(original.Continut);
            fisier.CopieDupa = original.Nume;
            // The fingerprint is taken from the server content at copy time; Listeaza compares it
            // later to flag OriginalSchimbat.
            fisier.AmprentaSursa = Amprenta(original.Continut);
            fisier.CopiatLa = DateTime.Now;
            fisier.Descriere = string.IsNullOrWhiteSpace(descriere) ? fisier.Descriere : descriere.Trim();

            var cale = Creeaza(folderSector, numeCopie, fisier);
            // The original is only switched off if it was active, so no needless preference is
            // written.
            if (opresteOriginalul && original.Activ)
                SeteazaActiv(folderSector, original, false);
            return cale;
        }

        public static string Redenumeste(string folderSector, SetReguli set, string numeNou)
        {
            if (set.Sursa != SursaSetReguli.Sector || set.Cale == null)
                throw new InvalidOperationException("Doar seturile de pe sector se pot redenumi.");

            var problema = ProblemaNume(folderSector, numeNou, set.Cale);
            if (problema != null)
                throw new InvalidOperationException(problema);

            var cale = CaleFisier(folderSector, numeNou);
            // The comparison is ordinal: a path that differs only in case is not equal here and
            // goes on to File.Move.
            if (string.Equals(cale, set.Cale, StringComparison.Ordinal))
                return cale; // doar altă casing: pe Windows nu e de făcut nimic

            File.Move(set.Cale, cale);
            // The stored preference moves to the new file name so an explicitly disabled set stays
            // disabled after rename.
            var preferinte = CitestePreferinte(folderSector);
            if (preferinte.Remove(set.Cheie(), out var valoare))
            {
                preferinte[SetReguli.Cheie(SursaSetReguli.Sector, Path.GetFileName(cale))] = valoare;
                ScrieAtomic(folderSector, preferinte);
            }

            RuleEngineRunner.ClearCache();
            return cale;
        }

        public static void Sterge(string folderSector, SetReguli set)
        {
            if (set.Sursa != SursaSetReguli.Sector || set.Cale == null)
                throw new InvalidOperationException("Doar seturile de pe sector se pot șterge.");

            // The file is sent to the Recycle Bin before the preference is removed; if that
            // throws, the preference stays.
            RecycleBin.TrimiteLaCos(set.Cale);

            var preferinte = CitestePreferinte(folderSector);
            if (preferinte.Remove(set.Cheie()))
                ScrieAtomic(folderSector, preferinte);

            RuleEngineRunner.ClearCache();
        }

        /// <summary>Trimite la coș — SHFileOperation fără confirmare, cu Undo.</summary>
        static class RecycleBin
        {
            const uint FO_DELETE = 0x0003;
            const ushort FOF_SILENT = 0x0004;
            const ushort FOF_NOCONFIRMATION = 0x0010;
            const ushort FOF_ALLOWUNDO = 0x0040;
            const ushort FOF_NOERRORUI = 0x0400;

            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            struct SHFILEOPSTRUCT
            {
                public IntPtr hwnd;
                public uint wFunc;
                public string pFrom;
                public string? pTo;
                public ushort fFlags;
                [MarshalAs(UnmanagedType.Bool)] public bool fAnyOperationsAborted;
                public IntPtr hNameMappings;
                public string? lpszProgressTitle;
            }

            [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
            static extern int SHFileOperation(ref SHFILEOPSTRUCT p);

            public static void TrimiteLaCos(string cale)
            {
                var op = new SHFILEOPSTRUCT
                {
                    wFunc = FO_DELETE,
                    pFrom = Path.GetFullPath(cale) + "\0",
                    fFlags = FOF_ALLOWUNDO | FOF_NOCONFIRMATION | FOF_SILENT | FOF_NOERRORUI
                };
                var r = SHFileOperation(ref op);
                // A zero return code alone is not trusted: an aborted operation or a file still on
                // disk is also treated as failure, so callers never drop the set's preference
                // while the file remains.
                if (r != 0 || op.fAnyOperationsAborted || File.Exists(cale))
                    throw new IOException($"Fișierul nu a putut fi trimis la coș (cod {r}).");
            }
        }

        public static string Importa(string folderSector, string caleSursa, string nume)
        {
            // The source file is loaded and re-saved through FisierReguli, so the imported copy is
            // written in its format and name rules apply as for a new set.
            var fisier = FisierReguli.Incarca(caleSursa);
            return Creeaza(folderSector, nume, fisier);
        }
    }
