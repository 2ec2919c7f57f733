using System;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelviLin.CitireActe.Contracte;

/// <summary>
/// Opțiunile unice de serializare a contractelor modulului — snake_case la nume de câmp, enumerări ca text
/// snake_case, fără null-uri, encoder minim (diacriticele fără escape-uri).
/// </summary>
public static class ContracteJson
{
    /// <summary>Opțiunile de bază: snake_case la câmp, ignorare null, encoder minim pentru diacritice.</summary>
    public static JsonSerializerOptions Optiuni { get; } = Creeaza(false);

    /// <summary>Aceleași opțiuni, cu scriere indentată.</summary>
    public static JsonSerializerOptions OptiuniIndentate { get; } = Creeaza(true);

    private static JsonSerializerOptions Creeaza(bool indentat)
    {
        var o = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower,
            DictionaryKeyPolicy = null,   // chei opace, nu se transformă în snake_case.
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            WriteIndented = indentat,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            RespectNullableAnnotations = true,   // un non-null emis ca null e refuzat la serializare/deserializare
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.SnakeCaseLower, false) },
        };
        // Freezing the options stops any caller from changing the shared format after first use.
        o.MakeReadOnly(true);
        return o;
    }

    public static string Serializeaza<T>(T valoare, bool indentat = false) =>
        JsonSerializer.Serialize(valoare, indentat ? OptiuniIndentate : Optiuni);

    public static T Deserializeaza<T>(string json)
    {
        var rezultat = JsonSerializer.Deserialize<T>(json, Optiuni);
        // The JSON literal null deserializes to null for reference types, so it is rejected here
        // instead of reaching callers.
        if (rezultat is null) throw new JsonException("Documentul JSON este gol.");
        return rezultat;
    }
}

/// <summary>Variantă de enum emisă în majuscule snake_case (DXF_LINE etc.).</summary>
public sealed class ConvertorMajuscule<T> : JsonStringEnumConverter<T> where T : struct, System.Enum
{
    /// <summary>
    /// Example: a member DxfLine is written as "DXF_LINE"; integer values are rejected as in the
    /// shared options.
    /// </summary>
    public ConvertorMajuscule() : base(JsonNamingPolicy.SnakeCaseUpper, false) { }
}

/// <summary>Un punct 2D ca tablou compact <c>[x, y]</c>; coordonatele se scriu rotunjite la 2 zecimale.</summary>
[JsonConverter(typeof(ConvertorPunct))]
public readonly record struct Punct(double X, double Y);

internal sealed class ConvertorPunct : JsonConverter<Punct>
{
    public override Punct Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        if (reader.TokenType != JsonTokenType.StartArray) throw new JsonException("Un punct se scrie [x, y].");
        // GetDouble throws if the token is not a number, so [x] or ["a", 1] fail before the length
        // check.
        reader.Read(); var x = reader.GetDouble();
        reader.Read(); var y = reader.GetDouble();
        // This read must reach EndArray; a third coordinate leaves a Number token and is rejected
        // below.
        reader.Read(); // EndArray
        if (reader.TokenType != JsonTokenType.EndArray)
            throw new JsonException("Un punct are exact două coordonate.");
        return new Punct(x, y);
    }

    public override void Write(Utf8JsonWriter writer, Punct value, JsonSerializerOptions options)
    {
        writer.WriteStartArray();
        // Rounding happens only on write, so 1.005 reads back as a different value; a round trip
        // is not exact.
        writer.WriteNumberValue(Math.Round(value.X, 2));
        writer.WriteNumberValue(Math.Round(value.Y, 2));
        writer.WriteEndArray();
    }
}
