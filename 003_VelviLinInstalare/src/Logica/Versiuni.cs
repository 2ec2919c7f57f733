using System;

namespace VelviLin.Instalare.Logica;

/// <summary>Compararea versiunilor cu puncte (1.3.3, 1.4.0-beta2).</summary>
internal static class Versiuni
{
    /// <summary>Semnul comparației: &gt; 0 dacă <paramref name="a"/> e mai nouă, 0 la egalitate.
    /// O parte lipsă valorează 0 (1.3 = 1.3.0); la numere egale, o versiune cu sufix (-beta) e mai veche.</summary>
    public static int Compara(string a, string b)
    {
        var (numereA, sufixA) = Desparte(a);
        var (numereB, sufixB) = Desparte(b);
        for (int i = 0; i < Math.Max(numereA.Length, numereB.Length); i++)
        {
            int c = Parte(numereA, i).CompareTo(Parte(numereB, i));
            if (c != 0) return Math.Sign(c);
        }
        if (sufixA.Length == 0 || sufixB.Length == 0)
            return Math.Sign(sufixB.Length - sufixA.Length);
        return Math.Sign(string.Compare(sufixA, sufixB, StringComparison.OrdinalIgnoreCase));
    }

    private static (string[] Numere, string Sufix) Desparte(string versiune)
    {
        var v = (versiune ?? "").Trim().TrimStart('v', 'V');
        int plus = v.IndexOf('+');
        if (plus >= 0) v = v.Substring(0, plus);
        int minus = v.IndexOf('-');
        return minus >= 0 ? (v.Substring(0, minus).Split('.'), v.Substring(minus + 1)) : (v.Split('.'), "");
    }

    private static long Parte(string[] numere, int i) =>
        i < numere.Length && long.TryParse(numere[i], out long n) ? n : 0;
}
