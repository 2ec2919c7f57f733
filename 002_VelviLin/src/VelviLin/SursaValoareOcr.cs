namespace VelviLin;

/// <summary>De unde vine valoarea unui câmp de verificat.</summary>
public enum SursaValoareOcr
{
    /// <summary>Valoare implicită (nimic citit).</summary>
    Implicit,
    /// <summary>Citită din act.</summary>
    Citire,
    /// <summary>Derivată din alte câmpuri (județ, cod poștal...).</summary>
    Derivat,
    /// <summary>Preluată din lista de persoane.</summary>
    PersoaneLista,
}
