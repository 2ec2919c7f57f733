namespace VelviLin.CitireActe.Motor;

/// <summary>Progresul procesării pentru public (desenul II/2: „Pag X din Y — documente găsite: Z”).</summary>
public sealed record ProgresProcesare(int Pagina, int Pagini, string Etapa, int DocumenteGasite);
