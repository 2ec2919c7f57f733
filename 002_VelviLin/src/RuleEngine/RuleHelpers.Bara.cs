using System.Windows.Media;
using VelviLin.Helpers;

namespace RuleEngine;

// Trimiterea in bara de mesaje a ferestrei; separata de restul, ca motorul sa nu atinga WPF
// atunci cand mesajele nu merg in bara.
public static partial class RuleHelpers
{
    static partial void TrimiteInBara(string text, string? severitate)
    {
        string s = (severitate ?? "").Trim().ToLowerInvariant();
        Brush culoare = severitate == null || s is "avertisment" or "warning" ? Brushes.Orange
            : s is "eroare" or "error" ? Brushes.Red
            : Brushes.White;
        MessageManager.SendMessage(text, culoare);
    }
}
