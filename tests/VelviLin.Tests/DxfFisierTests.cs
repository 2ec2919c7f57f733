/*
 * Round-trips a hand-written R2000 DXF through DxfFisier. Loading must give a closed polyline with
 * a bulge, MTEXT reduced to plain text, and the expected layers. After a text edit, saving must
 * create a backup copy and keep the block definition, the INSERT and the HATCH. The second test
 * checks that a file that is not DXF gives null from DxfDocument.Load but makes DxfFisier.Incarca
 * throw.
 */
using netDxf;
using VelviLin.Core.DxfEditor;
using Xunit;

namespace VelviLin.Tests;

public class DxfFisierTests
{
    // Desen R2000: LWPOLYLINE închisă cu bulge, TEXT, MTEXT și LINE pe două layere, plus un bloc
    // cu INSERT-ul lui și un HATCH, pe care stand-in-ul netDxf nu le modelează.
    private const string Desen =
        "0|SECTION|2|HEADER|9|$ACADVER|1|AC1015|9|$HANDSEED|5|40|0|ENDSEC|0|SECTION|2|TABLES|" +
        "0|TABLE|2|LAYER|5|2|100|AcDbSymbolTable|70|2|" +
        "0|LAYER|5|10|330|2|100|AcDbSymbolTableRecord|100|AcDbLayerTableRecord|2|0|70|0|62|7|6|Continuous|" +
        "0|LAYER|5|11|330|2|100|AcDbSymbolTableRecord|100|AcDbLayerTableRecord|2|PARCELE|70|0|62|1|6|Continuous|0|ENDTAB|" +
        "0|TABLE|2|BLOCK_RECORD|5|1|100|AcDbSymbolTable|70|2|" +
        "0|BLOCK_RECORD|5|1F|330|1|100|AcDbSymbolTableRecord|100|AcDbBlockTableRecord|2|*Model_Space|" +
        "0|BLOCK_RECORD|5|30|330|1|100|AcDbSymbolTableRecord|100|AcDbBlockTableRecord|2|BORNA|0|ENDTAB|0|ENDSEC|" +
        "0|SECTION|2|BLOCKS|0|BLOCK|5|31|330|30|100|AcDbEntity|8|0|100|AcDbBlockBegin|2|BORNA|70|0|10|0|20|0|30|0|3|BORNA|" +
        "0|CIRCLE|5|32|330|30|100|AcDbEntity|8|0|100|AcDbCircle|10|0|20|0|30|0|40|0.5|" +
        "0|ENDBLK|5|33|330|30|100|AcDbEntity|8|0|100|AcDbBlockEnd|0|ENDSEC|0|SECTION|2|ENTITIES|" +
        "0|LWPOLYLINE|5|20|330|1F|100|AcDbEntity|8|PARCELE|100|AcDbPolyline|90|3|70|1|10|0|20|0|42|0.5|10|10|20|0|10|10|20|10|" +
        "0|TEXT|5|21|330|1F|100|AcDbEntity|8|PARCELE|100|AcDbText|10|5|20|5|30|0|40|2.5|1|12|100|AcDbText|" +
        "0|MTEXT|5|22|330|1F|100|AcDbEntity|8|0|100|AcDbMText|10|1|20|2|30|0|40|1|71|1|1|{\\H2x;Nr.} cad|" +
        "0|LINE|5|23|330|1F|100|AcDbEntity|8|0|100|AcDbLine|10|0|20|0|30|0|11|3|21|4|31|0|" +
        "0|INSERT|5|24|330|1F|100|AcDbEntity|8|0|100|AcDbBlockReference|2|BORNA|10|2|20|2|30|0|" +
        "0|HATCH|5|25|330|1F|100|AcDbEntity|8|PARCELE|100|AcDbHatch|10|0|20|0|30|0|210|0|220|0|230|1|2|SOLID|70|1|71|0|91|0|75|0|76|1|98|0|" +
        "0|ENDSEC|0|SECTION|2|OBJECTS|0|DICTIONARY|5|C|330|0|100|AcDbDictionary|0|ENDSEC|0|EOF";

    [Fact]
    public void TextulSchimbatSeSalveazaIarBloculSiHasuraRaman()
    {
        var cale = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dxf");
        File.WriteAllText(cale, Desen.Replace('|', '\n') + "\n");
        try
        {
            var doc = DxfFisier.Incarca(cale);
            var parcela = Assert.Single(doc.Entities.Polylines2D);
            Assert.True(parcela.IsClosed);
            Assert.Equal(0.5, parcela.Vertexes[0].Bulge);
            // The MTEXT value {\H2x;Nr.} cad must come back as "Nr. cad" once the height
            // formatting is removed.
            Assert.Equal("Nr. cad", Assert.Single(doc.Entities.MTexts).PlainText());
            Assert.Equal("0", Assert.Single(doc.Entities.Lines).Layer.Name);
            Assert.Single(doc.Entities.Texts).Value = "27";

            // Salveaza returns a result that carries the path of the backup copy it made.
            var rezultat = DxfFisier.Salveaza(doc, cale);

            Assert.True(File.Exists(rezultat.CopieSiguranta));
            var reincarcat = DxfFisier.Incarca(cale);
            Assert.Equal("27", Assert.Single(reincarcat.Entities.Texts).Value);
            Assert.Equal("PARCELE", reincarcat.Entities.Texts.Single().Layer.Name);
            Assert.Single(reincarcat.Entities.Inserts);
            Assert.Single(reincarcat.Entities.Hatches);
            // The raw text is checked to confirm the BORNA block definition was written back to
            // the file.
            Assert.Contains("AcDbBlockBegin\n2\nBORNA", File.ReadAllText(cale));
        }
        finally
        {
            File.Delete(cale);
            File.Delete(DxfFisier.CaleCopieSiguranta(cale));
        }
    }

    [Fact]
    public void UnFisierCareNuEDxfDaNull()
    {
        var cale = Path.GetTempFileName();
        // The file ends with an EOF line but has no sections.
        File.WriteAllText(cale, "nu este un desen\nEOF\n");
        try
        {
            Assert.Null(DxfDocument.Load(cale));
            Assert.Throws<DxfFisierException>(() => DxfFisier.Incarca(cale));
        }
        finally
        {
            File.Delete(cale);
        }
    }
}
