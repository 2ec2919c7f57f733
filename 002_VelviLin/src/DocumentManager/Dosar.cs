/*
 * Holds one request file's data as raw strings and reads the district's file list. That list is an
 * INI-like text with one [NrDosar] section per file and Camp=valoare lines. CitesteLista builds
 * the dictionary keyed by section name, and UpdateDosar merges changed fields into an existing
 * entry.
 */
namespace DocumentManager
{
    /// <summary>
    /// Dosarul unei cereri: actele (separate prin ';'), parcelele ("ARIE,CATEGORIE,INTRAVILAN;..."),
    /// ariile și restul datelor presetului.
    /// </summary>
    public class Dosar
    {
        public string NrDosar;
        public string Acte;
        public string Parcele;
        public string ArieLegala;
        public string AriePosesie;
        public string Observatii;
        public string AdresaSpecifica;
        public string IE;
        public string IEArea;

        /// <summary>Valorile null lasă câmpul neschimbat.</summary>
        public void UpdateDosar(string nr, string acte, string parcele, string arieLegala, string ariePosesie,
            string observatii, string adresaSpecifica, string ie, string ieArea)
        {
            // Only null keeps the old value; an empty string overwrites it with empty.
            NrDosar = nr ?? NrDosar;
            Acte = acte ?? Acte;
            Parcele = parcele ?? Parcele;
            ArieLegala = arieLegala ?? ArieLegala;
            AriePosesie = ariePosesie ?? AriePosesie;
            Observatii = observatii ?? Observatii;
            AdresaSpecifica = adresaSpecifica ?? AdresaSpecifica;
            IE = ie ?? IE;
            IEArea = ieArea ?? IEArea;
        }

        /// <summary>Fișierul listei de dosare, în folderul sectorului.</summary>
        public const string FisierLista = "TS336.ini";

        /// <summary>
        /// Lista de dosare, după număr: o secțiune [NrDosar] pe dosar, cu liniile Camp=valoare
        /// (Acte, Parcele, ArieLegala, AriePosesie, Observatii, AdresaSpecifica, IE, IEArea).
        /// Fișier absent: listă goală.
        /// </summary>
        public static Dictionary<string, Dosar> CitesteLista(string cale)
        {
            // Default comparer: file numbers are matched case-sensitively.
            var dosare = new Dictionary<string, Dosar>();
            if (!File.Exists(cale)) return dosare;
            Dosar dosar = null;
            // Lines are trimmed first, so indented headers and keys are still recognised.
            foreach (string linie in File.ReadAllLines(cale).Select(l => l.Trim()))
            {
                if (linie.StartsWith('[') && linie.EndsWith(']'))
                {
                    // "[ 123 ]" gives key "123". A repeated section starts a new Dosar that
                    // replaces the earlier one, so fields from the first occurrence are lost.
                    dosar = new Dosar { NrDosar = linie[1..^1].Trim() };
                    dosare[dosar.NrDosar] = dosar;
                    continue;
                }
                int egal = linie.IndexOf('=');
                // Skips lines before the first section, lines without '=', lines with an empty key
                // ("=x" has egal 0) and ';' comments.
                if (dosar == null || egal <= 0 || linie.StartsWith(';')) continue;
                // The value is everything after the first '=', so "Acte=a=b" gives "a=b".
                string v = linie[(egal + 1)..].Trim();
                // Keys match case-insensitively, and unknown keys are ignored. A repeated key in
                // one section keeps its last value.
                switch (linie[..egal].Trim().ToLowerInvariant())
                {
                    case "acte": dosar.Acte = v; break;
                    case "parcele": dosar.Parcele = v; break;
                    case "arielegala": dosar.ArieLegala = v; break;
                    case "arieposesie": dosar.AriePosesie = v; break;
                    case "observatii": dosar.Observatii = v; break;
                    case "adresaspecifica": dosar.AdresaSpecifica = v; break;
                    case "ie": dosar.IE = v; break;
                    case "iearea": dosar.IEArea = v; break;
                }
            }
            return dosare;
        }
    }
}
