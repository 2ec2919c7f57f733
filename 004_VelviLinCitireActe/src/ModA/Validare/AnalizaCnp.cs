namespace VelviLin.CitireActe.ModA.Validare;

// Rezultatul verificării formale a unui CNP (design §9.5): pe lângă
// validitate, analiza expune componentele codificate (sex, data nașterii,
// codul și denumirea județului, indicatorul de străin).
public sealed record AnalizaCnp(
    string Valoare,
    bool EsteValid,
    ProblemaCnp Problema,
    char? Sex,
    DateOnly? DataNasterii,
    string? CodJudet,
    string? Judet,
    bool Strain);
