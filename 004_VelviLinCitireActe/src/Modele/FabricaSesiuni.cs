using System.Runtime.InteropServices;
using Microsoft.ML.OnnxRuntime;
using VelviLin.CitireActe.Configurare;

namespace VelviLin.CitireActe.Modele;

/// <summary>Creează sesiunile de inferență ONNX Runtime asupra unui model.</summary>
public static class FabricaSesiuni
{
    // Preîncarcă DirectML.dll din directorul aplicației, dacă fișierul există,
    // o singură dată, înaintea primei sesiuni DirectML.
    private static readonly Lazy<bool> _directMlPreincarcat = new(() =>
    {
        string cale = Path.Combine(AppContext.BaseDirectory, "DirectML.dll");
        return File.Exists(cale) && NativeLibrary.TryLoad(cale, out _);
    });

    /// <summary>Creează o sesiune pe furnizorul cerut; dacă DirectML nu poate
    /// porni pe dispozitivul ales, revine la CPU și anotează motivul în rezultat.
    /// Fiecare apel creează propria sa sesiune; <c>fire</c> limitează, unde e dată,
    /// firele interne ale sesiunii pe CPU.</summary>
    public static SesiuneModel Creeaza(PachetModel pachet, Provider preferat, int dispozitivDirectMl = 0, int? fire = null)
    {
        if (preferat == Provider.DirectMl)
        {
            // Forces the one-time preload before any DirectML options are built; a failed or
            // absent preload is not an error here, the session attempt below decides.
            _ = _directMlPreincarcat.Value;
            try
            {
                using SessionOptions optiuni = new()
                {
                    EnableMemoryPattern = false,
                    ExecutionMode = ExecutionMode.ORT_SEQUENTIAL,
                    GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL,
                };
                optiuni.AppendExecutionProvider_DML(dispozitivDirectMl);
                return new SesiuneModel(new InferenceSession(pachet.CaleModel, optiuni), Provider.DirectMl, MotivRevenire: null);
            }
            catch (Exception e) when (e is OnnxRuntimeException or DllNotFoundException or EntryPointNotFoundException)
            {
                // Only the first line of the exception message is kept, and at most its last 160
                // characters, so the fallback reason stays one short line inside the formatted
                // message.
                string motiv = e.Message.Split('\n')[0].Trim();
                if (motiv.Length > 160)
                    motiv = motiv[^160..];
                // On fallback the CPU session gets the same thread limit as a direct CPU request,
                // and the reason names the requested device index.
                return new SesiuneModel(CreeazaCpu(pachet, fire), Provider.Cpu, MotivRevenire: $"DirectML nu a pornit pe dispozitivul {dispozitivDirectMl}: {motiv}");
            }
        }
        return new SesiuneModel(CreeazaCpu(pachet, fire), Provider.Cpu, MotivRevenire: null);
    }

    private static InferenceSession CreeazaCpu(PachetModel pachet, int? fire)
    {
        using SessionOptions optiuni = new();
        optiuni.GraphOptimizationLevel = GraphOptimizationLevel.ORT_ENABLE_ALL;
        // When no thread count is given, the option is left untouched and ONNX Runtime keeps its
        // own default.
        if (fire is { } f)
            optiuni.IntraOpNumThreads = f;
        return new InferenceSession(pachet.CaleModel, optiuni);
    }
}
