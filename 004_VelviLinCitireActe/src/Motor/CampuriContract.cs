using VelviLin.CitireActe.Contracte.ModA;

namespace VelviLin.CitireActe.Motor;

/// <summary>
/// Vederi uniforme peste contractul semantic de rezultat (<see cref="CampuriDocument"/>:
/// nume, prenume, CNP, serie + număr, date, adresă) — pentru calibrator și pentru
/// agregarea metricilor.
/// </summary>
public static class CampuriContract
{
    /// <summary>Câmpurile de valoare prezente, indexate pe nume.</summary>
    public static IReadOnlyDictionary<string, Camp> Simple(this CampuriDocument c)
    {
        var d = new Dictionary<string, Camp>();
        // Absent (null) fields are left out, so keys exist only for fields that are present.
        void adauga(string nume, Camp? camp)
        {
            if (camp is not null)
                d[nume] = camp;
        }

        // These key names are the field names used by the calibrator groups and metric
        // aggregation; renaming them breaks the matching with existing calibration files.
        adauga("nume", c.Nume);
        adauga("prenume", c.Prenume);
        adauga("nume_anterior", c.NumeAnterior);
        adauga("cnp", c.Cnp);
        adauga("sex", c.Sex);
        adauga("data_nasterii", c.DataNasterii);
        adauga("loc_nastere", c.LocNastere);
        adauga("cetatenie", c.Cetatenie);
        adauga("serie", c.Serie);
        adauga("numar", c.Numar);
        adauga("numar_document", c.NumarDocument);
        adauga("tara_emitenta", c.TaraEmitenta);
        adauga("emis_de", c.EmisDe);
        adauga("data_emiterii", c.DataEmiterii);
        adauga("data_expirarii", c.DataExpirarii);
        adauga("prenume_tata", c.PrenumeTata);
        adauga("prenume_mama", c.PrenumeMama);
        adauga("valabilitate_resedinta", c.ValabilitateResedinta);
        return d;
    }

    /// <summary>Adresele structurate prezente (domiciliu, reședință).</summary>
    public static IReadOnlyDictionary<string, Adresa> Adrese(this CampuriDocument c)
    {
        var d = new Dictionary<string, Adresa>();
        if (c.Domiciliu is { } dom)
            d["domiciliu"] = dom;
        if (c.Resedinta is { } res)
            d["resedinta"] = res;
        return d;
    }

    /// <summary>Liniile adresei unite pe rânduri, ca valoare compusă; <c>null</c> fără nicio valoare.</summary>
    public static string? Text(this Adresa a)
        => a.LiniiText.Count == 0 || a.LiniiText.All(l => l.Valoare is null)
            ? null
            : string.Join('\n', a.LiniiText.Select(l => l.Valoare));
}
