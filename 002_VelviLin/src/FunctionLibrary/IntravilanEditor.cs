using DocumentManager;
using netDxf;

namespace FunctionLibrary;

/// <summary>Zona intravilan citită dintr-un desen și aria tăiată din ea pentru fiecare document încărcat.</summary>
public static class IntravilanEditor
{
    /// <summary>Zona din desenul <paramref name="cale"/> și, pe ID-ul documentului, aria lui în zonă.</summary>
    public static (ZonaIntravilan Zona, Dictionary<int, int> Statistica) ProcesareIntravilan(string cale)
    {
        DxfDocument desen = DxfDocument.Load(cale) ?? throw new InvalidDataException(Path.GetFileName(cale));
        ZonaIntravilan zona = ZonaIntravilan.DinDesen(desen);
        return (zona, CGDocManager.Instance.CalculeazaIntravilan(zona));
    }
}
