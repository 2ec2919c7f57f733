/*
 * Tests the document model and loaders that sit under the editor. It covers reading a CGXML file,
 * saving it and reading it back, and the round trip through the database node with its file
 * identity. It also checks the shipped nomenclatures in DataLoader, polygon area, and the filling
 * of missing configuration keys. Rezumat flattens every checked field into one pipe-separated
 * string, so comparing two documents takes a single equality check.
 */
using System.Xml.Linq;
using ConfigLoader;
using DocumentManager;
using DxfClasses;
using Xunit;

namespace VelviLin.Tests;

public class CgxmlModelTests
{
    // Un imobil: teren cu adresă și contur, două parcele, o clădire, o înscriere cu act și două persoane.
    private const string Cgxml = """
        <CGXML>
          <Address><ADDRESSID>7</ADDRESSID><SIRUTA>1026</SIRUTA><INTRAVILAN>true</INTRAVILAN><STREETNAME>Unirii</STREETNAME><POSTALNUMBER>3</POSTALNUMBER></Address>
          <Land><LANDID>120</LANDID><ADDRESSID>7</ADDRESSID><E2IDENTIFIER>50321</E2IDENTIFIER><MEASUREDAREA>1000</MEASUREDAREA><LEGALAREA>998</LEGALAREA><NOTES>gard</NOTES></Land>
          <Points><LANDID>120</LANDID><NO>1</NO><X>0</X><Y>0</Y></Points>
          <Points><LANDID>120</LANDID><NO>2</NO><X>40</X><Y>0</Y></Points>
          <Points><LANDID>120</LANDID><NO>3</NO><X>40</X><Y>25</Y></Points>
          <Points><LANDID>120</LANDID><NO>4</NO><X>0</X><Y>25</Y></Points>
          <Parcel><PARCELID>1</PARCELID><LANDID>120</LANDID><NUMBER>1</NUMBER><USECATEGORY>CC</USECATEGORY><INTRAVILAN>true</INTRAVILAN><MEASUREDAREA>600</MEASUREDAREA></Parcel>
          <Parcel><PARCELID>2</PARCELID><LANDID>120</LANDID><NUMBER>2</NUMBER><USECATEGORY>A</USECATEGORY><INTRAVILAN>false</INTRAVILAN><MEASUREDAREA>400</MEASUREDAREA></Parcel>
          <Building><BUILDINGID>5</BUILDINGID><LANDID>120</LANDID><BUILDNO>1</BUILDNO><BUILDINGDESTINATION>CL</BUILDINGDESTINATION><MEASUREDAREA>80</MEASUREDAREA><LEVELSNO>2</LEVELSNO></Building>
          <Deed><DEEDID>3</DEEDID><DEEDNUMBER>155</DEEDNUMBER><DEEDDATE>2001-05-12</DEEDDATE></Deed>
          <Person><PERSONID>1</PERSONID><FIRSTNAME>Ion</FIRSTNAME><LASTNAME>Pop</LASTNAME><IDCODE>1800101010011</IDCODE><ADDRESSID>7</ADDRESSID></Person>
          <Person><PERSONID>2</PERSONID><FIRSTNAME>Ana</FIRSTNAME><LASTNAME>Pop</LASTNAME><IDCODE>2800101010012</IDCODE></Person>
          <Registration><REGISTRATIONID>9</REGISTRATIONID><RIGHTTYPE>PROPRIETATE</RIGHTTYPE><ACTUALQUOTA>1/2</ACTUALQUOTA><DEEDID>3</DEEDID></Registration>
          <RegistrationXEntity><REGISTRATIONID>9</REGISTRATIONID><LANDID>120</LANDID></RegistrationXEntity>
          <RegistrationXEntity><REGISTRATIONID>9</REGISTRATIONID><PERSONID>1</PERSONID></RegistrationXEntity>
          <RegistrationXEntity><REGISTRATIONID>9</REGISTRATIONID><PERSONID>2</PERSONID></RegistrationXEntity>
        </CGXML>
        """;

    /// <summary>
    /// Single() on registrations and buildings throws unless exactly one was loaded, so the summary
    /// also checks those counts. Each link is written as its type followed by its id, for example
    /// LAND120.
    /// </summary>
    private static string Rezumat(CGXmlDoc d)
    {
        var r = d.registrations.Single();
        return string.Join("|", d.land.landId, d.electronicID, d.land.Area, d.land.legalArea, d.land.notes, d.land.address.Siruta,
            d.land.address.Intravilan, d.land.Vertices.Count, string.Join(",", d.parcels.Select(p => $"{p.number}:{p.useCat}:{p.intravilan}:{p.Area}")),
            d.buildings.Single().buildingId, d.buildings.Single().levelsNo, r.RightType, r.ActualQuota, r.deed.DeedNumber,
            string.Join(",", r.Persons.Select(p => p.IdCode + p.FirstName)), r.Persons[0].Address?.StreetName,
            string.Join(",", r.registrationXEntities.Select(x => x.type + x.reffrId)));
    }

