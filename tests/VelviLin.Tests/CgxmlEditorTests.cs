/*
 * Tests the CGXML editing view model against one small sample document. Deschide writes the sample
 * to a fresh temporary file, loads it into a CGXmlDoc and wraps it in DocumentCgxmlVM together
 * with a nomenclature snapshot. Edits are made on view-model fields and reach the model only after
 * AplicaInModel; saving and reloading must then show them. The tests also check that Istoric undo
 * and redo restore values and flags, that choice lists come from the nomenclatures, and that the
 * county, UAT and locality fields cascade. The last test maps a rule-engine result, computed on a
 * copy of the model, back to the edited parcel.
 */
using ConfigLoader;
using DocumentManager;
using VelviLin.Core.CgxmlEditor;
using VelviLin.Core.CgxmlEditor.Nomenclatoare;
using System.Xml.Linq;
using VelviLin.Core.CgxmlEditor.Validare;
using Xunit;

namespace VelviLin.Tests;

public class CgxmlEditorTests
{
    // Un teren cu o parcelă, o clădire și o înscriere cu un proprietar.
    private const string Cgxml = """
        <CGXML>
          <Address><ADDRESSID>7</ADDRESSID><SIRSUP>1017</SIRSUP><SIRUTA>1026</SIRUTA><INTRAVILAN>true</INTRAVILAN></Address>
          <Land><LANDID>120</LANDID><ADDRESSID>7</ADDRESSID><MEASUREDAREA>1000</MEASUREDAREA></Land>
          <Points><LANDID>120</LANDID><NO>1</NO><X>0</X><Y>0</Y></Points>
          <Points><LANDID>120</LANDID><NO>2</NO><X>40</X><Y>0</Y></Points>
          <Points><LANDID>120</LANDID><NO>3</NO><X>40</X><Y>25</Y></Points>
          <Parcel><PARCELID>1</PARCELID><LANDID>120</LANDID><NUMBER>1</NUMBER><USECATEGORY>CC</USECATEGORY><MEASUREDAREA>500</MEASUREDAREA></Parcel>
          <Building><BUILDINGID>5</BUILDINGID><LANDID>120</LANDID><BUILDNO>1</BUILDNO><BUILDINGDESTINATION>CL</BUILDINGDESTINATION></Building>
          <Deed><DEEDID>3</DEEDID><DEEDNUMBER>155</DEEDNUMBER></Deed>
          <Person><PERSONID>1</PERSONID><FIRSTNAME>Ion</FIRSTNAME><LASTNAME>Pop</LASTNAME></Person>
          <Registration><REGISTRATIONID>9</REGISTRATIONID><RIGHTTYPE>PROPRIETATE</RIGHTTYPE><DEEDID>3</DEEDID></Registration>
          <RegistrationXEntity><REGISTRATIONID>9</REGISTRATIONID><LANDID>120</LANDID></RegistrationXEntity>
          <RegistrationXEntity><REGISTRATIONID>9</REGISTRATIONID><PERSONID>1</PERSONID></RegistrationXEntity>
        </CGXML>
        """;

    /// <summary>
    /// Each call creates its own temporary directory, so no two tests share a file. The path is
    /// returned so a test can save over the same file and load it again.
    /// </summary>
    private static (DocumentCgxmlVM Vm, string Cale) Deschide()
    {
        string cale = Path.Combine(Directory.CreateTempSubdirectory().FullName, "120.cgxml");
        File.WriteAllText(cale, Cgxml);
        var doc = new CGXmlDoc();
        doc.LoadFromFile(cale);
        // The snapshot is built from the shared DataLoader.Instance, so option lists and names
        // come from the shipped nomenclature data.
        return (new DocumentCgxmlVM(doc, InstantaneuNomenclatoare.DinDataLoader(DataLoader.Instance), false), cale);
    }

    [Fact]
    public void ModificarileSeScriuInModelSeSalveazaSiSeRecitesc()
    {
        var (vm, cale) = Deschide();
        // Setting Cod or Valoare on a view-model field is enough to raise EsteModificat, while the
        // CGXmlDoc stays unchanged until AplicaInModel.
        vm.Parcele.Elemente[0].Folosinta.Cod = "A";
        vm.Inscrieri.Elemente[0].Persoane[0].Nume.Valoare = "Popescu";
        Assert.True(vm.EsteModificat);

        vm.AplicaInModel();
        // Once the model has been applied and written, EsteModificat is expected to be false
        // again.
        vm.Model.SaveTo(cale, null);
        Assert.False(vm.EsteModificat);

        var reluat = new CGXmlDoc();
        reluat.LoadFromFile(cale);
        Assert.Equal("A", reluat.parcels[0].useCat);
        // Only the last name was edited, so the first name must come back unchanged. The building
        // destination CL, which no test touched, shows that untouched fields survive the round
        // trip.
        Assert.Equal(("Popescu", "Ion"), (reluat.registrations[0].Persons[0].LastName, reluat.registrations[0].Persons[0].FirstName));
        Assert.Equal("CL", reluat.buildings[0].buildingDestination);
    }

