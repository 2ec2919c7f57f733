namespace VelviLin.CitireActe.Configurare;

using System.Text.Json.Nodes;

/// <summary>
/// Citire lenientă a numerelor din arborele JSON convertit din YAML: un număr
/// care nu încape în int întoarce <c>null</c>, nu overflow.
/// </summary>
public static class JsonNumere
{
    public static double? Real(JsonNode? nod)
    {
        if (nod is not JsonValue v)
            return null;
        // long is tried first so whole numbers keep their exact value until the conversion to
        // double. Beyond 2^53 that conversion rounds.
        if (v.TryGetValue<long>(out var l))
            return l;
        if (v.TryGetValue<int>(out var i))
            return i;
        return v.TryGetValue<double>(out var d) ? d : null;
    }

    /// <summary>int-ul reprezentabil; null dacă nu e număr întreg sau nu încape în int.</summary>
    public static int? Intreg(JsonNode? nod)
    {
        var d = Real(nod);
        // Fractions and out-of-range values give null. For example, 3.0 gives 3, while 3.5 and
        // 3000000000 give null.
        return d is not null && d == Math.Floor(d.Value) && d >= int.MinValue && d <= int.MaxValue
            ? (int)d.Value
            : null;
    }
}
