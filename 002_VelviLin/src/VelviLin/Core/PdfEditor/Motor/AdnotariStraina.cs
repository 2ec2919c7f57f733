namespace VelviLin.Core.PdfEditor.Motor;

/// <summary>Adnotările altor programe de pe paginile editorului, pentru panoul comentariilor.</summary>
public static class AdnotariStraina
{
    /// <summary>Adnotările străine ale fiecărei pagini cu sursă; cele șterse în editor nu apar.
    /// Paginile fără adnotări străine lipsesc din rezultat.</summary>
    public static Dictionary<PdfPageItem, List<AdnotareStraina>> PreiaDin(
        DocumentPdfium document, IReadOnlyList<(PdfPageItem Pagina, (DocumentPdfium, int)? Sursa)> surse, bool includeComentarii)
    {
        var rezultat = new Dictionary<PdfPageItem, List<AdnotareStraina>>();
        foreach (var (pagina, sursa) in surse)
        {
            if (sursa is not { } s) continue;
            var straine = AdnotariStraine.Straine(s.Item1, s.Item2)
                .Where(a => !pagina.StraineSterse.Contains(a.Index)).ToList();
            if (straine.Count > 0) rezultat[pagina] = straine;
        }
        return rezultat;
    }
}
