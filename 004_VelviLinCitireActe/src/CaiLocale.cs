using System;
using System.IO;

namespace VelviLin.CitireActe;

/// <summary>
/// Constante despre modulul de citire acte și direcțiile asociate.
/// </summary>
public static class CaiLocale
{
    /// <summary>
    /// Directorul de date al modulului pentru utilizatorul curent.
    /// </summary>
    public static string DirectorModul { get; } =
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "VelviLin", "CitireActe");

    /// <summary>
    /// Fișierul de configurare a localei, în directorul de date al modulului.
    /// </summary>
    public static string ConfigurareLocala => Path.Combine(DirectorModul, "local.yaml");
}