    [Fact]
    public void AnulareaIntoarceValoareaVecheIarRefacereaPeCeaNoua()
    {
        var (vm, _) = Deschide();
        var folosinta = vm.Parcele.Elemente[0].Folosinta;
        folosinta.Cod = "A";

        // Anuleaza returns a tuple whose first item is the element the undone edit belonged to.
        // Undoing the only edit also clears EsteModificat, so the flag follows the history and not
        // merely whether any edit ever happened.
        Assert.Equal(vm.Parcele.Elemente[0], vm.Istoric.Anuleaza()?.Item1);
        Assert.Equal("CC", folosinta.Cod);
        Assert.False(vm.EsteModificat);
        vm.Istoric.Reface();
        Assert.Equal("A", folosinta.Cod);

        // Ștergerea unei înscrieri salvate marchează grupul; anularea o pune la loc și scoate semnul.
        var inscriere = vm.Inscrieri.Elemente[0];
        // Deleting a registration that already exists in the file sets AreStergeri. Undo must
        // restore the same instance rather than a copy, and must clear the flag.
        vm.StergeInscriere(inscriere);
        Assert.True(vm.Inscrieri.AreStergeri);
        vm.Istoric.Anuleaza();
        Assert.Same(inscriere, vm.Inscrieri.Elemente.Single());
        Assert.False(vm.Inscrieri.AreStergeri);
    }

    [Fact]
    public void CampurileDeNomenclatorOferaElementeleListei()
    {
        var (vm, _) = Deschide();
        // Options are nomenclature entries exposing Cod and Denumire. Ales resolves the stored
        // code, here PROPRIETATE, to its entry.
        Assert.Contains("Arabil", vm.Parcele.Elemente[0].Folosinta.Optiuni.Select(e => e.Denumire));
        Assert.Equal("Drept de proprietate", vm.Inscrieri.Elemente[0].TipDrept.Ales?.Denumire);
        Assert.Contains("Leu", vm.Inscrieri.Elemente[0].Moneda.Optiuni.Select(e => e.Denumire));
        // UAT-ul din adresă aduce județul lui și doar localitățile lui.
        var adresa = vm.Teren.Adresa;
        // Judet is not stored in the address; it is expected to be derived from the UAT code 1017.
        // Localitate offers only the five localities of that UAT.
        Assert.Equal("1", adresa.Judet.Cod);
        Assert.Equal("ALBA IULIA", adresa.Localitate.Ales?.Denumire);
        Assert.Equal(5, adresa.Localitate.Optiuni.Count);
    }

    [Fact]
    public void AltJudetGolesteUatulSiLocalitateaIntrUnSingurPasDeAnulare()
    {
        var (vm, _) = Deschide();
        var adresa = vm.Teren.Adresa;
        // Choosing Judet "12" must clear Uat, Localitate and Intravilan in the same step.
        adresa.Judet.Cod = "12";

        Assert.Equal((null, null, false), (adresa.Uat.Cod, adresa.Localitate.Cod, adresa.Intravilan.Valoare));
        // The new UAT list no longer contains 1017, because it belongs to the previous Judet.
        Assert.All(adresa.Uat.Optiuni, u => Assert.NotEqual("1017", u.Cod));
        // A single undo restores all four values, so the cascade is recorded as one history entry.
        vm.Istoric.Anuleaza();
        Assert.Equal(("1", "1017", "1026", true), (adresa.Judet.Cod, adresa.Uat.Cod, adresa.Localitate.Cod, adresa.Intravilan.Valoare));
    }

    [Fact]
    public void RegulaCareNuTreceDaProblemaPeEntitateaEi()
    {
        var (vm, _) = Deschide();
        vm.Parcele.Elemente[0].Folosinta.Cod = "A";
        // The rule runs once per element of the parcels collection. Its condition compares useCat
        // with 'A', with the element prefix taken from the catalog constant.
        var reguli = XDocument.Parse($"""
            <reguli><pentruFiecare colectie="parcels"><daca conditie="{RuleEngine.ConstanteCatalog.PrefixElement}.useCat === 'A'">
              <mesaj text="Arabil" severitate="eroare" />
            </daca></pentruFiecare></reguli>
            """);
        // Pregateste returns a copy of the model with the pending edits applied, plus a map from
        // rule contexts to view-model elements. The engine runs only on that copy, which is why
        // the live model still holds CC afterwards.
        var (copie, harta) = ValidatorCgxml.Pregateste(vm);
        var motor = new RuleEngine.RuleEngineCompiled(copie) { TrimiteInBaraDeMesaje = false };
        motor.ExecuteRulesFromXDocument(reguli);
        var mesaj = Assert.Single(motor.Rezultate);
        Assert.Same(vm.Parcele.Elemente[0], harta[mesaj.Context]);
        Assert.Equal("CC", vm.Model.parcels[0].useCat);
        // Distribuie attaches the problem to its element. That sets the element's own level and
        // rolls one error up into the view model's subtree totals.
        ValidatorCgxml.Distribuie(vm, [new Problema(Problema.DinSeveritate(mesaj.Severitate), mesaj.Text, "test", harta[mesaj.Context], null)]);
        Assert.Equal(NivelProblema.Eroare, vm.Parcele.Elemente[0].NivelPropriu);
        Assert.Equal((NivelProblema.Eroare, 1), (vm.NivelSubarbore, vm.NumarEroriSubarbore));
    }
}
