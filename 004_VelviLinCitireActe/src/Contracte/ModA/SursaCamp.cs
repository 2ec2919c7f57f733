using System.Text.Json.Serialization;

namespace VelviLin.CitireActe.Contracte.ModA;

/// <summary>Un semnal extras pe ramura unui motor; agregatorul decide pentru noi.
/// Text = valoarea brută extrasă; Incredere ∈ [0;1].</summary>
public sealed record SursaCamp(
    string Motor,            // RapidFuzz|LightGlue|LayoutLmPdf|LayoutLmOcr|Semnal|VitDocHeader / StrazileRecomandate|BaselinePdfDirect / Mock
    [property: JsonIgnore(Condition = JsonIgnoreCondition.Never)] string? Text,
    double Incredere,
    string? Varianta = null);  // lexicală: exact / diacritice / fuzz / rege*; nullable: echivalent cu ctorul vechi