    [Fact]
    public void FisierulCgxmlSeCitesteSeSalveazaSiSeRecitesteLaFel()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        string cale = Path.Combine(dir, "120.cgxml"), copie = Path.Combine(dir, "copie.cgxml");
        File.WriteAllText(cale, Cgxml);

        var doc = new CGXmlDoc();
        doc.LoadFromFile(cale);
        // The expected value traces the sample field by field: E2IDENTIFIER becomes electronicID
        // 50321, the four points give 4 vertices, and the first person's address 7 gives the
        // street Unirii. Only the land link, LAND120, appears in registrationXEntities; the two
        // person links show up as Persons instead.
        Assert.Equal("120|50321|1000|998|gard|1026|True|4|1:CC:True:600,2:A:False:400|5|2|PROPRIETATE|1/2|155|1800101010011Ion,2800101010012Ana|Unirii|LAND120", Rezumat(doc));
        Assert.True(doc.ActiveIeID);

        // The second argument to SaveTo comes back as AppDate on the registration after reloading.
        doc.SaveTo(copie, "01.02.2024");
        var reluat = new CGXmlDoc();
        reluat.LoadFromFile(copie);
        Assert.Equal(Rezumat(doc), Rezumat(reluat));
        Assert.Equal("01.02.2024", reluat.registrations[0].AppDate);
    }

    [Fact]
    public void NodulDinBazaDeDatePastreazaContinutulSiIdentitatea()
    {
        // The id passed to the constructor is what ToDatabaseNode writes as the id attribute. The
        // node is turned into text and parsed again, so the string form is tested as well.
        var doc = new CGXmlDoc(120);
        doc.LoadFrom(XElement.Parse(Cgxml));
        doc.AplicaIdentitatea(new CGXmlDoc.IdentitateDesen { NrDosar = "004829", dosarPieceNR = "1" });

        var nod = XElement.Parse(doc.ToDatabaseNode().ToString());
        Assert.Equal("120", (string)nod.Attribute("id"));
        var reluat = new CGXmlDoc(120);
        reluat.LoadFrom(nod);
        // IncarcaIdentitateaDinBazaDeDate returns true when the node carries the identity. Here
        // that restores NrDosar and dosarPieceNR, while ieDesen stays null because it was never
        // set.
        Assert.True(reluat.IncarcaIdentitateaDinBazaDeDate(nod));
        Assert.Equal(Rezumat(doc), Rezumat(reluat));
        Assert.Equal(("004829", "1", (string?)null), (reluat.NrDosar, reluat.dosarPieceNR, reluat.ieDesen));
        // Un nod fără identitate cere citirea ei din desen.
        Assert.False(reluat.IncarcaIdentitateaDinBazaDeDate(new XElement("doc", new XAttribute("id", 120))));
    }

    [Fact]
    public void DataLoaderCitesteNomenclatoareleLivrate()
    {
        // UseCat maps a use code to its name. TipuriDrept entries carry the flags Partea2 and
        // CereValoare. The first commune of Judet "1" must list SIRUTA 1026, which in turn must
        // point back to the same UAT and have a postal code in ZipCodes.
        var d = DataLoader.Instance;
        Assert.Equal("Curți construcții", d.UseCat["CC"]);
        Assert.True(d.TipuriDrept["PROPRIETATE"].Partea2);
        Assert.True(d.TipuriDrept["IPOTECA"].CereValoare);
        var uat = d.Comune[d.Judete["1"].Comune.First()];
        Assert.Contains("1026", uat.Localitati);
        Assert.Equal(uat.UAT, d.Localitati["1026"].UAT);
        Assert.Equal("510001", d.ZipCodes["1026"]);
    }

    /// <summary>
    /// A closed 50 by 50 square must have an area of 2500.
    /// </summary>
    [Fact]
    public void AriaUnuiPatratDin50DeMetri() =>
        Assert.Equal(2500, new Polyline([new(0, 0), new(50, 0), new(50, 50), new(0, 50)]).Area);

    [Fact]
    public void CheileLipsaDinConfigurareSeCompleteaza()
    {
        string dir = Directory.CreateTempSubdirectory().FullName;
        // The file sets only xmlCGName. PatchMissingKeys adds the keys missing from
        // ConfigurareImplicita and returns their names. A key that is already present is left out
        // of that list and keeps its value after Config.Load.
        File.WriteAllText(Path.Combine(dir, Config.NumeFisier), "<config><fisiere><xmlCGName>baza.xml</xmlCGName></fisiere></config>");

        var adaugate = ConfigFormat.PatchMissingKeys(Path.Combine(dir, Config.NumeFisier), Config.ConfigurareImplicita());
        Assert.Contains("dxfFolder", adaugate);
        Assert.DoesNotContain("xmlCGName", adaugate);
        Config.Load(dir);
        Assert.Equal("baza.xml", Config.values["xmlCGName"]);
        Assert.Equal("desene", Config.values["dxfFolder"]);
    }
}
