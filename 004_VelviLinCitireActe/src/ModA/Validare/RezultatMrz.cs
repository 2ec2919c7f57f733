namespace VelviLin.CitireActe.ModA.Validare;

/// <summary>Formatul ICAO al zonei MRZ.</summary>
public enum FormatMrz { TD1, TD2, TD3 }

/// <summary>Un câmp MRZ cu rezultatul cifrei lui de control (null: câmpul nu are cifră).</summary>
public sealed record CampMrz(string Valoare, bool? CifraCorecta = null);

/// <summary>Zona MRZ despărțită în câmpuri, cu cifrele de control verificate.</summary>
public sealed record RezultatMrz(
    FormatMrz Format,
    string Tip,
    string Emitent,
    string Nume,
    string Prenume,
    CampMrz NumarDocument,
    string Nationalitate,
    CampMrz DataNasterii,
    char? Sex,
    CampMrz DataExpirarii,
    CampMrz DateOptionale1,
    string DateOptionale2,
    bool ControlCompus)
{
    /// <summary>Toate cifrele de control cunoscute și cifra compusă sunt corecte.</summary>
    public bool EsteValid =>
        ControlCompus && new[] { NumarDocument, DataNasterii, DataExpirarii, DateOptionale1 }
            .All(c => c.CifraCorecta != false);
}

/// <summary>Cum se numără expirarea unei perioade: de la emitere sau la ziua de naștere.</summary>
public enum ExpirareValabilitate { DupaEmitere, LaZiuaDeNastere }
