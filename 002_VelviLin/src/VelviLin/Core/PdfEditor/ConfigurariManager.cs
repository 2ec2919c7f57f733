namespace VelviLin;

/// <summary>Setările de font ale documentelor PDF scrise de aplicație.</summary>
public static class ConfigurariManager
{
    /// <summary>Fontul PDF de rezervă când fontul unei adnotări nu se poate crea.</summary>
    public const string FontPdf = "Arial";
}
