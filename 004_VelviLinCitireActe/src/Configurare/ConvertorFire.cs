/*
 * Maps the "fire" setting between JSON and int?, where null stands for automatic. Reading accepts
 * the string "auto", JSON null or a number. Writing emits the number when one is set, otherwise
 * the string "auto".
 */
namespace VelviLin.CitireActe.Configurare;

using System.Text.Json;
using System.Text.Json.Serialization;

/// <summary>„fire”: „auto” (null) sau un număr întreg.</summary>
internal sealed class ConvertorFire : JsonConverter<int?>
{
    public override int? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        switch (reader.TokenType)
        {
            case JsonTokenType.String when reader.GetString() == "auto":
                return null;
            case JsonTokenType.Number:
                return reader.GetInt32();
            case JsonTokenType.Null:
                return null;
        }
        // Any other token ends here, including strings other than exactly "auto".
        throw new JsonException("„fire” este „auto” sau un număr întreg.");
    }

    public override void Write(Utf8JsonWriter writer, int? value, JsonSerializerOptions options)
    {
        if (value is { } fire)
        {
            writer.WriteNumberValue(fire);
            return;
        }
        writer.WriteStringValue("auto");
    }
}
