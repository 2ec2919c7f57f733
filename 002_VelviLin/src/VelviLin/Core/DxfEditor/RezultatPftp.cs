/*
 * Holds the outcome of one run as settable counters and totals, a default layer name, and get-only
 * lists of new text entities, replaced entities, table rows and warnings, with RandPftp as the row
 * type.
 */
using System.Collections.Generic;
using netDxf.Entities;
using netDxf.Tables;

namespace VelviLin.Core.DxfEditor;

public sealed class RezultatPftp
{
    /// <summary>
    /// Init-only, so the name can be changed only when the object is created; otherwise it stays
    /// "Text Vectorizat".
    /// </summary>
    public string NumeLayer { get; init; } = "Text Vectorizat";
    public Layer? LayerNou { get; set; }
    public int Imobile { get; set; }
    public int ImobileRezolvate { get; set; }
    public int Surse { get; set; }
    public int SurseFolosite { get; set; }
    public int SurseOrfane { get; set; }

    public int PoliliniiFaraText { get; set; }

    public int PoliliniiCuTexteMultiple { get; set; }
    public int Schimburi { get; set; }
    public int TinteLargite { get; set; }
    public long DurataMs { get; set; }
    public double AcoperireMedie { get; set; }

    public double RezervaTotala { get; set; }

    public double RezervaFolosita { get; set; }

    /// <summary>
    /// The lists start empty and have no setters, so callers fill them with Add instead of
    /// replacing them.
    /// </summary>
    public List<Text> TexteNoi { get; } = [];
    public List<EntityObject> TexteInlocuite { get; } = [];
    public List<RandPftp> Randuri { get; } = [];

    public List<string> Avertismente { get; } = [];
}

public sealed class RandPftp
{
    public string Lista { get; init; } = "";
    public string Imobil { get; init; } = "";
    public double Arie { get; init; }
    public double Acoperire { get; init; }
}
