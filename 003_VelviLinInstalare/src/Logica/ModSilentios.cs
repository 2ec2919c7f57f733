using System;
using System.Threading.Tasks;

namespace VelviLin.Instalare.Logica
{
  /// <summary>
  /// Modul silențios: instalează fără a afișa expertul, cu opțiunile date
  /// în linia de comandă.
  /// </summary>
  internal static class ModSilentios
  {
    /// <summary>
    /// Returns 0 on success, 1 when the embedded package is unusable or the operation fails, and 2
    /// when the chosen install folder is rejected.
    /// </summary>
    public static async Task<int> RuleazaAsync(Expert expert, LinieComanda linie)
    {
      Jurnal.Scrie("Instalare fără ferestre: " + string.Join(" ", Environment.GetCommandLineArgs()));

      // A broken or missing embedded package stops the run before any option is touched, so
      // nothing is written to disk.
      if (expert.EroarePachet != null)
      {
        Jurnal.Scrie(expert.EroarePachet);
        return 1;
      }

      OptiuniInstalare optiuni = expert.Optiuni;

      // Only a fresh install honours --installto; an existing install keeps its own root folder.
      if (expert.Existenta == null)
      {
        // Locația: folderul cerut cu „--installto”, altfel cel implicit.
        ValidareLocatie.Rezultat locatie = ValidareLocatie.Verifica(
          linie.Folder ?? ValidareLocatie.CaleImplicita(),
          expert.Manifest.MarimeNecesara, expert.Manifest.PachetId);
        // The folder check also covers free space, using the manifest's required size.
        if (!locatie.Ok)
        {
          Jurnal.Scrie("Folderul nu se poate folosi (" + locatie.Cale + "): " + locatie.Mesaj);
          return 2;
        }

        optiuni.Radacina = locatie.Cale;

        // Scurtăturile se creează, în afară de cele refuzate explicit.
        optiuni.ScurtaturaDesktop = !linie.FaraDesktop;
        optiuni.ScurtaturaMeniuStart = !linie.FaraMeniuStart;
      }
      else
      {
        // Un --installto către alt dosar decât cel instalat se ignoră.
        if (linie.Folder != null && !ValidareLocatie.EsteInauntru(linie.Folder, expert.Existenta.Radacina))
          Jurnal.Scrie("VelviLin e deja instalat în " + expert.Existenta.Radacina +
                       "; --installto se ignoră.");
        // For an existing install the switches can only turn shortcuts off, never on, so the
        // existing choices otherwise stay as they are.
        if (linie.FaraDesktop)
          optiuni.ScurtaturaDesktop = false;
        if (linie.FaraMeniuStart)
          optiuni.ScurtaturaMeniuStart = false;
      }

      // Lista de asocieri cerută înlocuiește pe cea implicită.
      if (linie.Asocieri != null)
      {
        // An empty list given on the command line clears every default association.
        optiuni.Implicite.Clear();
        foreach (string e in linie.Asocieri)
          optiuni.Implicite.Add(e);
      }

      // Operația e cea pe care am fi propus-o interactiv.
      Operatie operatie = expert.Existenta == null
        ? Operatie.Instalare
        : expert.InstalataEsteMaiNoua ? Operatie.Reparare : expert.OperatiePropusa;

      // Only logged here: a running copy does not block the silent run, because the Velopack
      // installer closes it.
      if (expert.Existenta != null && ProceseVelviLin.Ruleaza(expert.Existenta.Radacina))
        Jurnal.Scrie("VelviLin e deschis; installerul Velopack îl va închide.");

      // The progress handler is empty because nothing is shown in silent mode.
      Progress<Progres> progres = new Progress<Progres>(p => { });
      RezultatOperatie rezultat = operatie == Operatie.Modificare
        ? await expert.Instalator.ModificaAsync(expert.Existenta, optiuni, progres)
        : await expert.Instalator.InstaleazaAsync(operatie, optiuni, progres, default);

      Jurnal.Scrie(rezultat.Reusit
        ? "Instalarea fără ferestre s-a încheiat: VelviLin " + expert.Versiune + " în " +
          rezultat.Radacina + "."
        : "Instalarea fără ferestre a eșuat: " + rezultat.Eroare + "\n" + rezultat.Detalii);

      // A failed operation exits with 1, the same code as a broken package.
      return rezultat.Reusit ? 0 : 1;
    }
  }
}
