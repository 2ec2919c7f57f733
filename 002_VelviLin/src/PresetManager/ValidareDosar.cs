/*
 * Checks dossier text fields and returns the message for the first problem found, or null when the
 * field passes. ProblemaSetActe walks the header left to right, relying on ActDosar to find and
 * split the persons and info fields, and stops at the first failure. The other methods check the
 * parcel list, the address and an area value, and each treats blank input as valid. Whether a
 * category or street type is valid is decided by the delegate the caller passes in.
 */
using System;
using baa;

namespace PresetManager
{
    /// <summary>
    /// Validarea antet-ului dosarului plus validarea parcelelor, adresei si ariilor.
    /// Întoarce mesajul de eroare (null = totul e in regula).
    /// </summary>
    public static class ValidareDosar
    {
        // Antetul: persoanele, apoi '.', apoi campurile info separate cu '/' si data la final.
        public static string? ProblemaSetActe(string setActe)
        {
            if (string.IsNullOrWhiteSpace(setActe))
                return cal.IV();

            int sfPers = ActDosar.SfarsitPersoane(setActe);
            // The '.' is searched only after the end of the persons. The message carries 1 when
            // that end is not found and 2 when the dot after it is missing.
            int sep = sfPers < 0 ? -1 : setActe.IndexOf('.', sfPers + 1);
            if (sep < 0)
                return cal.Iv() + (sfPers < 0 ? 1 : 2) + cal.az();

            string[] persoane = ActDosar.ImpartePersoane(setActe[..sfPers]);
            // p is the zero-based index of the first blank person.
            for (int p = 0; p < persoane.Length; p++)
                if (string.IsNullOrWhiteSpace(persoane[p]))
                    return cal.IW() + p + cal.az();

            string info = setActe[(sep + 1)..];
            // The last '/' splits off the date; everything before it goes to ActDosar for counting
            // and splitting.
            int topAm = info.LastIndexOf('/');
            if (topAm < 0) return cal.Iw();

            string dosarInfo = info[..topAm];
            if (ActDosar.CampuriInfo(dosarInfo) < 3) return cal.IX();
            var (nrOr, tip, nrAm) = ActDosar.ImparteInfo(dosarInfo);
            // For the two tip values cal.Hy() and cal.Fh(), blank fields are allowed. Otherwise
            // the message gives index 0, 1 or 2 of the first blank field.
            if (tip != cal.Hy() && tip != cal.Fh())
            {
                foreach (var gol in new[] { nrOr, tip, nrAm })
                    if (string.IsNullOrWhiteSpace(gol))
                        return cal.Ix() + Array.IndexOf(new[] { nrOr, tip, nrAm }, gol) + cal.IY();
            }

            string dataAm = info[(topAm + 1)..].Trim();
            if (string.IsNullOrWhiteSpace(dataAm))
                return cal.Iy();
            // The trimmed date must match the format from cal.FQ() exactly under the invariant
            // culture.
            if (!DateTime.TryParseExact(dataAm, cal.FQ(),
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out _))
            {
                return cal.IZ() + dataAm + cal.Gp();
            }

            return null;
        }

        /// <summary>Format general: "NR,CAT,INTRAV;...".</summary>
        public static string? ProblemaParcele(string parcele, Func<string, bool> categorieValida)
        {
            if (string.IsNullOrWhiteSpace(parcele))
                return null;

            // Dosarul de categorie: un singur camp, categoria.
            if (EsteDoarCategorie(parcele))
                return categorieValida(parcele.Trim()) ? null : cal.Iz();

            // Each ';' segment is split into at most three fields, so extra commas stay in the
            // third field and then fail the bool check. A trailing ';' leaves an empty segment
            // with one field, which is reported. Example: "12,X,true;13,X,false" passes when X is
            // a valid category.
            foreach (string p in parcele.Split(';'))
            {
                string[] parte = p.Split(new[] { ',' }, 3);
                if (parte.Length != 3)
                    return cal.iA() + parte.Length + cal.az();
                // The category is checked before the number and is passed trimmed.
                if (!categorieValida(parte[1].Trim()))
                    return cal.Iz();
                if (!int.TryParse(parte[0].Trim(), out _))
                    return cal.ia() + parte[0].Trim() + cal.Gp();
                if (!bool.TryParse(parte[2].Trim(), out _))
                    return cal.iB() + parte[2].Trim() + cal.Gp();
            }
            return null;
        }

        /// <summary>Format adresa: "TIP,DENUMIRE,NR" = 3 campuri.</summary>
        public static string? ProblemaAdresa(string adresa, Func<string, bool> tipArteraValid)
        {
            if (string.IsNullOrWhiteSpace(adresa))
                return null;

            // Only the field count and the first field are checked, and the first field is passed
            // untrimmed; the name and number are not validated.
            string[] parte = adresa.Split(new[] { ',' }, 3);
            if (parte.Length != 3)
                return cal.ib() + parte.Length + cal.az();
            if (!tipArteraValid(parte[0]))
                return cal.iC();
            return null;
        }

        /// <summary>Aria trebuie sa fie numar intreg.</summary>
        public static string? ProblemaArie(string arie, string numeCamp)
        {
            // Surrounding spaces are ignored, so " 250 " passes while "250.5" fails.
            if (string.IsNullOrWhiteSpace(arie) || int.TryParse(arie.Trim(), out _))
                return null;
            return numeCamp + cal.ic() + arie.Trim() + cal.Gp();
        }

        /// <summary>
        /// Dosarul de categorie are un singur camp: fara ';' si fara ','.
        /// </summary>
        public static bool EsteDoarCategorie(string parcele) =>
            parcele.Split(';').Length == 1 &&
            parcele.Split(',').Length == 1;
    }
}
