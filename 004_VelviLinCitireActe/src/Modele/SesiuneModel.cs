using Microsoft.ML.OnnxRuntime;
using VelviLin.CitireActe.Configurare;

namespace VelviLin.CitireActe.Modele;

/// <summary>Sesiunea de inferență împreună cu furnizorul de execuție pe care rulează
/// efectiv. <see cref="MotivRevenire"/> este prezent doar când furnizorul efectiv
/// diferă de cel cerut (de pildă CPU în loc de DirectML).</summary>
/// <param name="Sesiune">Sesiunea ONNX Runtime deschisă asupra modelului.</param>
/// <param name="Provider">Furnizorul de execuție pe care rulează sesiunea.</param>
/// <param name="MotivRevenire">Motivul revenirii de la furnizorul cerut, dacă a avut loc.</param>
public sealed record SesiuneModel(
    InferenceSession Sesiune,
    Provider Provider,
    string? MotivRevenire) : IDisposable
{
    /// <summary>Eliberează sesiunea de inferență.</summary>
    public void Dispose() => Sesiune.Dispose();
}
