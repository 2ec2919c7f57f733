namespace VelviLin.CitireActe.Contracte.ModA;

/// <summary>Starea unui câmp. Primele patru le emite motorul; celelalte le pune verificarea
/// din aplicație (reconciliere, ajustare manuală).</summary>
public enum StareCamp
{
    Acceptat, DeVerificat, Nerezolvat, Lipsa,
    Ok, AjustatManual, Reconciliat, Neconcordanta, Incert, Necitit,
}

/// <summary>Problemele de calitate ale unei imagini.</summary>
public enum ProblemaCalitate { Neclar, ContrastMic, Reflexii, RezolutieMica }

/// <summary>De unde vine rasterul paginii.</summary>
public enum SursaRaster { ImagineIncorporata, Randare }

/// <summary>Rezultatul unei reguli de validare.</summary>
public enum RezultatValidare { Trecut, Picat, AcordatComplet, Eroare }

/// <summary>Motivul unui grup de documente.</summary>
public enum MotivGrup { FataVerso, CnpIdentic, Document }

/// <summary>Providerul de inferență folosit efectiv.</summary>
public enum ProviderInferenta { Cpu, DirectMl, Cuda, OpenVino }

/// <summary>Tipul sursei procesate.</summary>
public enum TipSursa { Pdf, Imagine }

/// <summary>Starea finală a procesării.</summary>
public enum StareProcesare { Complet, Partial, Respins }

/// <summary>Rolul unei regiuni marcate pe pagină.</summary>
public enum RolRegiune { Valoare }

/// <summary>Formatul zonei MRZ.</summary>
public enum FormatZonaMrz { Td1, Td2, Td3 }

/// <summary>Codurile motivelor (vezi Motor.CoduriMotive); se scriu SNAKE_UPPER.</summary>
public enum CodMotiv
{
    CalitateInsuficienta, IncredereSubPrag, DezacordMotoare, ValidareEsuata, MrzDiscordant,
    MrzCifraControl, CnpCifraControl, CnpDiscordantDataNasterii, CnpDiscordantSex, DateIncoerente,
    FataVersoDiscordant, UatNerezolvat, UatAmbiguu, TipIncert, BugetTimpDepasit, PaginaNeprocesata,
    AncorePutine, AtribuireAmbigua, RandComun, RanduriSuprapuse, VariantaAmbigua,
    RandDepasesteRegiunea, RandLipsa, PozitieNeasteptata, RanduriDistantate, TextNecitit,
    FormatInvalid, AdresaNeconforma, AdresaIncompleta,
}
