namespace VelviLin.Core.CgxmlEditor;

/// <summary>Legătura unei înscrieri cu terenul sau cu o clădire: o bifă și ținta ei.</summary>
public sealed class LegaturaVM
{
    public LegaturaVM(string tipTinta, int idTinta, string eticheta, bool bifata)
    {
        TipTinta = tipTinta;
        IdTinta = idTinta;
        Bifa = new CampBifa(tipTinta + idTinta, eticheta, bifata);
    }

    public string TipTinta { get; }
    public int IdTinta { get; }
    public CampBifa Bifa { get; }
}
