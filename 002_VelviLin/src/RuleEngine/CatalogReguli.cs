/*
 * Builds, by reflection over the domain types, the catalog a rule editor works from: readable
 * Romanian names for types and fields, the fields each type exposes, and the public static
 * functions of RuleHelpers. Campuri discovers a type's members once and caches them in _campuri
 * under _blocare. Camp looks up one name on a type, and RezolvaDincolo walks a dotted path one
 * segment at a time with it. RezolvaCale chooses whether a path starts at the document or at the
 * current element. EtichetaCale, TipCale, ContextInterior and DescriereColectie all build on that
 * resolution. OptiuniCampuri and OptiuniColectii list what a rule can read, and Functii is built
 * lazily on first access and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DxfClasses;
using DocumentManager;

namespace RuleEngine;

/// <summary>
/// Catalogul de date al regulilor: ce tipuri de obiecte pot fi consultate, cum se numesc pentru om
/// si ce campuri poarta. Campurile se descopera prin reflexie.
/// </summary>
public static class CatalogReguli {

    private const BindingFlags Membri = BindingFlags.Instance | BindingFlags.Public;

    #region Tipuri cunoscute

    /// <summary>Documentul regulilor, radacina oricarei cai.</summary>
    public static readonly Type TipDocument = typeof(CGXmlDoc);

    /// <summary>
    /// Numele pentru om ale tipurilor. Pentru tipurile care nu apar aici se foloseste numele lor din cod.
    /// </summary>
    private static readonly Dictionary<Type, NumeTip> NumeTipuri = new() {
        [typeof(DocumentManager.CGXmlDoc)]    = new("regula",       "regula",        "regulii",       false),
        [typeof(Document)]                   = new("regula",       "regula",        "regulii",       false),
        [typeof(Land)]                       = new("imobil",       "imobilul",      "imobilului",    false),
        [typeof(Address)]                    = new("adresa",       "adresa",        "adresei",       true),
        [typeof(Parcel)]                     = new("parcela",      "parcela",       "parcelei",      true),
        [typeof(Building)]                   = new("cladirea",     "cladirea",      "cladirii",      true),
        [typeof(Registration)]               = new("cerere",       "cererea",       "cererii",       true),
        [typeof(Deed)]                       = new("act",          "actul",         "actului",       false),
        [typeof(Person)]                     = new("persoana",     "persoana",      "persoanei",     true),
        [typeof(RegistrationXEntity)]        = new("referinta",    "referinta",     "referintei",    true),
        [typeof(Dosar)]                      = new("dosar",        "dosarul",       "dosarului",     false),
        [typeof(Vertex)]                     = new("varf",         "varful",        "varfului",      false)
    };

    /// <summary>
    /// Numele pentru om ale campurilor, dupa tipul care le declara si numele lor din cod.
    /// </summary>
    private static readonly Dictionary<(Type Tip, string Nume), AliasCamp> NumeCampuri = new() {
        // regula
        [(typeof(CGXmlDoc), ConstanteCatalog.CampRegula1)] = new(ConstanteCatalog.EtichetaRegula1),
        [(typeof(CGXmlDoc), ConstanteCatalog.CampRegula2)] = new(ConstanteCatalog.EtichetaRegula2, true),
        [(typeof(CGXmlDoc), ConstanteCatalog.CampRegula3)] = new(ConstanteCatalog.EtichetaRegula3, true),
        [(typeof(CGXmlDoc), ConstanteCatalog.CampRegula4)] = new(ConstanteCatalog.EtichetaRegula4),
        [(typeof(CGXmlDoc), ConstanteCatalog.CampRegula5)] = new(ConstanteCatalog.EtichetaRegula5, true),
        [(typeof(CGXmlDoc), "dosar")]                      = new(ConstanteCatalog.EtichetaRegula6, false, "Legatura de servitute de la document la dosarul lui: invers fata de referinta, care pleaca de la dosar."),

        // document
        [(typeof(Document), ConstanteCatalog.CampDocument1)]  = new(ConstanteCatalog.EtichetaDocument1),
        [(typeof(Document), ConstanteCatalog.CampDocument2)]  = new(ConstanteCatalog.EtichetaDocument2, true),
        [(typeof(Document), ConstanteCatalog.CampDocument3)]  = new(ConstanteCatalog.EtichetaDocument3, false, "Situatia parcelelor, a imobilelor si a cladirilor."),
        [(typeof(Document), ConstanteCatalog.CampDocument4)]  = new(ConstanteCatalog.EtichetaDocument4, true),
        [(typeof(Document), ConstanteCatalog.CampDocument5)]  = new(ConstanteCatalog.EtichetaDocument5),
        [(typeof(Document), ConstanteCatalog.CampDocument6)]  = new(ConstanteCatalog.EtichetaDocument6),
        [(typeof(Document), ConstanteCatalog.CampDocument7)]  = new(ConstanteCatalog.EtichetaDocument7),
        [(typeof(Document), ConstanteCatalog.CampDocument8)]  = new(ConstanteCatalog.EtichetaDocument8),
        [(typeof(Document), ConstanteCatalog.CampDocument9)]  = new(ConstanteCatalog.EtichetaDocument9),
        [(typeof(Document), ConstanteCatalog.CampDocument10)] = new(ConstanteCatalog.EtichetaDocument10),
        [(typeof(Document), ConstanteCatalog.CampDocument11)] = new(ConstanteCatalog.EtichetaDocument11),
        [(typeof(Document), ConstanteCatalog.CampDocument12)] = new(ConstanteCatalog.EtichetaDocument12),
        [(typeof(Document), ConstanteCatalog.CampDocument13)] = new(ConstanteCatalog.EtichetaDocument13),

        // polilinia
        [(typeof(DxfClasses.Polyline), ConstanteCatalog.CampPolilinie1)] = new(ConstanteCatalog.EtichetaPolilinie1, true),
        [(typeof(DxfClasses.Polyline), ConstanteCatalog.CampPolilinie2)] = new(ConstanteCatalog.EtichetaPolilinie2),
        [(typeof(DxfClasses.Polyline), ConstanteCatalog.CampPolilinie3)] = new(ConstanteCatalog.EtichetaPolilinie3),
        [(typeof(DxfClasses.Polyline), ConstanteCatalog.CampPolilinie4)] = new(ConstanteCatalog.EtichetaPolilinie4),
        [(typeof(DxfClasses.Polyline), ConstanteCatalog.CampPolilinie5)] = new(ConstanteCatalog.EtichetaPolilinie5),
        [(typeof(DxfClasses.Polyline), ConstanteCatalog.CampPolilinie6)] = new(ConstanteCatalog.EtichetaPolilinie6),
        [(typeof(DxfClasses.Polyline), ConstanteCatalog.CampPolilinie7)] = new(ConstanteCatalog.EtichetaPolilinie7, true),

        // imobilul
        [(typeof(Land), ConstanteCatalog.CampImobil1)] = new(ConstanteCatalog.EtichetaImobil1),
        [(typeof(Land), ConstanteCatalog.CampImobil2)] = new(ConstanteCatalog.EtichetaImobil2),
        [(typeof(Land), ConstanteCatalog.CampImobil3)] = new(ConstanteCatalog.EtichetaComuna),
        [(typeof(Land), ConstanteCatalog.CampImobil4)] = new(ConstanteCatalog.EtichetaImobil4),
        [(typeof(Land), ConstanteCatalog.CampImobil5)] = new(ConstanteCatalog.EtichetaImobil5),
        [(typeof(Land), ConstanteCatalog.CampImobil6)] = new(ConstanteCatalog.EtichetaImobil6),
        [(typeof(Land), ConstanteCatalog.CampImobil7)] = new(ConstanteCatalog.EtichetaImobil7),

        // adresa
        [(typeof(Address), ConstanteCatalog.CampAdresa1)]  = new(ConstanteCatalog.EtichetaAdresa1, true),
        [(typeof(Address), ConstanteCatalog.CampAdresa2)]  = new(ConstanteCatalog.EtichetaAdresa2),
        [(typeof(Address), ConstanteCatalog.CampAdresa3)]  = new(ConstanteCatalog.EtichetaAdresa3),
        [(typeof(Address), ConstanteCatalog.CampAdresa4)]  = new(ConstanteCatalog.CampAdresa4),
        [(typeof(Address), ConstanteCatalog.CampAdresa5)]  = new(ConstanteCatalog.EtichetaAdresa5),
        [(typeof(Address), ConstanteCatalog.CampAdresa6)]  = new(ConstanteCatalog.EtichetaAdresa6),
        [(typeof(Address), ConstanteCatalog.CampAdresa7)]  = new(ConstanteCatalog.EtichetaAdresa7),
        [(typeof(Address), ConstanteCatalog.CampAdresa8)]  = new(ConstanteCatalog.EtichetaAdresa8),
        [(typeof(Address), ConstanteCatalog.CampAdresa9)]  = new(ConstanteCatalog.EtichetaAdresa9),
        [(typeof(Address), ConstanteCatalog.CampAdresa10)] = new(ConstanteCatalog.EtichetaAdresa10),
        [(typeof(Address), ConstanteCatalog.CampAdresa11)] = new(ConstanteCatalog.EtichetaAdresa11),
        [(typeof(Address), ConstanteCatalog.CampAdresa12)] = new(ConstanteCatalog.EtichetaAdresa12),
        [(typeof(Address), ConstanteCatalog.CampAdresa13)] = new(ConstanteCatalog.EtichetaAdresa13),
        [(typeof(Address), ConstanteCatalog.CampAdresa14)] = new(ConstanteCatalog.EtichetaAdresa14),
        [(typeof(Address), ConstanteCatalog.CampAdresa15)] = new(ConstanteCatalog.EtichetaAdresa15),

        // parcela
        [(typeof(Parcel), ConstanteCatalog.CampParcela1)] = new(ConstanteCatalog.EtichetaParcela1, true),
        [(typeof(Parcel), ConstanteCatalog.CampParcela2)] = new(ConstanteCatalog.EtichetaParcela2),
        [(typeof(Parcel), ConstanteCatalog.CampParcela3)] = new(ConstanteCatalog.EtichetaParcela3),
        [(typeof(Parcel), ConstanteCatalog.CampParcela4)] = new(ConstanteCatalog.EtichetaParcela4),
        [(typeof(Parcel), ConstanteCatalog.CampParcela5)] = new(ConstanteCatalog.EtichetaParcela5),
        [(typeof(Parcel), ConstanteCatalog.CampImobil3)]  = new(ConstanteCatalog.EtichetaComuna),
        [(typeof(Parcel), ConstanteCatalog.CampParcela6)] = new(ConstanteCatalog.EtichetaParcela6),
        [(typeof(Parcel), ConstanteCatalog.CampParcela7)] = new(ConstanteCatalog.CampAdresa4),

        // cladirea
        [(typeof(Building), ConstanteCatalog.CampCladire1)] = new(ConstanteCatalog.EtichetaCladire1),
        [(typeof(Building), ConstanteCatalog.CampCladire2)] = new(ConstanteCatalog.EtichetaCladire2),
        [(typeof(Building), ConstanteCatalog.CampImobil6)]  = new(ConstanteCatalog.EtichetaImobil6),
        [(typeof(Building), ConstanteCatalog.CampCladire3)] = new(ConstanteCatalog.EtichetaCladire3),
        [(typeof(Building), ConstanteCatalog.CampCladire4)] = new(ConstanteCatalog.EtichetaCladire4),
        [(typeof(Building), ConstanteCatalog.CampCladire5)] = new(ConstanteCatalog.EtichetaCladire5),
        [(typeof(Building), ConstanteCatalog.CampImobil3)]  = new(ConstanteCatalog.EtichetaComuna),
        [(typeof(Building), ConstanteCatalog.CampCladire6)] = new(ConstanteCatalog.EtichetaCladire6),
        [(typeof(Building), ConstanteCatalog.CampCladire7)] = new(ConstanteCatalog.EtichetaCladire7),

        // cererea de intabulare
        [(typeof(Registration), ConstanteCatalog.CampCerere1)]  = new(ConstanteCatalog.EtichetaCerere1),
        [(typeof(Registration), ConstanteCatalog.CampCerere2)]  = new(ConstanteCatalog.EtichetaCerere2),
        [(typeof(Registration), ConstanteCatalog.CampCerere3)]  = new(ConstanteCatalog.EtichetaCerere3),
        [(typeof(Registration), ConstanteCatalog.CampCerere4)]  = new(ConstanteCatalog.EtichetaCerere4),
        [(typeof(Registration), ConstanteCatalog.CampCerere5)]  = new(ConstanteCatalog.EtichetaCerere5),
        [(typeof(Registration), ConstanteCatalog.CampCerere6)]  = new(ConstanteCatalog.EtichetaCerere6),
        [(typeof(Registration), ConstanteCatalog.CampCerere7)]  = new(ConstanteCatalog.EtichetaCerere7),
        [(typeof(Registration), ConstanteCatalog.CampCerere8)]  = new(ConstanteCatalog.EtichetaCerere8),
        [(typeof(Registration), ConstanteCatalog.CampCerere9)]  = new(ConstanteCatalog.EtichetaCerere9),
        [(typeof(Registration), ConstanteCatalog.CampCerere10)] = new(ConstanteCatalog.EtichetaCerere10),
        [(typeof(Registration), ConstanteCatalog.CampCerere11)] = new(ConstanteCatalog.EtichetaCerere11),
        [(typeof(Registration), ConstanteCatalog.CampCerere12)] = new(ConstanteCatalog.EtichetaCerere12),
        [(typeof(Registration), ConstanteCatalog.CampCerere13)] = new(ConstanteCatalog.EtichetaCerere13),
        [(typeof(Registration), ConstanteCatalog.CampCerere14)] = new(ConstanteCatalog.EtichetaCerere14),
        [(typeof(Registration), ConstanteCatalog.CampCerere15)] = new(ConstanteCatalog.EtichetaCerere15),
        [(typeof(Registration), ConstanteCatalog.CampCerere16)] = new(ConstanteCatalog.EtichetaCerere16),
        [(typeof(Registration), ConstanteCatalog.CampCerere17)] = new(ConstanteCatalog.EtichetaCerere17),
        [(typeof(Registration), ConstanteCatalog.CampCerere18)] = new(ConstanteCatalog.EtichetaCerere18),

        // actul
        [(typeof(Deed), ConstanteCatalog.CampAct1)]     = new(ConstanteCatalog.EtichetaAct1, true),
        [(typeof(Deed), ConstanteCatalog.CampAct2)]     = new(ConstanteCatalog.EtichetaAct2),
        [(typeof(Deed), ConstanteCatalog.CampAct3)]     = new(ConstanteCatalog.EtichetaAct3),
        [(typeof(Deed), ConstanteCatalog.CampAct4)]     = new(ConstanteCatalog.EtichetaAct4),
        [(typeof(Deed), ConstanteCatalog.CampAct5)]     = new(ConstanteCatalog.EtichetaAct5),
        [(typeof(Deed), ConstanteCatalog.CampCerere10)] = new(ConstanteCatalog.EtichetaCerere10),
        [(typeof(Deed), ConstanteCatalog.CampCerere9)]  = new(ConstanteCatalog.EtichetaCerere9),
        [(typeof(Deed), ConstanteCatalog.CampCerere15)] = new(ConstanteCatalog.EtichetaComuna),

        // persoana
        [(typeof(Person), ConstanteCatalog.CampPersoana1)]  = new(ConstanteCatalog.EtichetaPersoana1, true),
        [(typeof(Person), ConstanteCatalog.CampPersoana2)]  = new(ConstanteCatalog.EtichetaPersoana2),
        [(typeof(Person), ConstanteCatalog.CampPersoana3)]  = new(ConstanteCatalog.EtichetaPersoana3),
        [(typeof(Person), ConstanteCatalog.CampPersoana4)]  = new(ConstanteCatalog.EtichetaPersoana4),
        [(typeof(Person), ConstanteCatalog.CampPersoana5)]  = new(ConstanteCatalog.EtichetaPersoana5),
        [(typeof(Person), ConstanteCatalog.CampPersoana6)]  = new(ConstanteCatalog.EtichetaPersoana6),
        [(typeof(Person), ConstanteCatalog.CampPersoana7)]  = new(ConstanteCatalog.EtichetaPersoana7),
        [(typeof(Person), ConstanteCatalog.CampPersoana8)]  = new(ConstanteCatalog.EtichetaPersoana8),
        [(typeof(Person), ConstanteCatalog.CampPersoana9)]  = new(ConstanteCatalog.EtichetaPersoana9),
        [(typeof(Person), ConstanteCatalog.CampPersoana10)] = new(ConstanteCatalog.EtichetaPersoana10),
        [(typeof(Person), ConstanteCatalog.CampPersoana11)] = new(ConstanteCatalog.EtichetaPersoana11),
        [(typeof(Person), ConstanteCatalog.CampPersoana12)] = new(ConstanteCatalog.EtichetaPersoana12),
        [(typeof(Person), ConstanteCatalog.CampPersoana13)] = new(ConstanteCatalog.EtichetaPersoana13),
        [(typeof(Person), ConstanteCatalog.CampPersoana14)] = new(ConstanteCatalog.EtichetaPersoana14),
        [(typeof(Person), ConstanteCatalog.CampPersoana15)] = new(ConstanteCatalog.EtichetaPersoana15),
        [(typeof(Person), ConstanteCatalog.CampCerere15)]   = new(ConstanteCatalog.EtichetaComuna),
        [(typeof(Person), ConstanteCatalog.CampPersoana16)] = new(ConstanteCatalog.EtichetaImobil7),

        // referinta
        [(typeof(RegistrationXEntity), ConstanteCatalog.CampReferinta1)] = new(ConstanteCatalog.EtichetaReferinta1, true),
        [(typeof(RegistrationXEntity), ConstanteCatalog.CampReferinta2)] = new(ConstanteCatalog.EtichetaReferinta2),
        [(typeof(RegistrationXEntity), ConstanteCatalog.CampReferinta3)] = new(ConstanteCatalog.EtichetaReferinta3),

        // dosarul
        [(typeof(Dosar), ConstanteCatalog.CampRegula4)]        = new(ConstanteCatalog.EtichetaRegula4),
        [(typeof(Dosar), ConstanteCatalog.CampDosar1)]         = new(ConstanteCatalog.CampDosar1),
        [(typeof(Dosar), ConstanteCatalog.CampDosar2)]         = new(ConstanteCatalog.EtichetaDosar2),
        [(typeof(Dosar), ConstanteCatalog.EtichetaDocument12)] = new(ConstanteCatalog.EtichetaDocument12),
        [(typeof(Dosar), ConstanteCatalog.CampDosar3)]         = new(ConstanteCatalog.EtichetaDosar3),
        [(typeof(Dosar), ConstanteCatalog.CampDosar4)]         = new(ConstanteCatalog.EtichetaDosar4),
        [(typeof(Dosar), ConstanteCatalog.CampDosar5)]         = new(ConstanteCatalog.EtichetaComuna),
        [(typeof(Dosar), ConstanteCatalog.CampDosar6)]         = new(ConstanteCatalog.EtichetaDosar6),
        [(typeof(Dosar), ConstanteCatalog.CampDosar7)]         = new(ConstanteCatalog.CampDosar7)
    };

    /// <summary>Campurile deja descoperite, pe tip.</summary>
    private static readonly Dictionary<Type, IReadOnlyList<CampModel>> _campuri = new();

    /// <summary>Numele unui tip: singular, cu articol hotarat, la genitiv si genul lui.</summary>
    private sealed record NumeTip(string Singular, string Articulat, string Genitiv, bool Feminin);

    /// <summary>
    /// Eticheta unui camp, daca e intern motorului de reguli si descrierea lui. Proprietatile fara
    /// intrare in <see cref="NumeCampuri"/> raman cu numele lor din cod.
    /// </summary>
    private sealed record AliasCamp(string Eticheta, bool Tehnic = false, string? Descriere = null);

    #endregion

    /// <summary>Numele singular al unui tip; implicit, numele lui din cod.</summary>
    public static string Singular(Type tip) {
        // Types missing from NumeTipuri fall back to their CLR name, so a new domain type still
        // shows, but untranslated, until it is added to the table.
        return NumeTipuri.TryGetValue(tip, out var nume)
            ? nume.Singular
            : tip.Name;
    }

    /// <summary>Numele cu articol hotarat; implicit, numele lui din cod.</summary>
    public static string Articulat(Type tip) {
        return NumeTipuri.TryGetValue(tip, out var nume)
            ? nume.Articulat
            : tip.Name;
    }

    /// <summary>Genitivul numelui; implicit, numele lui din cod.</summary>
    public static string Genitiv(Type tip) {
        // The genitive is what DescriereColectie appends after the connective to name the object
        // that owns a collection.
        return NumeTipuri.TryGetValue(tip, out var nume)
            ? nume.Genitiv
            : tip.Name;
    }

    /// <summary>Substantiv feminin, ca sa se imbine articolul.</summary>
    public static bool Feminin(Type tip) {
        // An unknown type counts as masculine, so DescriereColectie picks the masculine connective
        // for it.
        return NumeTipuri.TryGetValue(tip, out var nume) && nume.Feminin;
    }

    /// <summary>Textul cu prima litera mare.</summary>
    public static string CuMajuscula(string text) {
        // Only the first character changes, so "imobilul" becomes "Imobilul". Null and empty text
        // come back unchanged.
        return string.IsNullOrEmpty(text)
            ? text
            : char.ToUpper(text[0]) + text[1..];
    }

    #region Campurile unui tip

    /// <summary>
    /// Campurile publice ale unui tip, intai cele declarate de tipul insusi, apoi cele mostenite;
    /// rezultatul se pastreaza pentru apelurile urmatoare.
    /// </summary>
    public static IReadOnlyList<CampModel> Campuri(Type tip) {
        // The lock guards the shared _campuri dictionary. Every caller of the same type receives
        // the same cached list instance.
        lock (_blocare) {
            if (_campuri.TryGetValue(tip, out var deja)) {
                return deja;
            }

            var campuri = new List<CampModel>();

            // Strings, primitives and enums get an empty list, but that empty list is still
            // cached. Camp can still reach their properties, such as string.Length, through its
            // reflection fallback.
            if (tip != typeof(string) && !tip.IsPrimitive && !tip.IsEnum) {
                // Members are sorted by how many steps up the base-type chain their declaring type
                // sits: 0 for the type itself, 1 for its direct base, and so on. OrderBy is
                // stable, so reflection order is kept within each level.
                var carCampuri = tip.GetMembers(BindingFlags.Public | BindingFlags.Instance)
                    .Where(m => m is FieldInfo or PropertyInfo)
                    .OrderBy(m => {
                        var adancime = 0;
                        // The walk stops at the declaring type. If that type is never met, it
                        // stops at the end of the chain, so the loop always ends.
                        for (var parinte = tip; parinte != null && parinte != m.DeclaringType; parinte = parinte.BaseType) {
                            adancime++;
                        }
                        return adancime;
                    });

                foreach (var membru in carCampuri) {
                    var camp = CampDe(membru);
                    // Names are compared case-sensitively, and the first one wins. Because own
                    // members come first, a derived member that hides a base member of the same
                    // name replaces it in the list.
                    if (camp != null && campuri.All(c => !String.Equals(c.Nume, camp.Nume, StringComparison.Ordinal))) {
                        campuri.Add(camp);
                    }
                }
            }

            // Only a fully built list is stored, so a type is never cached half-discovered.
            _campuri[tip] = campuri;
            return campuri;
        }
    }

    /// <summary>
    /// Turns a field or property into a CampModel, or returns null for members a rule cannot read:
    /// static or special fields, indexers, and properties without a public getter.
    /// </summary>
    private static CampModel? CampDe(MemberInfo membru) {
        Type? tip;
        bool modificabil;

        switch (membru) {

            case FieldInfo { IsStatic: false, IsSpecialName: false } f:

                tip = f.FieldType;
                // Readonly and const fields are reported as not writable.
                modificabil = !f.IsInitOnly && !f.IsLiteral;
                break;

            case PropertyInfo { CanRead: true } p when p.GetIndexParameters().Length == 0 && (p.GetMethod?.IsPublic ?? false):

                tip = p.PropertyType;
                // A property counts as writable only when its setter exists and is public. A
                // private setter leaves it read-only for rules.
                modificabil = p.CanWrite && (p.SetMethod?.IsPublic ?? false);
                break;
            default:
                return null;
        }

        var declarat = membru.DeclaringType ?? typeof(object);
        // The alias is keyed by the type that declares the member, not the type being inspected.
        // An inherited property therefore uses the base type's entry, and an entry registered
        // under the derived type will not match it.
        NumeCampuri.TryGetValue((declarat, membru.Name), out var alias);
        var tipValoare = TipValoareDe(tip);

        // Without an alias, the label is the CLR member name.
        return new CampModel {
            Nume = membru.Name,
            Tip = tip,
            Eticheta = alias?.Eticheta ?? membru.Name,
            Descriere = alias?.Descriere,
            Modificabil = modificabil,
            Tehnic = alias?.Tehnic ?? (!NumeTipuri.ContainsKey(declarat) && declarat != typeof(DxfClasses.Polyline)),
            TipValoare = tipValoare,
            TipElement = tipValoare == TipValoareCamp.Lista ? ElementulUneiColectii(tip) : null
        };
    }

    /// <summary>Cum se catalogheaza, dupa tipul CLR, valoarea unei parti.</summary>
    public static TipValoareCamp TipValoareDe(Type tip) {

        // Nullable types are classified by their underlying type, so int? counts as a number just
        // like int.
        var tipBaza = Nullable.GetUnderlyingType(tip) ?? tip;

        // String is tested before IEnumerable because string implements IEnumerable and would
        // otherwise be classified as a list.
        if (tipBaza == typeof(string)) { return TipValoareCamp.Text; }
        if (tipBaza == typeof(bool)) { return TipValoareCamp.DaNu; }

        // Only these seven numeric types count as numbers. A value such as char, uint, ulong or
        // DateTime falls through to the last line and becomes Altul, because it is a struct.
        if (tipBaza == typeof(int) || tipBaza == typeof(long) || tipBaza == typeof(short) ||
            tipBaza == typeof(byte) || tipBaza == typeof(double) || tipBaza == typeof(float) ||
            tipBaza == typeof(decimal)) {

            return TipValoareCamp.Numar;
        }

        // Arrays, List<T>, dictionaries and any other IEnumerable (string aside) are lists.
        if (typeof(System.Collections.IEnumerable).IsAssignableFrom(tipBaza)) {
            return TipValoareCamp.Lista;
        }

        // Any remaining class is an object that AdaugaCampuri may descend into. Enums, structs and
        // non-enumerable interfaces become Altul, which the option lists skip.
        return tipBaza.IsClass ? TipValoareCamp.Obiect : TipValoareCamp.Altul;
    }

    /// <summary>
    /// Finds the element type of a collection: an array's element type, otherwise the T of
    /// IEnumerable&lt;T&gt;. A Dictionary&lt;K,V&gt; thus yields KeyValuePair&lt;K,V&gt;, and a
    /// non-generic collection yields object.
    /// </summary>
    private static Type ElementulUneiColectii(Type tip) {
        if (tip.IsArray) {
            return tip.GetElementType()!;
        }

        // When the type implements several IEnumerable<> interfaces, the first one GetInterfaces
        // returns is used.
        var ierarhie = tip.IsGenericType && tip.GetGenericTypeDefinition() == typeof(IEnumerable<>)
            ? tip
            : tip.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));

        return ierarhie?.GetGenericArguments()[0] ?? typeof(object);
    }

    /// <summary>
    /// Campul unui tip dupa numele lui din cod, intai cu majusculele exacte, apoi fara ele;
    /// <c>null</c> cand nu exista.
    /// </summary>
    public static CampModel? Camp(Type tip, string nume) {
        
        // An empty name matches nothing. RezolvaDincolo relies on this to report an empty segment,
        // as in "A..B".
        if (string.IsNullOrEmpty(nume)) { return null; }
        
        var campuri = Campuri(tip);
        
        // An exact-case match is tried first, so when "Nume" and "nume" both exist the one written
        // exactly is chosen. Only after that does a case-insensitive match apply.
        var camp = campuri.FirstOrDefault(c => String.Equals(c.Nume, nume, StringComparison.Ordinal))
              ?? campuri.FirstOrDefault(c => String.Equals(c.Nume, nume, StringComparison.OrdinalIgnoreCase));

        if (camp != null) {
            return camp;
        }

        // A collection type can be asked for the PropCal property, which is not among the
        // cataloged fields. It is answered with a synthetic int field, but only if the collection
        // type really has that public property.
        if (TipValoareDe(tip) == TipValoareCamp.Lista &&
            String.Equals(nume, ConstanteCatalog.PropCal, StringComparison.OrdinalIgnoreCase) &&
            tip.GetProperty(ConstanteCatalog.PropCal, BindingFlags.Public | BindingFlags.Instance) != null) {

            return new CampModel {
                Nume = ConstanteCatalog.PropCal, Tip = typeof(int),
                Eticheta = ConstanteCatalog.Cal, TipValoare = TipValoareCamp.Numar
            };
        }
        
        // This fallback reaches members Campuri left out, such as properties of strings and
        // primitives. For example, Camp(typeof(string), "Length") finds no cataloged field, is not
        // a list, and ends here as a technical int Numar field.
        var proprietate = tip.GetProperty(nume, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        if (proprietate != null && proprietate.GetIndexParameters().Length == 0) {
            // Writability here follows CanWrite alone, without the public-setter check that CampDe
            // applies.
            return new CampModel {
                Nume = proprietate.Name, Tip = proprietate.PropertyType,
                Eticheta = proprietate.Name, Tehnic = true,
                TipValoare = TipValoareDe(proprietate.PropertyType),
                Modificabil = proprietate.CanWrite
            };
        }

        var camp2 = tip.GetField(nume, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        
        // A public instance field found this way is writable unless readonly. When neither a
        // property nor a field matches, the result is null.
        return camp2 != null
            ? new CampModel { Nume = camp2.Name, Tip = camp2.FieldType, Eticheta = camp2.Name, Tehnic = true,
                TipValoare = TipValoareDe(camp2.FieldType), Modificabil = !camp2.IsInitOnly }
            : null;
    }

    #endregion

    #region Rezolvarea segmentelor

    /// <summary>
    /// Parcurge calea segment cu segment si spune pana unde a rezolvat-o.
    /// </summary>
    public static RezolvareCale RezolvaCale(string? cale, ContextRegula context, bool pentruScriere = false) {
        // A null path is treated like the default text and then trimmed, so only whitespace counts
        // as an empty path.
        cale = (cale ?? ConstanteCatalog.TextImplicit).Trim();
        if (cale.Length == 0) {
            return new RezolvareCale(false, null, Array.Empty<CampModel>(), false, ConstanteCatalog.MesajCaleGoala);
        }

        // Both element prefixes resolve from context.TipCurent, and the path is marked as coming
        // from the element only inside a for-each. The alternate prefix is tested first, and the
        // order matters if one prefix starts with the other, because TaiPrefix only checks
        // StartsWith.
        if (TaiPrefix(cale, ConstanteCatalog.PrefixElementAlt, out var caleElement) || TaiPrefix(cale, ConstanteCatalog.PrefixElement, out caleElement)) {
            return RezolvaDincolo(context.TipCurent, caleElement, context.InPentruFiecare, pentruScriere);
        }
        
        if (TaiPrefix(cale, ConstanteCatalog.PrefixDocument, out var referitor)) {
            return RezolvaDincolo(TipDocument, referitor, false, pentruScriere);
        }
        
        // A path without a prefix is first tried against the document.
        var rezolvareDocument = RezolvaDincolo(TipDocument, cale, false, pentruScriere);
        
        // The element is tried only for reading inside a for-each. A write target with no prefix
        // always resolves against the document.
        if (rezolvareDocument.Gasita || pentruScriere || !context.InPentruFiecare) {
            return rezolvareDocument;
        }

        var rezolvareElement = RezolvaDincolo(context.TipElement, cale, true, pentruScriere);
        
        // If neither root resolves, the document's failure is returned, so the error message names
        // the document rather than the element.
        return rezolvareElement.Gasita ? rezolvareElement : rezolvareDocument;
    }

    /// <summary>
    /// Removes a case-insensitive prefix and at most one dot after it. For a prefix P, "P.A.B"
    /// leaves "A.B", "P" leaves "", and "PA" leaves "A", because no dot is required.
    /// </summary>
    private static bool TaiPrefix(string cale, string prefix, out string ramasa) {
        
        ramasa = ConstanteCatalog.TextImplicit;
        if (!cale.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) { return false; }

        ramasa = cale[prefix.Length..];
        if (ramasa.StartsWith('.')) {
            ramasa = ramasa[1..];
        }

        return true;
    }

    /// <summary>
    /// Walks the dot-separated segments from tip. It returns how far the walk got, the type
    /// reached, and a message when it stopped or the target cannot be written.
    /// </summary>
    private static RezolvareCale RezolvaDincolo(Type tip, string segmente, bool dinElement, bool pentruScriere) {
        
        var trecute = new List<CampModel>();

        // A bare prefix names the root itself: that is valid to read, but a write needs a field.
        if (segmente.Length == 0) {
            return pentruScriere
                ? new RezolvareCale(false, tip, trecute, dinElement, ConstanteCatalog.MesajCaleFaraCamp)
                : new RezolvareCale(true, tip, trecute, dinElement, null);
        }

        var tipCurent = tip;
        // Each segment is looked up on the type the previous one ended at. A list field therefore
        // hands the collection type to the next segment, which is how a PropCal segment reaches
        // the collection.
        foreach (var nume in segmente.Split('.')) {
            var camp = Camp(tipCurent, nume);
            if (camp == null) {
                // The error names where the walk stopped: the root type's articulated name if
                // nothing resolved, otherwise the label of the last resolved field.
                var ce = trecute.Count == 0
                    ? CuMajuscula(Articulat(tip))
                    : ConstanteCatalog.InceputEticheta + trecute[^1].Eticheta + ConstanteCatalog.SfarsitEticheta;

                // A failure returns a null type but keeps the fields resolved so far.
                return new RezolvareCale(false, null, trecute, dinElement,
                    nume.Length == 0 ? ConstanteCatalog.MesajSegmentGol : ce + ConstanteCatalog.MesajFaraCamp + nume + ConstanteCatalog.SfarsitMesaj);
            }
            trecute.Add(camp);
            tipCurent = camp.Tip;
        }

        // For a write, segments that resolve but end on a read-only field, a list or an object
        // still report Gasita true, with a message. Callers must check the message as well as
        // Gasita.
        if (pentruScriere) {
            var ultim = trecute[^1];
            if (!ultim.Modificabil) {
                return new RezolvareCale(true, tipCurent, trecute, dinElement, ConstanteCatalog.InceputEticheta + ultim.Eticheta + ConstanteCatalog.MesajNemodificabil);
            }
            if (ultim.TipValoare is TipValoareCamp.Lista or TipValoareCamp.Obiect) {
                return new RezolvareCale(true, tipCurent, trecute, dinElement, ConstanteCatalog.InceputEticheta + ultim.Eticheta + ConstanteCatalog.MesajNuEsteValoare);
            }
        }

        return new RezolvareCale(true, tipCurent, trecute, dinElement, null);
    }

    /// <summary>
    /// Calea in cuvinte, cu etichetele campurilor. O cale nerezolvata ramane cum a fost scrisa.
    /// </summary>
    public static string EtichetaCale(string? cale, ContextRegula context) {
        // Trimming again ensures that an unresolved path is returned exactly as RezolvaCale saw
        // it.
        cale = (cale ?? ConstanteCatalog.TextImplicit).Trim();
        var rezolvare = RezolvaCale(cale, context);
        if (!rezolvare.Gasita) {
            return cale;
        }
        var segmente = new List<string>();
        // A path that started at the element gets the element's singular name in front. Its labels
        // are joined with SeparatorEtichete.
        if (rezolvare.DinElement && context.TipElement != null) {
            segmente.Add(CuMajuscula(Singular(context.TipElement)));
        }
        segmente.AddRange(rezolvare.Segmente.Select(s => s.Eticheta));
        // With no segments, the result is the element's articulated name for a bare element
        // prefix, or the root label otherwise.
        return segmente.Count == 0
            ? rezolvare.DinElement && context.TipElement != null ? CuMajuscula(Articulat(context.TipElement)) : ConstanteCatalog.EtichetaRadacina
            : String.Join(ConstanteCatalog.SeparatorEtichete, segmente);
    }

    /// <summary>Tipul la sfarsitul caii; <c>null</c> cand calea nu rezolva.</summary>
    public static Type? TipCale(string? cale, ContextRegula context) {
        var rezolvare = RezolvaCale(cale, context);
        // A path that resolves only as a warning, such as a read-only field, still returns its
        // type here, because the resolution is for reading.
        return rezolvare.Gasita ? rezolvare.Tip : null;
    }

    /// <summary>
    /// Campurile care se pot consulta: intai cele ale elementului curent, daca exista,
    /// apoi cele ale documentului.
    /// </summary>
    /// <param name="cuTehnice">Si proprietatile interne ale motorului de reguli.</param>
    public static IReadOnlyList<OptiuneCamp> OptiuniCampuri(ContextRegula context, bool doarModificabile = false, bool cuTehnice = false) {
        var optiuni = new List<OptiuneCamp>();

        // Element fields come first and carry PrefixElement in their paths. Document fields follow
        // with plain paths, which matches how RezolvaCale reads the two kinds.
        if (context.TipElement != null) {
            var sursa = CuMajuscula(Singular(context.TipElement));
            // The source text for top-level element fields carries SufixSursaElement. Nested
            // objects build on the bare name instead, so the suffix is not repeated in deeper
            // sources.
            AdaugaCampuri(optiuni, context.TipElement, ConstanteCatalog.PrefixElement, sursa + ConstanteCatalog.SufixSursaElement, sursa,
                0, doarModificabile, cuTehnice);
        }

        AdaugaCampuri(optiuni, TipDocument, ConstanteCatalog.TextImplicit, ConstanteCatalog.SursaDocument, ConstanteCatalog.TextImplicit,
            0, doarModificabile, cuTehnice);

        return optiuni;
    }

    /// <summary>
    /// Appends the options for one type and then recurses into its named object fields. The path
    /// grows with SeparatorCale and the source with SeparatorEtichete at each level.
    /// </summary>
    private static void AdaugaCampuri(List<OptiuneCamp> optiuni, Type tip, string cale, string sursa, string sursaCoborata,
                                      int adancime, bool doarModificabil, bool cuTehnice) {
        var campuri = Campuri(tip);

        // mai intai campurile, apoi obiectele in care se intra
        var obiecte = new List<CampModel>();

        foreach (var camp in campuri) {
            // A technical field that is skipped here is also not descended into, so everything
            // beneath it is hidden too.
            if (camp.Tehnic && !cuTehnice) {
                continue;
            }

            var caleCamp = cale.Length == 0 ? camp.Nume : cale + ConstanteCatalog.SeparatorCale + camp.Nume;

            switch (camp.TipValoare) {

                case TipValoareCamp.Text:
                case TipValoareCamp.Numar:
                case TipValoareCamp.DaNu:
                    // With doarModificabil, read-only scalars are dropped; writable ones are kept
                    // at every depth.
                    if (doarModificabil && !camp.Modificabil) {
                        continue;
                    }
                    optiuni.Add(new OptiuneCamp(caleCamp, camp.Eticheta, sursa, camp.TipValoare, camp.Tip, camp.Modificabil, camp.Descriere));
                    break;

                case TipValoareCamp.Lista:
                    // A list is offered only as a read-only count, and only when its elements are
                    // a named type. No list is offered at all when only writable fields are
                    // wanted.
                    if (doarModificabil || camp.TipElement == null || !NumeTipuri.ContainsKey(camp.TipElement)) {
                        continue;
                    }
                    optiuni.Add(new OptiuneCamp(caleCamp + ConstanteCatalog.SufixNumarElemente, ConstanteCatalog.EtichetaNumarElemente + DenumireColectie(camp),
                        sursa, TipValoareCamp.Numar, typeof(int), false,
                        ConstanteCatalog.DescriereNumarElemente + camp.Eticheta + ConstanteCatalog.SfarsitMesaj));
                    break;

                case TipValoareCamp.Obiect:
                    // The root call uses depth 0, so objects are entered at depths 0, 1 and 2. At
                    // depth 3 objects are skipped, which allows at most three object hops before a
                    // field.
                    if (adancime >= AdancimeMaxima) {
                        continue;
                    }
                    // Only objects of types in NumeTipuri are entered. Other object fields,
                    // including Polyline ones, add nothing.
                    if (NumeTipuri.ContainsKey(camp.Tip)) {
                        obiecte.Add(camp);
                    }
                    break;
            }
        }

        // Objects are visited after the loop, so every level lists its own plain fields before the
        // fields of the objects inside it.
        foreach (var obiect in obiecte) {
            var caleObiect = cale.Length == 0 ? obiect.Nume : cale + ConstanteCatalog.SeparatorCale + obiect.Nume;
            // For example, at the document root with an object labelled L, the nested source is
            // just L. One level deeper, it becomes L, the separator, then the inner label.
            var sursaObiect = sursaCoborata.Length == 0 ? obiect.Eticheta : sursaCoborata + ConstanteCatalog.SeparatorEtichete + obiect.Eticheta;
            AdaugaCampuri(optiuni, obiect.Tip, caleObiect, sursaObiect, sursaObiect, adancime + 1, doarModificabil, cuTehnice);
        }
    }

    /// <summary>Primul cuvant al etichetei unei colectii, cu litere mici.</summary>
    private static string DenumireColectie(CampModel camp) {
        // Only the first word of a multi-word label is kept. An empty label yields an empty
        // string.
        return camp.Eticheta.Split(' ')[0].ToLowerInvariant();
    }

    /// <summary>
    /// Cat de in adanc se coboara prin obiecte: fara capat s-ar gasi <c>Land.Parcel.Land.Parcels...</c>.
    /// </summary>
    private const int AdancimeMaxima = 3;

    #endregion

    #region Colectiile

    /// <summary>Colectiile care se pot consulta: ale elementului curent, apoi ale documentului.</summary>
    public static IReadOnlyList<OptiuneColectie> OptiuniColectii(ContextRegula context, bool cuTehnice = false) {
        var optiuni = new List<OptiuneColectie>();

        if (context.TipElement != null) {
            // Unlike AdaugaCampuri, lists are offered here even when their element type has no
            // readable name.
            foreach (var camp in Campuri(context.TipElement).Where(c => c.TipValoare == TipValoareCamp.Lista && c.TipElement != null && (cuTehnice || !c.Tehnic))) {
                // The element's collections are described by resolving the prefixed path again, so
                // the text matches what DescriereColectie gives when the rule is later read back.
                optiuni.Add(new OptiuneColectie(ConstanteCatalog.PrefixColectieElement + camp.Nume, DescriereColectie(ConstanteCatalog.PrefixColectieElement + camp.Nume, context), camp.TipElement));
            }
        }

        foreach (var camp in Campuri(TipDocument).Where(c => c.TipValoare == TipValoareCamp.Lista && c.TipElement != null && (cuTehnice || !c.Tehnic))) {
            optiuni.Add(new OptiuneColectie(camp.Nume, DescriereColectie(camp.Nume, context), camp.TipElement));
        }

        return optiuni;
    }

    /// <summary>
    /// Contextul din interiorul unei colectii: cu tipul elementului ei, sau cu <c>object</c> cand calea
    /// nu duce la o colectie.
    /// </summary>
    public static ContextRegula ContextInterior(string colectie, ContextRegula context) {
        var rezolvare = RezolvaCale(colectie, context);
        // Any path that does not end on a collection gives an object context, whose element type
        // has no cataloged fields.
        return rezolvare.Gasita && rezolvare.Tip != null && TipValoareDe(rezolvare.Tip) == TipValoareCamp.Lista && rezolvare.Tip != typeof(string)
            ? new ContextRegula(ElementulUneiColectii(rezolvare.Tip))
            : new ContextRegula(typeof(object));
    }

    /// <summary>
    /// Cum se rosteste o colectie in regula: tipul elementelor si, cand se cunoaste, obiectul care o tine.
    /// </summary>
    public static string DescriereColectie(string colectie, ContextRegula context) {
        // Builds the phrase from the collection's element type and, when known, the named object
        // that holds it.
        var rezolvare = RezolvaCale(colectie, context);
        if (!rezolvare.Gasita || rezolvare.Tip == null || TipValoareDe(rezolvare.Tip) != TipValoareCamp.Lista) {
            // The unresolved path is shown trimmed between ColectieNecunoscuta and
            // SfarsitEticheta. A null path becomes the default text.
            return ConstanteCatalog.ColectieNecunoscuta + (colectie ?? ConstanteCatalog.TextImplicit).Trim() + ConstanteCatalog.SfarsitEticheta;
        }

        var element = ElementulUneiColectii(rezolvare.Tip) ?? typeof(object);
        var descriere = ConstanteCatalog.PrefixDescriereColectie + Singular(element);

        if (rezolvare.Segmente.Count >= 1) {
            // The owner is the type of the segment before the list. For a single-segment path from
            // the element, it is the element type; for a single-segment path from the document,
            // there is none.
            var parinte = rezolvare.Segmente.Count >= 2
                ? rezolvare.Segmente[^2].Tip
                : rezolvare.DinElement && context.TipElement != null ? context.TipElement : null;

            // The document is never named as owner. For example, a list of Parcel reached through
            // a Land field gets the feminine connective followed by "imobilului".
            if (parinte != null && NumeTipuri.ContainsKey(parinte) && parinte != typeof(CGXmlDoc)) {
                descriere += ConstanteCatalog.Spatiu + (Feminin(element) ? ConstanteCatalog.LegaturaFeminin : ConstanteCatalog.LegaturaMasculin) + ConstanteCatalog.Spatiu + Genitiv(parinte);
            }
        }

        return descriere;
    }

    #endregion
    
    #region Functiile regulii

    /// <summary>
    /// Catalogul functiilor: metodele publice statice ale <see cref="RuleHelpers"/>, grupate dupa nume;
    /// supraincarcarile devin variante ale aceleiasi functii.
    /// </summary>
    public static IReadOnlyList<FunctieRegula> Functii => _functii ??= DeschideFunctiile();

    /// <summary>
    /// Filled on first access to Functii. The result is kept for the life of the process.
    /// </summary>
    private static IReadOnlyList<FunctieRegula>? _functii;

    private static IReadOnlyList<FunctieRegula> DeschideFunctiile() {
        // Only static methods declared on RuleHelpers itself are listed, without property
        // accessors, operators or open generic methods. Sorting by metadata token gives a fixed
        // order instead of whatever order GetMethods returns.
        return typeof(RuleHelpers).GetMethods(BindingFlags.Static | BindingFlags.Public)
            .Where(m => !m.IsSpecialName && !m.IsGenericMethodDefinition)
            .OrderBy(m => m.MetadataToken)
            .ToList()
            .GroupBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
            .Select(g => new FunctieRegula {
                Nume = g.First().Name,
                Variante = g.Select(DeschideVarianta).ToList()
            })
            .ToList();
    }

    private static VariantaFunctie DeschideVarianta(MethodInfo metoda) {
        
        var atribut = metoda.GetCustomAttribute<FunctieRegulaAttribute>();

        var parametriReali = metoda.GetParameters();

        // A first parameter that can hold the document is removed from the listed parameters. Any
        // parameter typed object or a base of CGXmlDoc also qualifies, since it can hold the
        // document.
        var parametriiMetodei = parametriReali.Length > 0 && parametriReali[0].ParameterType.IsAssignableFrom(TipDocument)
            ? parametriReali.Skip(1).ToArray() : parametriReali;

        // Attribute names label parameters by position. Parameters past the end of that array fall
        // back to their own names.
        var nume = atribut?.Parametri ?? Array.Empty<string>();
        
        // Without an attribute, the category follows the return type: bool means a check, void
        // means an action, and anything else means a calculation.
        var categorie = atribut?.Categorie ?? (metoda.ReturnType == typeof(Boolean) ? CategorieFunctie.Verificare : metoda.ReturnType == typeof(void) ? CategorieFunctie.Actiune : CategorieFunctie.Calcul);

        return new VariantaFunctie
        {
            Nume = metoda.Name,
            Metoda = metoda,
            Titlu = atribut?.Titlu ?? metoda.Name,
            Descriere = atribut?.Descriere ?? ConstanteCatalog.FaraDescriere,
            Sablon = atribut?.Sablon,
            Exemplu = atribut?.Exemplu,
            Categorie = categorie,
            DeschideFereastra = atribut?.DeschideFereastra ?? false,
            Ascunsa = atribut?.Ascunsa ?? false,
            Parametri = parametriiMetodei.Select((p, index) => new ParametruFunctie(
                p.Name ?? $"{ConstanteCatalog.PrefixParametru}{index}",
                index < nume.Length ? nume[index] : p.Name ?? $"{ConstanteCatalog.PrefixEtichetaParametru}{index + 1}",
                p.ParameterType)).ToList()
        };
    }

    /// <summary>Functia cu numele dat, fara a tine seama de majuscule; <c>null</c> pentru un nume gol.</summary>
    public static FunctieRegula? Functie(string nume) {
        // The lookup trims the name and ignores case, matching how DeschideFunctiile grouped the
        // overloads.
        return string.IsNullOrWhiteSpace(nume)
            ? null : Functii.FirstOrDefault(f => String.Equals(f.Nume, nume.Trim(), StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Variantele care nu sunt ascunse si trec filtrul.</summary>
    public static IEnumerable<VariantaFunctie> Variante(Func<VariantaFunctie, bool> filtru) {
        // Hidden variants never reach the filter, whatever it accepts.
        return Functii.SelectMany(f => f.Variante).Where(v => !v.Ascunsa && filtru(v));
    }

    #endregion
    
    /// <summary>
    /// Guards the _campuri cache that Campuri reads and fills.
    /// </summary>
    private static readonly object _blocare = new();
}
