namespace VelviLin;

/// <summary>Un candidat de valoare din nomenclator, cu scorul său.</summary>
public sealed record CandidatNomenclator(string IdCatalog, string Denumire, double Scor);
