namespace VelviLin.CitireActe.Configurare;

/// <summary>
/// Un singur loc care știe unde sunt datele: variabila de mediu <c>VELVILIN_DATE</c>
/// (ea bate configul), apoi <c>date.director</c>, apoi directorul „date” al modulului.
/// </summary>
public static class DirectorDate
{
    public static string Cale(ConfigurareIncarcata c)
    {
        var dinEnv = Environment.GetEnvironmentVariable("VELVILIN_DATE");
        // An empty variable counts as unset and falls through to the config.
        if (!string.IsNullOrEmpty(dinEnv))
            return dinEnv;
        // A missing "date" section or "director" key gives null and falls through to the module
        // folder.
        var dinConfig = c.Json["date"]?["director"]?.GetValue<string>();
        if (!string.IsNullOrEmpty(dinConfig))
            return dinConfig;
        return Path.Combine(CaiLocale.DirectorModul, "date");
    }
}
