/*
 * Converts a Document to and from CGXML elements. The field-to-element map is built by reflection
 * once per type and cached, so Element and Citeste treat every entity alike; Scrie and Citeste add
 * the links by hand. Scrie numbers every id afresh on each call, writes addresses first and groups
 * the rest by element name. Citeste rebuilds the object graph by looking those ids up, so ids only
 * need to agree within one file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace DxfClasses
{
    /// <summary>
    /// Citirea și scrierea formatului CGXML: Address, Land, Parcel, Building, Points, Deed,
    /// Person, Registration, RegistrationXEntity. Id-urile de legătură se generează la scriere și
    /// se rezolvă la citire. Câmpul X se scrie în elementul X cu litere mari.
    /// </summary>
    public static class FormatCgxml
    {
        public const string TipTeren = "LAND";
        /// <summary>
        /// The same element name identifies a Person and links it from a registration. On reading,
        /// links with this name fill Persons instead of registrationXEntities.
        /// </summary>
        private const string Persoana = "PERSONID";

        // Numele din fișier care nu sunt numele câmpului cu litere mari.
        private static readonly Dictionary<string, string> Redenumite = new()
        {
            ["Area"] = "MEASUREDAREA",
            ["useCat"] = "USECATEGORY",
        };

        // Câmpuri fără corespondent în fișier.
        private static readonly HashSet<string> Omise = new() { nameof(Registration.NotesDinIE) };

        private static readonly Dictionary<Type, Dictionary<string, MemberInfo>> _campuri = new();

        private static Dictionary<string, MemberInfo> Campuri(Type tip)
        {
            lock (_campuri)
            {
                if (_campuri.TryGetValue(tip, out var c)) return c;
                // Case-insensitive keys let reading match element names in any case. Two members
                // whose names differ only by case would share one key, and the later one would
                // win.
                c = new Dictionary<string, MemberInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (var m in tip.GetMembers(BindingFlags.Instance | BindingFlags.Public))
                {
                    Type t = (m as FieldInfo)?.FieldType ?? ((m as PropertyInfo)?.CanWrite == true ? ((PropertyInfo)m).PropertyType : null);
                    // && binds tighter than ||, so a member is skipped when its type is none of
                    // string, int and bool, or when its name is in Omise. Lists, Address, Deed and
                    // double members therefore never get an element. Example: Area maps to
                    // MEASUREDAREA and landId to LANDID.
                    if (t != typeof(string) && t != typeof(int) && t != typeof(bool) || Omise.Contains(m.Name)) continue;
                    c[Redenumite.GetValueOrDefault(m.Name) ?? m.Name.ToUpperInvariant()] = m;
                }
                return _campuri[tip] = c;
            }
        }

        private static XElement Element(string nume, object entitate, params object[] legaturi)
        {
            var el = new XElement(nume, legaturi);
            foreach (var (xml, m) in Campuri(entitate.GetType()))
            {
                object v = m is FieldInfo f ? f.GetValue(entitate) : ((PropertyInfo)m).GetValue(entitate);
                // A null string writes no element at all, so on reading that field keeps its
                // default.
                if (v == null) continue;
                el.Add(new XElement(xml, v is bool b ? (b ? "true" : "false") : Convert.ToString(v, CultureInfo.InvariantCulture)));
            }
            return el;
        }

        private static T Citeste<T>(XElement el, T entitate)
        {
            var campuri = Campuri(entitate.GetType());
            foreach (var c in el.Elements())
            {
                // Elements without a mapped member, such as links, are ignored here. Members
                // absent from the element keep the value the entity already had.
                if (!campuri.TryGetValue(c.Name.LocalName, out var m)) continue;
                Type t = m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
                // Strings are taken untrimmed. An int that is not a plain integer is read as a
                // decimal and rounded to even: "12,6" gives 13, "12.5" gives 12, and non-numeric
                // text gives 0. A bool is true only for 1, Da, or true in any casing; Nu or
                // anything else gives false.
                object v = t == typeof(string) ? c.Value
                    : t == typeof(int) ? (int.TryParse(c.Value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int i) ? i : (int)Math.Round(Zecimal(c.Value)))
                    : c.Value.Trim() is "1" or "Da" || bool.TryParse(c.Value.Trim(), out bool b) && b;
                if (m is FieldInfo fi) fi.SetValue(entitate, v);
                else ((PropertyInfo)m).SetValue(entitate, v);
            }
            return entitate;
        }

        /// <summary>
        /// Commas become dots, so "3,5" gives 3.5. Null, or text that still fails to parse such as
        /// "1.234,5", gives 0.
        /// </summary>
        private static double Zecimal(string s) =>
            double.TryParse(s?.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;

        /// <summary>
        /// A missing or non-integer id element reads as 0, which callers treat as no link.
        /// </summary>
        private static int Id(XElement el, string nume) => int.TryParse((string)el.Element(nume), out int i) ? i : 0;

        /// <summary>Scrie documentul în <paramref name="radacina"/> (rădăcina CGXML sau nodul din baza de date).</summary>
        public static XElement Scrie(Document doc, XElement radacina, string appDate = null)
        {
            var adrese = new Dictionary<Address, int>(ReferenceEqualityComparer.Instance);
            var acte = new Dictionary<Deed, int>(ReferenceEqualityComparer.Instance);
            var persoane = new Dictionary<Person, int>(ReferenceEqualityComparer.Instance);
            // Ids are assigned from 1 in first-seen order and shared by land and person addresses.
            // 0 means no address, so no ADDRESSID is written.
            int IdAdresa(Address a) => a == null ? 0 : adrese.TryGetValue(a, out int i) ? i : adrese[a] = adrese.Count + 1;

            var land = doc.land ?? new Land();
            var fisier = new XElement("FileDescription");
            if (appDate != null) fisier.Add(new XElement("APPDATE", appDate));
            var continut = new List<XElement> { fisier };

            var teren = Element("Land", land);
            if (IdAdresa(land.address) is int ia and > 0) teren.Add(new XElement("ADDRESSID", ia));
            if (doc.electronicID != null) teren.Add(new XElement("E2IDENTIFIER", doc.electronicID));
            continut.Add(teren);
            // Land points carry only LANDID. The missing BUILDINGID is what makes Citeste assign
            // them back to the land.
            continut.AddRange(Puncte(land.Vertices, new XElement("LANDID", land.landId)));

            int nr = 0;
            foreach (var p in doc.parcels ?? new())
                continut.Add(Element("Parcel", p, new XElement("PARCELID", ++nr), new XElement("LANDID", land.landId)));

            // Trace: buildingIds 0, 5, 5 become 1, 5, 6. The 0 is bumped to 1, and the second 5 is
            // already in the set, so it becomes 6.
            var idCladiri = new HashSet<int>();
            foreach (var c in doc.buildings ?? new())
            {
                // Id-ul clădirii leagă punctele ei; unul lipsă sau repetat se generează.
                int id = c.buildingId;
                while (id == 0 || !idCladiri.Add(id)) id++;
                var cladire = Element("Building", c, new XElement("LANDID", land.landId));
                // Element already wrote the field's BUILDINGID. This replaces it with the
                // generated id so the building and its points agree.
                cladire.SetElementValue("BUILDINGID", id);
                continut.Add(cladire);
                continut.AddRange(Puncte(c.Vertices, new XElement("LANDID", land.landId), new XElement("BUILDINGID", id)));
            }

            nr = 0;
            var legaturi = new List<XElement>();
            foreach (var r in doc.registrations ?? new())
            {
                int idR = ++nr;
                var inscriere = Element("Registration", r, new XElement("REGISTRATIONID", idR));
                if (r.deed != null)
                {
                    // Deeds are shared by reference: two registrations pointing to one Deed object
                    // get a single Deed element and the same DEEDID.
                    if (!acte.TryGetValue(r.deed, out int idA))
                    {
                        acte[r.deed] = idA = acte.Count + 1;
                        continut.Add(Element("Deed", r.deed, new XElement("DEEDID", idA)));
                    }
                    inscriere.Add(new XElement("DEEDID", idA));
                }
                // appDate fills only registrations whose AppDate is null or blank, replacing any
                // blank value Element already wrote.
                if (appDate != null && string.IsNullOrWhiteSpace(r.AppDate)) inscriere.SetElementValue("APPDATE", appDate);
                continut.Add(inscriere);

                foreach (var x in r.registrationXEntities ?? new())
                    legaturi.Add(new XElement("RegistrationXEntity", new XElement("REGISTRATIONID", idR), new XElement((x.type ?? "").ToUpperInvariant() + "ID", x.reffrId)));
                foreach (var p in r.Persons ?? new())
                {
                    // A person referenced by several registrations is written once, but each
                    // registration still gets its own link.
                    if (!persoane.TryGetValue(p, out int idP))
                    {
                        persoane[p] = idP = persoane.Count + 1;
                        var persoana = Element("Person", p, new XElement(Persoana, idP));
                        if (IdAdresa(p.Address) is int ap and > 0) persoana.Add(new XElement("ADDRESSID", ap));
                        continut.Add(persoana);
                    }
                    legaturi.Add(new XElement("RegistrationXEntity", new XElement("REGISTRATIONID", idR), new XElement(Persoana, idP)));
                }
            }
            nr = 0;
            // Link ids are numbered only after all links are collected, and AddFirst puts the id
            // ahead of the other children.
            foreach (var l in legaturi) l.AddFirst(new XElement("REGISTRATIONXENTITYID", ++nr));
            continut.AddRange(legaturi);

            radacina.Add(adrese.Select(a => Element("Address", a.Key, new XElement("ADDRESSID", a.Value))));
            // OrderBy is stable, so elements are grouped in ordinal name order: Building, Deed,
            // FileDescription, Land, Parcel, Person, Points, Registration, RegistrationXEntity.
            // Each group keeps the order it was built in.
            radacina.Add(continut.OrderBy(e => e.Name.LocalName, StringComparer.Ordinal));
            return radacina;
        }

        /// <summary>
        /// Each point gets its own copy of the link elements. A vertex whose no is 0 takes its
        /// 1-based position, and "R" keeps the coordinates round-trippable.
        /// </summary>
        private static IEnumerable<XElement> Puncte(List<Vertex> varfuri, params XElement[] legaturi) =>
            (varfuri ?? new()).Select((v, i) => new XElement("Points", legaturi.Select(l => new XElement(l)),
                new XElement("NO", v.no != 0 ? v.no : i + 1),
                new XElement("X", v.X.ToString("R", CultureInfo.InvariantCulture)),
                new XElement("Y", v.Y.ToString("R", CultureInfo.InvariantCulture))));

        /// <summary>Citește în <paramref name="doc"/> conținutul unei rădăcini CGXML sau al unui nod din baza de date.</summary>
        public static void Citeste(XElement radacina, Document doc)
        {
            // Addresses and deeds with a repeated id keep the first element, and a missing id
            // becomes key 0.
            var adrese = radacina.Elements("Address").GroupBy(e => Id(e, "ADDRESSID")).ToDictionary(g => g.Key, g => Citeste(g.First(), new Address()));
            var acte = radacina.Elements("Deed").GroupBy(e => Id(e, "DEEDID")).ToDictionary(g => g.Key, g => Citeste(g.First(), new Deed()));
            var persoane = new Dictionary<int, Person>();
            foreach (var e in radacina.Elements("Person"))
            {
                var p = Citeste(e, new Person());
                p.Address = adrese.GetValueOrDefault(Id(e, "ADDRESSID"));
                persoane[Id(e, Persoana)] = p;
            }

            var teren = radacina.Element("Land");
            // With no Land element the document gets an empty land, and its electronicID is left
            // as it was.
            doc.land = teren == null ? new Land() : Citeste(teren, new Land());
            if (teren != null)
            {
                doc.land.address = adrese.GetValueOrDefault(Id(teren, "ADDRESSID"));
                doc.electronicID = (string)teren.Element("E2IDENTIFIER");
            }
            doc.parcels = radacina.Elements("Parcel").Select(e => Citeste(e, new Parcel())).ToList();
            doc.buildings = radacina.Elements("Building").Select(e => Citeste(e, new Building())).ToList();

            // Points are grouped by BUILDINGID. Group 0 goes to the land, other groups to the
            // first building with that id, and points matching no building are dropped.
            foreach (var g in radacina.Elements("Points").GroupBy(e => Id(e, "BUILDINGID")))
            {
                Polyline contur = g.Key == 0 ? doc.land : doc.buildings.FirstOrDefault(c => c.buildingId == g.Key);
                if (contur == null) continue;
                // Aria măsurată din fișier rămâne cea citită; lipsind, se socoate din vârfuri.
                contur.Vertices = g.OrderBy(e => Id(e, "NO")).Select(e => new Vertex(Zecimal((string)e.Element("X")), Zecimal((string)e.Element("Y")), Id(e, "NO"))).ToList();
                // Example: if MEASUREDAREA is absent or 0 and the points form a 10 by 10 square,
                // Area becomes 100.
                if (contur.Area == 0) contur.Area = Polyline.Arie(contur.Vertices);
            }

            var inscrieri = new Dictionary<int, Registration>();
            doc.registrations = new List<Registration>();
            foreach (var e in radacina.Elements("Registration"))
            {
                var r = Citeste(e, new Registration());
                r.deed = acte.GetValueOrDefault(Id(e, "DEEDID"));
                // A repeated REGISTRATIONID keeps both registrations in the list, but links
                // resolve only to the later one.
                inscrieri[Id(e, "REGISTRATIONID")] = r;
                doc.registrations.Add(r);
            }
            foreach (var e in radacina.Elements("RegistrationXEntity"))
            {
                if (!inscrieri.TryGetValue(Id(e, "REGISTRATIONID"), out var r)) continue;
                var tinta = e.Elements().FirstOrDefault(c => c.Name.LocalName.EndsWith("ID", StringComparison.Ordinal) && c.Name.LocalName is not ("REGISTRATIONID" or "REGISTRATIONXENTITYID"));
                if (tinta == null) continue;
                // A PERSONID link adds the person only if that id was read. Any other target
                // becomes a RegistrationXEntity: PARCELID 3 gives type PARCEL and id 3.
                if (tinta.Name.LocalName == Persoana)
                {
                    if (persoane.TryGetValue(Id(e, Persoana), out var p)) r.Persons.Add(p);
                }
                else
                    r.registrationXEntities.Add(new RegistrationXEntity(tinta.Name.LocalName[..^2], Id(e, tinta.Name.LocalName)));
            }
        }
    }
}
