/*
 * Exercises the shared IDReader instance end to end. One test draws a card's text lines onto a
 * white image with OpenCV, saves it as a temporary PNG, runs it through ProcessImagesAsync and
 * checks the fields fetched back by path with GetResult. The other test gives a path with no file
 * behind it and expects a null result, a count of zero and no stored result.
 */
using EasyOcr_IDReader;
using OpenCvSharp;
using Xunit;

namespace EasyOcrIDReader.Tests;

public class IDReaderTests
{
    [Fact]
    public async Task ProcessImagesAsync_ReadsFieldsFromDrawnCard()
    {
        // A fresh GUID in the name keeps repeated or parallel runs from reading each other's
        // images.
        string path = Path.Combine(Path.GetTempPath(), $"ci_{Guid.NewGuid():N}.png");
        string[] lines =
        {
            "ROMANIA  CARTE DE IDENTITATE",
            "SERIA RX  NR 123456",
            "CNP 1800101123456",
            "Nume/Nom/Last name",
            "POPESCU",
            "Prenume/Prenom/First name",
            "ION",
            "Domiciliu/Adresse/Address",
            "Jud CJ Mun Cluj Napoca",
            "Str Horea nr 12 bl 7 sc 2 et 4 ap 15",
        };
        // Height grows with the line count: 120 + 70 × 10 = 820 px for the ten lines. Each
        // baseline sits 70 px below the previous one, starting at y = 100.
        using (var img = new Mat(120 + 70 * lines.Length, 1500, MatType.CV_8UC3, Scalar.White))
        {
            for (int i = 0; i < lines.Length; i++)
                Cv2.PutText(img, lines[i], new Point(60, 100 + 70 * i), HersheyFonts.HersheyDuplex, 1.5, Scalar.Black, 3);
            img.ImWrite(path);
        }

        try
        {
            int count = await IDReader.Instance.ProcessImagesAsync(new[] { path });
            IdFieldResult r = IDReader.Instance.GetResult(path)!;

            Assert.Equal(1, count);
            Assert.Equal("CARTE DE IDENTITATE", r.TipDocument);
            Assert.Equal(("RX", "123456"), (r.SERIA, r.NUMAR));
            // No line on the card gives the sex, so the expected M can only come from the CNP.
            Assert.Equal(("1800101123456", "M"), (r.CNP, r.SEX));
            Assert.Equal(("POPESCU", "ION"), (r.NUME, r.PRENUME));
            // The county is expected as a full name, although the card shows only the two-letter
            // code after Jud.
            Assert.Equal(("Cluj", "Cluj Napoca", "Horea", "12"), (r.Judet, r.UAT, r.StreetName, r.Number));
            Assert.Equal(("7", "2", "4", "15"), (r.Bloc, r.Scara, r.Etaj, r.Apartment));
        }
        finally
        {
            // This runs even when an assertion fails, so the temporary image never outlives the
            // test.
            File.Delete(path);
        }
    }

    [Fact]
    public async Task ProcessImagesAsync_MissingFileGivesNullAndIsNotCounted()
    {
        string path = Path.Combine(Path.GetTempPath(), $"lipsa_{Guid.NewGuid():N}.png");

        Assert.Null(await IDReader.Instance.ProcessSingleImageAsync(path));
        Assert.Equal(0, await IDReader.Instance.ProcessImagesAsync(new[] { path }));
        Assert.Null(IDReader.Instance.GetResult(path));
    }
}
