using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using VelviLin;
using VelviLin.Helpers;

namespace DocumentManager
{
    /// Fișierul parti_alte_sectoare.txt păstrează lista părților care aparțin altor sectoare.

    /// Pe disc fișierul stochează doar textele, identificatorii-parte (ex.P2_8_32) fiind
    /// derivați la încărcare; fișierul se rescrie la fiecare salvare.
    public static class PartiAlteSectoare
    {
        public const string NumeFisier = "parti_alte_sectoare.txt";

        /// Calea completă a fișierului; null dacă nu este configurată calea districtului
        public static string Cale
        {
            get
            {
                // Without a district path there is no file; Salveaza then does nothing and Incarca
                // returns an empty list.
                if (string.IsNullOrWhiteSpace(ConfigLoader.Config.districtPath)) return null;
                return Path.Combine(ConfigLoader.Config.districtPath,
                                    ConfigLoader.Config.values[AppPaths.cal.id()],
                                    NumeFisier);
            }
        }

        /// Rescrie fișierul cu lista dată. Liniile goale sunt eliminate; dacă lista este
        /// goală fișierul se șterge (nu există parti alte sectoare).
        public static void Salveaza(IEnumerable<string> texte)
        {
            string cale = Cale;
            if (cale == null) return;

            // Entries are trimmed after the blank check, so surrounding spaces never reach the
            // file.
            List<string> linii = texte
                .Where(d => !string.IsNullOrWhiteSpace(d))
                .Select(d => d.Trim())
                .ToList();

            // Whitespace-only entries never reach the file; an all-blank list removes the file
            // instead of leaving it empty, so loading later sees it as absent.
            if (linii.Count == 0)
            {
                if (File.Exists(cale)) File.Delete(cale);
                return;
            }

            // The district subfolder may not exist yet; creating it first keeps WriteAllLines from
            // failing with a missing-folder error.
            Directory.CreateDirectory(Path.GetDirectoryName(cale)!);
            File.WriteAllLines(cale, linii);
        }

        /// Lista identificatorilor-parte citiți din fișier. Fișier absent => listă goală;
        /// erorile de citire sunt raportate cu roșu.
        public static List<IdentificatorParte> Incarca()
        {
            string cale = Cale;
            if (cale == null || !File.Exists(cale)) return new List<IdentificatorParte>();

            try
            {
                return DinTexte(File.ReadAllLines(cale));
            }
            catch (IOException ex)
            {
                // Only IOException is caught here; the error is reported in red and an empty list
                // is returned, as if the file were absent.
                MessageManager.SendMessage(AppPaths.cal.ji() + ex.Message, Brushes.Red);
                return new List<IdentificatorParte>();
            }
        }

        /// Lista de identificatori-parte deduși din texte. Textele fără număr de parte
        /// sunt ignorate, iar duplicatele (aceeași bază, indiferent de majuscule, și
        /// același număr) apar o singură dată.
        public static List<IdentificatorParte> DinTexte(IEnumerable<string> texte)
        {
            HashSet<(string baza, int n)> semne = new HashSet<(string, int)>();
            List<IdentificatorParte> lista = new List<IdentificatorParte>();
            foreach (string text in texte)
            {
                IdentificatorParte ip = IdentificatorParte.Desparte(text);
                // Only texts with a part number count; the key upper-cases the base, so "p2_8 part
                // 3" and "P2_8 part 3" keep just the first one read, in file order.
                if (ip.NumarParte is int n && semne.Add((ip.Baza.ToUpperInvariant(), n)))
                    lista.Add(ip);
            }
            return lista;
        }
    }
}
