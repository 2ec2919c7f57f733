using VelviLin.CitireActe.Configurare;
using VelviLin.CitireActe.Configurare.Hardware;
using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.ModA.Detectie;
using VelviLin.CitireActe.ModA.Extragere;
using VelviLin.CitireActe.ModA.Recunoastere;
using VelviLin.CitireActe.Modele;

namespace VelviLin.CitireActe.Motor;

/// <summary>
/// Cititorul de text al unei pagini cu detectorul de rânduri și recunoașterea deja
/// deschise, ca să nu se recreeze sesiunile la fiecare citire.
/// </summary>
public sealed class CititorTextPagina : IDisposable
{
    private readonly DetectorRanduriOnnx _detector;
    private readonly RecunoastereCtc _recunoastere;
    private readonly SemaphoreSlim _unul = new(1, 1);

    private CititorTextPagina(DetectorRanduriOnnx detector, RecunoastereCtc recunoastere)
    {
        _detector = detector;
        _recunoastere = recunoastere;
    }

    /// <summary>
    /// Cititorul de text pe un director de pachete și un profil de configurare:
    /// detectorul de rânduri + recunoașterea, cu providerul profilului ales pentru hardware.
    /// </summary>
    public static CititorTextPagina DinPachete(string director,
        ConfigurareIncarcata? configurare = null)
    {
        configurare ??= IncarcatorConfigurare.Incarca();
        var hw = DetectorHardware.Detecteaza();
        var profilAles = SelectorProfil.Alege(configurare.Config, hw);
        // Only the profile's first provider is used; no fallback is tried here.
        var provider = profilAles.Profil.Provideri[0];
        // With no main GPU, device index 0 is passed.
        var gpu = hw.GpuPrincipal?.Index ?? 0;
        var pachDet = MotorCitireActe.UltimulPachet(director, "det-randuri")
                      ?? throw new PachetModelInvalidException("det-randuri", $"nu există în {director}");
        var pachRec = MotorCitireActe.UltimulPachet(director, "rec-randuri")
                      ?? throw new PachetModelInvalidException("rec-randuri", $"nu există în {director}");
        var det = new DetectorRanduriOnnx(pachDet,
            FabricaSesiuni.Creeaza(pachDet, provider, gpu, profilAles.Profil.Fire));
        // If building the recognizer fails, the detector already created is released before the
        // exception propagates.
        try
        {
            var rec = new RecunoastereCtc(pachRec,
                FabricaSesiuni.Creeaza(pachRec, provider, gpu, profilAles.Profil.Fire));
            return new CititorTextPagina(det, rec);
        }
        catch
        {
            det.Dispose();
            throw;
        }
    }

    /// <summary>Textul paginii per linie — o singură trecere.</summary>
    public async Task<IReadOnlyList<string>> CitesteAsync(Raster imagine,
        double pxPeMmImagine, double scaraPxPeMm,
        Func<IReadOnlyList<string>, bool>? ajunge = null,
        CancellationToken ct = default)
    {
        // Sesiunile nu se folosesc concurent: apelurile se serializează.
        await _unul.WaitAsync(ct);
        try
        {
            return await CititorAct.CitesteTextAsync(_detector, _recunoastere,
                imagine, pxPeMmImagine, [scaraPxPeMm], false, ajunge, ct);
        }
        finally
        {
            _unul.Release();
        }
    }

    /// <summary>
    /// Dispose does not wait for a read in progress; it must not be called while CitesteAsync is
    /// running.
    /// </summary>
    public void Dispose()
    {
        _detector.Dispose();
        _recunoastere.Dispose();
        _unul.Dispose();
    }
}
