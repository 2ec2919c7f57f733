/*
 * Fills in missing postal codes on addresses. CodPostal first calls CodDinSursa, which picks a
 * config default code when the address's Sirsup or Siruta matches configured values. It then calls
 * CautaCod, which looks the address up in the loaded zip code table and falls back to that
 * default. If all of that yields nothing, the address keeps its own code, or gets baa.cal.gC()
 * when it has none.
 */
namespace A
{
    using System.Collections.Generic;
    using DxfClasses;

    internal static class Address_
    {
        public const string CodNecunoscut = "999999";

        public static bool FaraCod(Address adresa) => adresa != null && string.IsNullOrWhiteSpace(adresa.Zipcode);

        public static string CautaCod(Address adresa, IReadOnlyDictionary<string, string> coduri, string codImplicit = null)
        {
            if (adresa == null)
            {
                return null;
            }

            // Siruta is tried before Sirsup, and the first non-blank mapping wins; a Sirsup match
            // is used only when Siruta is blank, unmapped or mapped to a blank code.
            foreach (string siruta in new[] { adresa.Siruta, adresa.Sirsup })
            {
                if (!string.IsNullOrWhiteSpace(siruta) && coduri.TryGetValue(siruta.Trim(), out string cod) && !string.IsNullOrWhiteSpace(cod))
                {
                    return cod;
                }
            }

            // A blank default is turned into null so that CodPostal can tell that no code was
            // found.
            return string.IsNullOrWhiteSpace(codImplicit) ? null : codImplicit;
        }

        public static string CodDinSursa(Address adresa)
        {
            string codImplicit = null;
            if (adresa != null && ConfigLoader.Config.values.TryGetValue(baa.cal.Fa(), out string codConfig) && !string.IsNullOrWhiteSpace(codConfig))
            {
                // && binds tighter than ||, so either the Sirsup match or the Siruta match alone
                // is enough; the default is only considered when the configured code is non-blank.
                if (adresa.Sirsup != null && adresa.Sirsup == ConfigLoader.Config.values.GetValueOrDefault(baa.cal.CC()) || adresa.Siruta != null && adresa.Siruta == ConfigLoader.Config.values.GetValueOrDefault(baa.cal.CD()))
                {
                    codImplicit = codConfig;
                }
            }

            return CautaCod(adresa, ConfigLoader.DataLoader.Instance.ZipCodes, codImplicit);
        }

        public static bool CompleteazaCod(Person persoana)
        {
            // Only identified persons whose address has a blank zip code are changed; false means
            // the address was left untouched.
            if (persoana == null || !persoana.Identified || !FaraCod(persoana.Address))
            {
                return false;
            }

            persoana.Address.Zipcode = CodPostal(persoana.Address);
            return true;
        }

        public static string CodPostal(Address adresa)
        {
            string cod = CodDinSursa(adresa);
            if (cod == null)
            {
                // When no code was found but the address already has one, that code is kept
                // instead of being overwritten.
                if (!FaraCod(adresa))
                {
                    return adresa?.Zipcode;
                }

                cod = baa.cal.gC();
            }

            return cod;
        }
    }
}
