namespace VelviLin
{
    /// <summary>
    /// Element identificatoare pentru o fișă din FATĂ.
    /// </summary>
    public sealed record FataOcr(
        CitireActe.Contracte.ModA.DocumentIdentitate Document,
        CitireActe.Documente.DepozitDecupaje Depozit,
        string Eticheta,
        RezultatOcr? Rezultat = null);
}
