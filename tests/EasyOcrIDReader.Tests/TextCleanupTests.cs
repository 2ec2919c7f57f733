/*
 * Checks that CleanupText repairs typical OCR slips, such as lost diacritics, misread letters and
 * a garbled field label. Text that is already right, like a CNP line or a plain surname, must come
 * back unchanged.
 */
using EasyOcr_IDReader;
using Xunit;

namespace EasyOcrIDReader.Tests;

public class TextCleanupTests
{
    [Theory]
    [InlineData("Bucure?ti", "București")]
    [InlineData("Numo Nomllasl name", "Nume/Nom/Last name")]
    [InlineData("Ploiesti", "Ploiești")]
    [InlineData("POPESCV", "POPESCU")]
    [InlineData("CNP 1800101123456", "CNP 1800101123456")]
    [InlineData("NEMES", "NEMES")]
    public void CleanupText_CorrectsOcrSlips(string ocr, string expected)
    {
        Assert.Equal(expected, new TextCleanup().CleanupText(ocr));
    }
}
