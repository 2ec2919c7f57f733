using System.Collections.Generic;
using VelviLin.CitireActe.ModA.Adrese;
using VelviLin.CitireActe.Contracte.ModA;

namespace VelviLin.CitireActe.ModA.Extragere;

/// <summary>
/// O valoare extrasa pentru un camp al actului, cu un indice de incredere global
/// final (fuziune doua-straturi) si motivele tehnice care l-au influentat.
/// Paritate cu `CampCitit` din Python (`extragere/campuri.py`). `Validari` poarta
/// validarile de domeniu (NATO/IMO pentru MRZ); gol daca n-au fost aplicate.
/// `Adresa` poarta campurile structurate ale region I/II (numar — numar_str — oras
/// — judet/tara — checksum); null daca nu se aplica.
/// </summary>
public sealed record CampCitit(
    string Camp,
    string Valoare,
    double Incredere,
    string TextBrut,
    IReadOnlyList<string> Motive,
    IReadOnlyList<Contracte.ModA.Validare>? Validari = null,
    AdresaCitita? Adresa = null,
    // SUPER-OCR: read-time — voturile PeMax/Mean a toate pasele de citire,
    // variabilele de proveniența preluate din votul câștigător
    // și acordul bool al celor 2 motoare
    // — null pentru declaratii/mrz/qr/placeholder și macheta-martor.
    IReadOnlyList<(string Valoare, string Sursa, double Incredere)>? Recitiri = null,
    bool? AcordMotoare = null,
    // SUPER-OCR: id-ul motorului care derivă ACEST câmp (macheta-martor
    // PATRAT_ROI_* → "patrat_roi") — null pentru câmpurile extrase
    // dintr-o zonă directă (ex. MRZ).
    string? Derivat = null);

/// <summary>
/// Optiuni configurabile de precizie (paritate cu `OptiuniPrecizie` din Python).
/// </summary>
public sealed record OptiuniPrecizie(
    IReadOnlyList<double> Rotiri,
    IReadOnlySet<string> Critice,
    double PragRecitire = 0.9999)
{
    /// <summary>Campuri care cer atributie aproape sigura (declansa recitire dedicata).</summary>
    public static readonly IReadOnlySet<string> CampuriCritice = new HashSet<string>
    {
        "cnp", "nume", "prenume", "serie", "numar", "numar_document", "data_nasterii",
    };
}
