/*
 * Keeps groups of related sector folders consistent by giving each member folder its own XML file.
 * That file holds the group id, a version number, and the relative paths and labels of the other
 * members. Each public operation first reads the current state through Citeste, and most also go
 * through Sincronizeaza, which picks the highest-version copy among the current sector and its
 * reachable members and rewrites stale copies. Inrudeste, Scoate and Inlocuieste then build a new
 * member list and write it with a version one above the highest found, so the next synchronization
 * from any member prefers it. Write failures are collected in a RezultatGrup instead of being
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace VelviLin.Core.Sectoare
{
    /// <summary>
    /// Grup de sectoare inrudite. Fiecare sector pastreaza, in propriul folder,
    /// fisierul "sectoare_inrudite.xml": id-ul grupului, versiunea si caile relative ale celorlalti membri.
    /// </summary>
    public static class GrupSectoare
    {
        public const string NumeFisier = "sectoare_inrudite.xml";

        public static string CaleFisier(string folderSector) => Path.Combine(folderSector, NumeFisier);

        /// <summary>Informația din fișierul unui sector; null daca lipseste sau nu se parseaza.</summary>
        public static FisierGrup? Citeste(string folderSector)
        {
            string cale = CaleFisier(folderSector);
            // A sector without this file belongs to no group; every caller treats the null result
            // as "not grouped".
            if (!File.Exists(cale))
            {
                return null;
            }

            try
            {
                XElement el = XElement.Load(cale);
                // A missing or unparseable group attribute makes the whole file count as absent,
                // exactly like a missing file.
                if (!Guid.TryParse((string?)el.Attribute("grup"), out Guid idGrup))
                {
                    return null;
                }
                // The TryParse result is not checked, so a missing or non-numeric version leaves
                // versiune at 0.
                int.TryParse((string?)el.Attribute("versiune"),
                    System.Globalization.NumberStyles.Integer,
                    System.Globalization.CultureInfo.InvariantCulture, out int versiune);

                // Member paths are stored relative to this sector and resolved against its
                // absolute path; for example, base C:\s\a with cale ..\b gives C:\s\b.
                string baza = InfoSector.Normalizeaza(folderSector);
                var membri = new List<string>();
                var etichete = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (XElement m in el.Elements("membru"))
                {
                    string? rel = (string?)m.Attribute("cale");
                    if (string.IsNullOrWhiteSpace(rel))
                    {
                        continue;
                    }
                    string calea = InfoSector.Normalizeaza(Path.Combine(baza, rel));
                    // Entries that point back to this sector, or that repeat an earlier member
                    // after normalization and case-insensitive comparison, are dropped, so Membri
                    // keeps distinct other folders in file order.
                    if (InfoSector.AcelasiFolder(calea, baza) || membri.Any(e => InfoSector.AcelasiFolder(e, calea)))
                    {
                        continue;
                    }
                    membri.Add(calea);
                    // eticheta salvata la scriere; folosita cand sectorul nu mai poate fi citit
                    string? eticheta = (string?)m.Attribute("eticheta");
                    if (eticheta is { Length: > 0 })
                    {
                        // Labels are keyed by the resolved absolute path, which is the same key
                        // that Eticheta looks up after normalizing.
                        etichete[calea] = eticheta;
                    }
                }
                return new FisierGrup { Grup = idGrup, Versiune = versiune, Membri = membri, Etichete = etichete };
            }
            catch (Exception)
            {
                // Malformed XML and read errors also end up here, so they look the same as a
                // missing file to callers.
                return null;
            }
        }

        /// <summary>Membrii grupului, fara sectorul curent, dupa sincronizare. Vezi <see cref="Sincronizeaza"/>.</summary>
        public static List<string> Membri(string folderSector) => Sincronizeaza(folderSector).Membri;

        /// <summary>
        /// Aduce la zi fisierele grupului: alege fisierul cu versiunea cea mai mare dintre
        /// sectorul curent si membrii lui, il aplica sectorului curent si rescrie membrii ramasi in urma.
        /// </summary>
        public static RezultatGrup Sincronizeaza(string folderSector)
        {
            var rezultat = new RezultatGrup();
            string curent = InfoSector.Normalizeaza(folderSector);
            FisierGrup? propriu = Citeste(curent);
            if (propriu is null)
            {
                return rezultat; // nu e in grup
            }

            // fisierele membrilor care apartin aceluiasi grup sau il contin pe sectorul curent
            var toate = new List<(string Folder, FisierGrup Fisier)> { (curent, propriu) };
            // Only members whose folders still exist are read. A member file takes part if it has
            // the same group id, or if its Contine reports the current sector.
            foreach (string membru in propriu.Membri.Where(Directory.Exists))
            {
                FisierGrup? f = Citeste(membru);
                if (f is not null && (f.Grup == propriu.Grup || f.Contine(curent)))
                {
                    toate.Add((membru, f));
                }
            }

            // castiga versiunea cea mai mare; la egalitate, fisierul care contine sectorul curent, apoi cel propriu
            var castigator = toate.OrderByDescending(t => t.Fisier.Versiune)
                .ThenByDescending(t => t.Folder == curent || t.Fisier.Contine(curent))
                .ThenBy(t => t.Folder == curent ? 0 : 1)
                .First();
            // A winner always exists because toate starts with the current sector's own file.
            // Example: own version 3, member A version 5, and member B version 5 whose file
            // contains curent; B beats A on the second sort key.
            Guid idGrup = castigator.Fisier.Grup;
            int maxVer = castigator.Fisier.Versiune;
            List<string> deScris;

            // When the sector's own file wins, only members now in another group that no longer
            // list this sector are pruned. The own file is rewritten only if something was pruned.
            if (castigator.Folder == curent)
            {
                // membri care au trecut intre timp in alt grup
                var straini = propriu.Membri.Where(m => Directory.Exists(m) && Citeste(m) is { } g && g.Grup != propriu.Grup && !g.Contine(curent)).ToList();
                // deScris is the whole group including curent, and every write below leaves the
                // target folder out of its own list.
                deScris = propriu.Membri.Except(straini, StringComparer.OrdinalIgnoreCase)
                                        .Append(curent).ToList();
                if (straini.Count > 0)
                {
                    Scrie(curent, idGrup, maxVer, deScris.Where(m => !InfoSector.AcelasiFolder(m, curent)),
                              propriu.Etichete, rezultat);
                    rezultat.Mesaje.Add(baa.cal.aDg() + string.Join(baa.cal.aQ(), straini.Select(m => Eticheta(m, propriu.Etichete))) + baa.cal.az());
                }
            }
            else
            {
                // Otherwise the winner's view of the group is adopted: its listed members plus the
                // winner folder itself.
                deScris = new List<string>(castigator.Fisier.Membri) { castigator.Folder };
                if (!deScris.Any(m => InfoSector.AcelasiFolder(m, curent)))
                {
                    // sectorul curent a fost scos din grupul castigator
                    Scrie(curent, idGrup, maxVer, Array.Empty<string>(), propriu.Etichete, rezultat);
                    rezultat.Mesaje.Add(baa.cal.aDH() + Eticheta(castigator.Folder, propriu.Etichete) + baa.cal.aDh());
                    return rezultat;
                }
                // The current file takes the winner's labels; the sector's own labels still fill
                // gaps below through CombinaEtichete.
                Scrie(curent, idGrup, maxVer,
                    deScris.Where(m => !InfoSector.AcelasiFolder(m, curent)),
                    castigator.Fisier.Etichete, rezultat);
                rezultat.Mesaje.Add(baa.cal.aDI() + Eticheta(castigator.Folder, propriu.Etichete) + baa.cal.az());
            }

            // aduce la zi membrii cu versiune mai veche
            var etichete = CombinaEtichete(propriu.Etichete, castigator.Fisier.Etichete);
            foreach (string membru in deScris.Where(m => !InfoSector.AcelasiFolder(m, curent) &&
                                       Directory.Exists(m)))
            {
                FisierGrup? fis = Citeste(membru);
                // Only members whose file is missing, unreadable or older than maxVer are
                // rewritten. A member already at maxVer is left alone even if its list differs.
                if (fis is null || fis.Versiune < maxVer)
                {
                    Scrie(membru, idGrup, maxVer,
                      deScris.Where(m => !InfoSector.AcelasiFolder(m, membru)),
                      etichete, rezultat);
                    rezultat.Mesaje.Add(baa.cal.aDi() + Eticheta(membru, etichete) + baa.cal.az());
                }
            }
            // The result excludes the current sector, which is what Membri returns to callers.
            rezultat.Membri.AddRange(deScris.Where(m => !InfoSector.AcelasiFolder(m, curent)));
            return rezultat;
        }

        /// <summary>Adauga sectorul nou (cu tot grupul lui) in grupul sectorului curent.</summary>
        public static RezultatGrup Inrudeste(string folderCurent, string folderNou)
        {
            var rezultat = new RezultatGrup();
            string curent = InfoSector.Normalizeaza(folderCurent);
            string nou = InfoSector.Normalizeaza(folderNou);
            // Linking a sector to itself is refused, but the caller still receives the current
            // member list.
            if (InfoSector.AcelasiFolder(curent, nou))
            {
                rezultat.Erori.Add(baa.cal.aDJ());
                rezultat.Membri.AddRange(Membri(curent));
                return rezultat;
            }
            if (!InfoSector.EsteSector(nou))
            {
                rezultat.Erori.Add(nou + baa.cal.aDj());
                rezultat.Membri.AddRange(Membri(curent));
                return rezultat;
            }

            // Both sides are synchronized first, so the merge starts from each group's latest
            // state and stale copies are already repaired.
            RezultatGrup sincCurent = Sincronizeaza(curent);
            RezultatGrup sincNou = Sincronizeaza(nou);
            rezultat.Mesaje.AddRange(sincCurent.Mesaje.Concat(sincNou.Mesaje));

            // toti holds curent, then the current group's members, the new sector, and the new
            // sector's group, skipping folders already present.
            var toti = new List<string> { curent };
            foreach (string membru in sincCurent.Membri.Append(nou).Concat(sincNou.Membri))
            {
                if (!toti.Any(m => InfoSector.AcelasiFolder(m, membru)))
                {
                    toti.Add(membru);
                }
            }

            // A side counts as grouped only if synchronization left it with members. The current
            // group's id is preferred, then the new one's; otherwise a fresh id is made. Example:
            // if the current sector is alone and the new one is in group G, G is reused.
            FisierGrup? fisCurent = sincCurent.Membri.Count > 0 ? Citeste(curent) : null;
            FisierGrup? fisNou = sincNou.Membri.Count > 0 ? Citeste(nou) : null;
            Guid idGrup = fisCurent?.Grup ?? fisNou?.Grup ?? Guid.NewGuid();
            // VersiuneUrmatoare reads every member's file, so the written version exceeds all of
            // them and wins the next synchronization from any member.
            ScrieGrup(toti, idGrup, VersiuneUrmatoare(toti), rezultat);
            rezultat.Membri.AddRange(toti.Where(m => !InfoSector.AcelasiFolder(m, curent)));
            return rezultat;
        }

        /// <summary>Scoate un sector din grupul sectorului curent.</summary>
        public static RezultatGrup Scoate(string folderCurent, string folderScos)
        {
            var rezultat = new RezultatGrup();
            string curent = InfoSector.Normalizeaza(folderCurent);
            string scos = InfoSector.Normalizeaza(folderScos);
            RezultatGrup sinc = Sincronizeaza(curent);
            rezultat.Mesaje.AddRange(sinc.Mesaje);
            FisierGrup? propriu = Citeste(curent);
            // Removing a folder that is not a current member, or doing so when the current sector
            // has no group file, changes nothing and returns the synchronized list.
            if (propriu is null || !sinc.Membri.Any(m => InfoSector.AcelasiFolder(m, scos)))
            {
                rezultat.Membri.AddRange(sinc.Membri);
                return rezultat;
            }

            var toti = sinc.Membri.Append(curent).ToList();
            // The version is computed while the removed sector is still in the list, so its own
            // new file also outranks all old copies.
            int versiune = VersiuneUrmatoare(toti);
            var ramasi = toti.Where(m => !InfoSector.AcelasiFolder(m, scos)).ToList();
            ScrieGrup(ramasi, propriu.Grup, versiune, rezultat);
            if (Directory.Exists(scos))
            {
                // The removed sector keeps the group id and new version with an empty member list,
                // so synchronizing from it finds no other member.
                Scrie(scos, propriu.Grup, versiune, Array.Empty<string>(), propriu.Etichete, rezultat);
            }
            else
            {
                // A removed folder that no longer exists cannot be written, so only a message is
                // added.
                rezultat.Mesaje.Add(Eticheta(scos, propriu.Etichete) + baa.cal.aDK());
            }
            rezultat.Membri.AddRange(ramasi.Where(m => !InfoSector.AcelasiFolder(m, curent)));
            return rezultat;
        }

        /// <summary>Inlocuieste in grup un membru vechi cu un sector nou.</summary>
        public static RezultatGrup Inlocuieste(string folderCurent, string folderVechi, string folderNou)
        {
            var rezultat = new RezultatGrup();
            string curent = InfoSector.Normalizeaza(folderCurent);
            string vechi = InfoSector.Normalizeaza(folderVechi);
            string nou = InfoSector.Normalizeaza(folderNou);
            RezultatGrup sinc = Sincronizeaza(curent);
            rezultat.Mesaje.AddRange(sinc.Mesaje);
            FisierGrup? propriu = Citeste(curent);
            // Each check runs only if the earlier ones passed, so at most one error is recorded.
            if (propriu is null || !sinc.Membri.Any(m => InfoSector.AcelasiFolder(m, vechi)))
            {
                rezultat.Erori.Add(vechi + baa.cal.aDk());
            }
            else if (!InfoSector.EsteSector(nou))
            {
                rezultat.Erori.Add(nou + baa.cal.aDj());
            }
            else if (InfoSector.AcelasiFolder(nou, curent) || sinc.Membri.Any(m => InfoSector.AcelasiFolder(m, nou)))
            {
                rezultat.Erori.Add((InfoSector.Citeste(nou)?.Eticheta ?? nou) + baa.cal.aDL());
            }
            // propriu is re-checked so the code below can rely on it; if it is null, the first
            // branch has already added an error.
            if (rezultat.Erori.Count > 0 || propriu is null)
            {
                rezultat.Membri.AddRange(sinc.Membri);
                return rezultat;
            }

            // The old member is dropped and the new one appended. Unlike in Inrudeste, the new
            // sector's own group is not merged in, and the old folder's file is not rewritten
            // here.
            var toti = sinc.Membri.Where(m => !InfoSector.AcelasiFolder(m, vechi)).Append(nou).Append(curent).ToList();
            ScrieGrup(toti, propriu.Grup, VersiuneUrmatoare(toti), rezultat);
            rezultat.Membri.AddRange(toti.Where(m => !InfoSector.AcelasiFolder(m, curent)));
            return rezultat;
        }

        /// <summary>
        /// Writes the same id, version and member list to every existing member, each file leaving
        /// out its own folder. Labels are first gathered from all readable member files, with the
        /// first label seen for a path kept, so unreadable folders still get a name. Missing
        /// folders only produce a message.
        /// </summary>
        private static void ScrieGrup(List<string> membri, Guid idGrup, int versiune, RezultatGrup rezultat)
        {
            var etichete = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string membru in membri)
            {
                FisierGrup? fis = Citeste(membru);
                if (fis is not null)
                {
                    foreach (var (cale, eticheta) in fis.Etichete)
                    {
                        etichete.TryAdd(cale, eticheta);
                    }
                }
            }
            foreach (string membru in membri)
            {
                if (!Directory.Exists(membru))
                {
                    rezultat.Mesaje.Add(Eticheta(membru, etichete) + baa.cal.aDl());
                }
                else
                {
                    Scrie(membru, idGrup, versiune, membri.Where(m => !InfoSector.AcelasiFolder(m, membru)), etichete, rezultat);
                }
            }
        }

        /// <summary>
        /// Turns I/O and access failures from ScrieFisier into entries in rezultat.Erori; other
        /// exception types still propagate.
        /// </summary>
        private static void Scrie(string folder, Guid idGrup, int versiune, IEnumerable<string> membri, IReadOnlyDictionary<string, string> etichete, RezultatGrup rezultat)
        {
            try
            {
                ScrieFisier(folder, idGrup, versiune, membri, etichete);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                rezultat.Erori.Add(baa.cal.aDM() + Eticheta(folder, etichete) + baa.cal.aDm() + ex.Message);
            }
        }

        internal static void ScrieFisier(string folder, Guid idGrup, int versiune, IEnumerable<string> membri, IReadOnlyDictionary<string, string>? etichete = null)
        {
            string baza = InfoSector.Normalizeaza(folder);
            var radacina = new XElement(baa.cal.aDN(),
                new XAttribute("grup", idGrup.ToString()),
                new XAttribute("versiune", versiune.ToString(System.Globalization.CultureInfo.InvariantCulture)));
            // Members are normalized and de-duplicated case-insensitively, the folder itself is
            // skipped, and each is saved relative to the folder together with its current label.
            foreach (string membru in membri.Select(InfoSector.Normalizeaza).Distinct(StringComparer.OrdinalIgnoreCase)
                                            .Where(m => !InfoSector.AcelasiFolder(m, baza)))
            {
                radacina.Add(new XElement("membru",
                    new XAttribute("cale", Path.GetRelativePath(baza, membru)),
                    new XAttribute("eticheta", Eticheta(membru, etichete))));
            }
            string cale = CaleFisier(baza);
            // The document is first saved to a sibling temporary file and then moved over the
            // target with overwrite, so the target is replaced only after the new content is fully
            // saved.
            string temporar = cale + baa.cal.EU();
            new XDocument(new XDeclaration(baa.cal.FY(), baa.cal.Fy(), null), radacina).Save(temporar);
            File.Move(temporar, cale, true);
        }

        /// <summary>
        /// Missing or unreadable files are skipped, and with none readable the result is 1.
        /// Example: versions 2 and 5 plus a missing file give 6.
        /// </summary>
        private static int VersiuneUrmatoare(IEnumerable<string> membri) =>
            membri.Select(Citeste).Where(f => f is not null).Select(f => f!.Versiune).DefaultIfEmpty(0).Max() + 1;

        /// <summary>
        /// Prefers the live label from the folder's config.xml, then the label stored in the group
        /// file under the normalized path, then the plain folder name.
        /// </summary>
        public static string Eticheta(string folder, IReadOnlyDictionary<string, string>? etichete = null) =>
            InfoSector.Citeste(folder)?.Eticheta
            ?? (etichete is not null && etichete.TryGetValue(InfoSector.Normalizeaza(folder), out string? eticheta) ? eticheta : null)
            ?? Path.GetFileName(InfoSector.Normalizeaza(folder));

        /// <summary>
        /// Copies prima and then overwrites from aDoua, so for a shared path the second
        /// dictionary's label wins.
        /// </summary>
        private static Dictionary<string, string> CombinaEtichete(IReadOnlyDictionary<string, string> prima, IReadOnlyDictionary<string, string> aDoua)
        {
            var rezultat = new Dictionary<string, string>(prima, StringComparer.OrdinalIgnoreCase);
            foreach (var (cale, eticheta) in aDoua)
            {
                rezultat[cale] = eticheta;
            }
            return rezultat;
        }
    }
}
