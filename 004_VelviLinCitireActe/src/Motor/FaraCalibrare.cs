using VelviLin.CitireActe.ModA.Extragere;

namespace VelviLin.CitireActe.Motor;

/// <summary>
/// Calibratorul care nu calibrează (SPEC0004 §19): încrederea citită trece neschimbată,
/// iar niciun câmp nu are prag de acceptare.
///
/// <para>Română, fără diacritice, ca orice cheie care circulă (SPEC0004 §26).</para>
/// </summary>
public sealed class FaraCalibrare : ICalibratorIncredere
{
    /// <summary>„necalibrat", exact cum scrie SPEC0004 §24 — ieșirile care trec pe aici
    /// nu au fost calibrate pe nimic.</summary>
    public string Versiune => "necalibrat";

    /// <summary>
    /// Returns the raw read confidence whatever the field, so the value keeps whatever range the
    /// reader produced.
    /// </summary>
    public double Calibreaza(string camp, CampCitit citit) => citit.Incredere;

    /// <summary>
    /// Null means no acceptance threshold for any field, not a threshold of zero.
    /// </summary>
    public double? Prag(string camp) => null;
}
