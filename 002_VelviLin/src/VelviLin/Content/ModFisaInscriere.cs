namespace VelviLin.Content
{
    /// <summary>
    /// Pentru ce se arată fișa unei înscrieri: importul din IE, verificarea sectorului cu IE,
    /// doar documentul (fără IE) sau grupul de imobile fără dosar.
    /// </summary>
    public enum ModFisaInscriere { ImportIE, VerificareCuIe, DoarDocument, Grup }
}
