namespace VelviLin.CitireActe.Configurare.Hardware;

/// <summary>Un adaptor grafic: indexul lui (dispozitivul DirectML), numele și memoria video.</summary>
public sealed record GpuDetectat(int Index, string Nume, long VramMb);

/// <summary>Ce s-a găsit pe mașină: placa grafică principală (null dacă nu e) și nucleele CPU.</summary>
public sealed record DetectieHardware(GpuDetectat? GpuPrincipal, int Nuclee);

/// <summary>Detecția hardware-ului pe care rulează inferența.</summary>
public static class DetectorHardware
{
    /// <summary>Nucleele procesorului; nicio placă grafică nu se raportează, așa că profilurile
    /// cu cerință de VRAM nu se potrivesc, iar alegerea cade pe cele fără cerință.</summary>
    public static DetectieHardware Detecteaza() => new(null, Environment.ProcessorCount);
}
