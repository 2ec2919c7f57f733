/*
 * Checks the fields RomanianIdParser extracts from OCR text lines of a Romanian identity card: the
 * CNP and the sex taken from it, series and number, surname and given name, and the address split
 * into county, locality and street parts. Every test builds its input through Parse, which turns
 * each string into one OcrEntry, so a test only lists text lines in reading order and then
 * compares IdFieldResult fields as tuples.
 */
using EasyOcr_IDReader;
using OpenCvSharp;
using Xunit;

namespace EasyOcrIDReader.Tests;

public class RomanianIdParserTests
{
    // One entry per line, stacked as IDReader stacks them.
    private static IdFieldResult Parse(params string[] lines) =>
        new RomanianIdParser().Parse(lines.Select((t, i) => new OcrEntry(t,
            new[] { new Point2f(0, 25 * i), new Point2f(100, 25 * i), new Point2f(100, 25 * i + 20), new Point2f(0, 25 * i + 20) })).ToList());

    /// <summary>
    /// The two cases differ only in the first CNP digit: 1 is expected to give M and 2 to give F.
    /// </summary>
    [Theory]
    [InlineData("1800101123456", "M")]
    [InlineData("2800101123456", "F")]
    public void Parse_CnpGivesSex(string cnp, string sex)
    {
        var r = Parse("CNP " + cnp);

        Assert.Equal((cnp, sex), (r.CNP, r.SEX));
    }

    [Theory]
    [InlineData("RX123456", "RX", "123456")]
    [InlineData("SERIA XT|NR 654321", "XT", "654321")]
    [InlineData("RO|NR 654321|KX", "KX", "654321")]
    public void Parse_SeriesAndNumber(string lines, string seria, string numar)
    {
        // Each InlineData string holds several OCR lines separated by '|'. In the third case the
        // series KX comes on the line after the number, and the test still expects it to be found.
        var r = Parse(lines.Split('|'));

        Assert.Equal((seria, numar), (r.SERIA, r.NUMAR));
    }

    [Fact]
    public void Parse_NameOnItsLabelsLine()
    {
        var r = Parse("Nume/Nom/Last name POPESCU", "Prenume/Prenom/First name ION");

        Assert.Equal(("POPESCU", "ION"), (r.NUME, r.PRENUME));
    }

    [Fact]
    public void Parse_AddressParts()
    {
        var r = Parse("Domiciliu", "Jud CJ Com Floresti Sat Luna", "Str Horea nr 12A bl C4 sc B et 3 ap 14");

        // The code CJ is expected to come back as the county name Cluj, while the text after Com
        // and Sat fills UAT and Localitate.
        Assert.Equal(("Cluj", "Floresti", "Luna"), (r.Judet, r.UAT, r.Localitate));
        // The street type is expected upper-cased, and the house number keeps its letter suffix.
        Assert.Equal(("STR", "Horea", "12A"), (r.StreetType, r.StreetName, r.Number));
        Assert.Equal(("C4", "B", "3", "14"), (r.Bloc, r.Scara, r.Etaj, r.Apartment));
    }

    [Fact]
    public void Parse_AddressWithFullLabels()
    {
        // Full labels such as Judet, numarul, bloc and scara are expected to work like their short
        // forms, and the two-word street name ends where numarul begins.
        var r = Parse("Domiciliu", "Judet Arges Com Floresti", "Str Aprodu Nicolae numarul 5 bloc A2 scara C ap 3");

        Assert.Equal(("Arges", "Aprodu Nicolae", "5"), (r.Judet, r.StreetName, r.Number));
        Assert.Equal(("A2", "C"), (r.Bloc, r.Scara));
    }
}
