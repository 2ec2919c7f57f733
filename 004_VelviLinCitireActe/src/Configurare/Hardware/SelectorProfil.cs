namespace VelviLin.CitireActe.Configurare.Hardware;

/// <summary>Profilul hardware ales, cu numele lui din configurare.</summary>
public sealed record ProfilAles(string Nume, ProfilHardware Profil);

/// <summary>Alegerea profilului: cel forțat, altfel primul din <c>autodetectie.ordine</c> ale cărui
/// cerințe le îndeplinește hardware-ul, altfel profilul de rezervă.</summary>
public static class SelectorProfil
{
    public static ProfilAles Alege(ConfigurareCitireActe config, DetectieHardware hardware)
    {
        if (config.ProfilHardwareFortat is { } fortat)
            return new ProfilAles(fortat, config.ProfileHardware[fortat]);
        foreach (var nume in config.Autodetectie.Ordine)
            if (config.ProfileHardware.TryGetValue(nume, out var profil) && Potrivit(profil, hardware))
                return new ProfilAles(nume, profil);
        var rezerva = config.Autodetectie.Fallback;
        return new ProfilAles(rezerva, config.ProfileHardware[rezerva]);
    }

    /// <summary>Un profil fără cerință de VRAM se potrivește oricând; unul cu cerință, doar pe o
    /// placă cu cel puțin atâta memorie video.</summary>
    private static bool Potrivit(ProfilHardware profil, DetectieHardware hardware)
        => profil.Cerinte?.VramMinMb is not { } minim
           || hardware.GpuPrincipal is { } gpu && gpu.VramMb >= minim;
}
