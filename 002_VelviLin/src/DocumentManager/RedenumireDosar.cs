/*
 * Renames a case file by swapping its dictionary key and then its own number, returning an error
 * message on failure or null on success.
 */
namespace DocumentManager;

public static class RedenumireDosar
{
  public static string? Muta(Dictionary<string, Dosar> dosare, Dosar dosar, string? numarNou)
  {
    var nou = numarNou?.Trim() ?? string.Empty;
    if (nou.Length == 0)
      return baa.cal.Kn();

    string? veche = null;
    // The old key is found by object identity, not from the object's own number.
    foreach (var (nr, d) in dosare)
      if (ReferenceEquals(d, dosar))
      {
        veche = nr;
        break;
      }

    if (veche == null)
      return $"Dosarul nu apare în lista din TS336.ini (nr. {dosar.NrDosar}).";

    if (veche != nou)
    {
      if (dosare.ContainsKey(nou))
        return $"Există deja un dosar cu nr. {nou}.";

      // Re-inserts every entry from a snapshot in its former order, changing only the matched
      // entry's key.
      var cheiRefacuteLaFinal = dosare.ToList();
      dosare.Clear();
      foreach (var (nr, d) in cheiRefacuteLaFinal)
        dosare[ReferenceEquals(d, dosar) ? nou : nr] = d;
    }

    dosar.UpdateDosar(nou, null, null, null, null, null, null, null, null);
    return null;
  }
}
