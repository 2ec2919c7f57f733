namespace VelviLin.Core.CgxmlEditor;

/// <summary>Felul unui nod din arborele editorului; alege pagina care îl arată.</summary>
public enum TipEntitate
{
    Document, Teren, Adresa, Plan, GrupParcele, Parcela, GrupCladiri, Cladire, GrupInscrieri, Inscriere, Act, Persoana
}

/// <summary>Ce fel de text primește un <see cref="CampText"/>.</summary>
public enum FormatText { Liber, Intreg, Zecimal }

/// <summary>A cui e adresa: a terenului sau a unei persoane.</summary>
public enum TipAdresa { Teren, Persoana }

/// <summary>Unde se scrie documentul editat: un fișier sau baza de date a sectorului.</summary>
public interface IDestinatieDocument
{
    string Cale { get; }
    bool DinSector { get; }
    bool PoateSalvaCa { get; }
    string Salveaza(DocumentManager.CGXmlDoc document);
    string SalveazaCa(DocumentManager.CGXmlDoc document, string caleNoua);
    string Exporta(DocumentManager.CGXmlDoc document, string cale, string appDate);
}

/// <summary>Operațiile de sector pe documentul deschis; true dacă au schimbat modelul.</summary>
public interface IOperatiiSector
{
    bool Regenereaza(DocumentManager.CGXmlDoc document);
    bool ExecutaPreset(DocumentManager.CGXmlDoc document);
}

/// <summary>Dialogurile de care are nevoie editorul; le dă vederea.</summary>
public interface IDialoguriEditor
{
    bool? IntreabaSalvarea(string text);
    bool Confirma(string text, string titlu);
    void Informeaza(string text, string titlu);
    string? AlegeFisierNou(string? caleCurenta);
    string? AlegeFisierExport(string numeImplicit);
}
