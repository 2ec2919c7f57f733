using System.Text;

namespace VelviLin.CitireActe.ModA.Recunoastere;

/// <summary>
/// Matricea logp a unui rând recunoscut, cu pașii fiecărui caracter decodat: felierea pe
/// intervale de caractere, îmbinarea feliilor înapoi și decodarea greedy restricționată.
/// </summary>
public sealed class DecodorRand
{
    private readonly float[,] _logp;
    private readonly int _pasi;

    // Primul și ultimul pas al fiecărui caracter decodat, în ordinea textului.
    private readonly IReadOnlyList<(int Start, int Sfarsit)> _pasiCaractere;

    /// <summary>Alfabet fără blank, același ca și componenta ctc.</summary>
    public string Alfabet { get; }

    /// <summary>Indicele blank al CTC-ului.</summary>
    public int Blank { get; }

    /// <summary>Toți pașii utili ai matricei logp a rândului.</summary>
    public float[,] Iesiri => Felie(0, 0);

    /// <summary>Decodor peste o matrice logp fără margini de caractere.</summary>
    public static DecodorRand Din(float[,] logp, string alfabet, int blank) =>
        new(logp, logp.GetLength(0), [], alfabet, blank);

    internal DecodorRand(float[,] logp, int pasi, IReadOnlyList<(int Start, int Sfarsit)> pasiCaractere, string alfabet, int blank)
    {
        _logp = logp;
        _pasi = pasi;
        _pasiCaractere = pasiCaractere;
        Alfabet = alfabet;
        Blank = blank;
    }

    /// <summary>
    /// Felia de pași care îi revine caracterelor din intervalul [start, sfarsit) al
    /// textului decodat. Tăietura cade după mijlocul golului dintre caracterele vecine.
    /// </summary>
    public float[,] Felie(int start, int sfarsit)
    {
        int n = _pasiCaractere.Count;
        int primul = 0;
        int ultimul = _pasi;
        if (n > 0)
        {
            // A cut between characters start-1 and start falls one step past the midpoint of the
            // gap; for neighbours ending at step 10 and starting at step 15 the cut is (10+15)/2+1
            // = 13. Start 0 keeps the first step, so Felie(0, 0) returns every useful step.
            if (start > 0 && start < n)
                primul = (_pasiCaractere[start - 1].Sfarsit + _pasiCaractere[start].Start) / 2 + 1;
            // An end of 0 or at least the character count keeps the slice running to the last
            // useful step, so the last range takes any trailing steps.
            if (sfarsit > 0 && sfarsit < n)
                ultimul = (_pasiCaractere[sfarsit - 1].Sfarsit + _pasiCaractere[sfarsit].Start) / 2 + 1;
        }
        primul = Math.Clamp(primul, 0, _pasi);
        // Clamping the end to the start means an inverted range yields an empty slice instead of a
        // negative size.
        ultimul = Math.Clamp(ultimul, primul, _pasi);

        int clase = _logp.GetLength(1);
        float[,] felie = new float[ultimul - primul, clase];
        for (int t = primul; t < ultimul; t++)
            for (int c = 0; c < clase; c++)
                felie[t - primul, c] = _logp[t, c];
        return felie;
    }

    /// <summary>
    /// Îmbină feliile în ordinea dată cu câte doi pași <i>blank</i> intercalați, ca două
    /// caractere identice de la capetele a două felii să nu fie fuzionate.
    /// </summary>
    public static float[,] Uneste(IReadOnlyList<float[,]> felii, int blank)
    {
        int clase = felii[0].GetLength(1);
        // Each join adds two steps, so three slices of 5, 7 and 4 steps give 16 + 2*2 = 20 rows.
        // An empty list fails on the first element.
        float[,] unita = new float[felii.Sum(f => f.GetLength(0)) + 2 * (felii.Count - 1), clase];
        int pas = 0;
        for (int i = 0; i < felii.Count; i++)
        {
            if (i > 0)
                for (int k = 0; k < 2; k++)
                {
                    for (int c = 0; c < clase; c++)
                        unita[pas, c] = c == blank ? 0f : -30f;
                    pas++;
                }
            float[,] felie = felii[i];
            for (int t = 0; t < felie.GetLength(0); t++)
            {
                for (int c = 0; c < clase; c++)
                    unita[pas, c] = felie[t, c];
                pas++;
            }
        }
        return unita;
    }

    /// <summary>Decodare greedy cu argmax-ul restricționat la <paramref name="set"/>, la log-probabilități.</summary>
    public (string Text, double Incredere) DecodeazaAlfabet(float[,] logp, string set)
    {
        StringBuilder text = new();
        double logSiguranta = 0;
        int precedent = Blank;
        for (int t = 0; t < logp.GetLength(0); t++)
        {
            int optim = Blank;
            // Blank is the starting best, so a character wins only by beating blank strictly; on a
            // tie the step decodes as blank.
            float maxim = logp[t, Blank];
            for (int c = 0; c < logp.GetLength(1); c++)
                if (c != Blank && set.Contains(Alfabet[c - 1]) && logp[t, c] > maxim)
                {
                    maxim = logp[t, c];
                    optim = c;
                }
            // The confidence is the product of the chosen probabilities over all steps, blanks
            // included, so longer lines score lower.
            logSiguranta += maxim;
            if (optim != Blank && optim != precedent)
                text.Append(Alfabet[optim - 1]);
            precedent = optim;
        }
        return (text.ToString(), Math.Exp(logSiguranta));
    }
}
