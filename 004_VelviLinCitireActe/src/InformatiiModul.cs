using System.Reflection;

namespace VelviLin.CitireActe;

/// <summary>
/// Datele de identificare ale modulului.
/// </summary>
public static class InformatiiModul
{
    /// <summary>
    /// Identificatorul construcției. Aici: <c>User</c>.
    /// </summary>
    public const string Build = "User";

    /// <summary>
    /// Dacă construcția curentă folosește motorul de dezvoltare și nu pe cel de producție.
    /// </summary>
    public static bool EsteDev => false;

    /// <summary>
    /// Versiunea modulului, citită din metadatele asamblării.
    /// </summary>
    public static string Versiune =>
        typeof(InformatiiModul).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()
            ?.InformationalVersion
        .Split('+')[0]
        ?? "0.0.0";
}
