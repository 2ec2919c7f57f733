/*
 * Applies an intravilan zone read from a user-chosen shapefile to the loaded documents. The
 * shapefile is processed on a background task into a zone plus a map from document ID to computed
 * area. That map is matched against CGDocManager's documents and previewed in a confirmation
 * dialog. Only after a Yes does the code apply it through the manager and report the counts. The
 * helpers build the geometry warnings shown both in the preview and as messages, and one helper
 * makes sure the user is logged in and server data is loaded.
 */
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using FunctionLibrary;
using VelviLin.Content;
using VelviLin.Helpers;
using A;
using DocumentManager;
using Ookii.Dialogs.Wpf;
using Attribute = System.Attribute;
using File = System.IO.File;
using Path = System.IO.Path;
using Velopack;
using Velopack.Sources;
using System.Windows.Markup;
using MahApps.Metro.Controls;
using DataLoader = ConfigLoader.DataLoader;
using Entities.Account;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows.Threading;

namespace VelviLin;

public partial class MainWindow
{
    /// <summary>
    /// Aplica zona intravilan dintr-un fisier .shp. 
    /// Cauta parcelele care intersecteaza zona intravilan si modifica campul correspondent al parcelei.
    /// </summary>
    internal async Task AplicaZonaIntravilan()
    {
        // Stops before any dialog while a district load is in progress, so a second background
        // load cannot start on top of it.
        if (_districtLoading)
        {
            MessageManager.SendStatus(cal.aZj(), Brushes.Orange);
            return;
        }

        CGDocManager manager = CGDocManager.Instance;
        // With no documents loaded there is nothing to match against, so the user is not even
        // asked for a file.
        if (manager.xmlDocList.Count == 0)
        {
            MessageManager.SendStatus(cal.JO(), Brushes.Yellow);
            return;
        }

        Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
        dialog.Title = cal.aZK();
        dialog.Filter = cal.wu();
        dialog.CheckFileExists = true;

        // ShowDialog returns bool?, so both Cancel (false) and null end here.
        if (dialog.ShowDialog(this) != true) return;

        string shapefilePath = dialog.FileName;
        string nume = Path.GetFileName(shapefilePath);

        // When z() returns false the method stops before the loading state is set, so nothing
        // needs undoing.
        if (!z()) return;

        SeteazaIncarcareDistrict(true, cal.aZk(), nume);
        (ZonaIntravilan Zona, Dictionary<int, int> Statistica) procesare;

        try
        {
            // Runs off the UI thread. Statistica maps document ID to computed area, as
            // GetDocByArie reads it.
            procesare = await Task.Run(
                () => FunctionLibrary.IntravilanEditor.ProcesareIntravilan(shapefilePath));
        }
        catch (Exception ex)
        {
            MessageManager.SendStatus(cal.aZL() + ex.Message, Brushes.Red);
            MessageBox.Show(this, ex.Message, cal.aZl(), MessageBoxButton.OK,
                MessageBoxImage.Error);
            return;
        }
        finally
        {
            // Runs on success and on failure, including the return inside catch, so the loading
            // state is always cleared.
            SeteazaIncarcareDistrict(false);
        }

        // Zero bodies means no usable area was built. The warning reports the lines read and, only
        // when there are any, the count of free ends.
        if (procesare.Zona.Trupuri == 0)
        {
            string avertisment = cal.aAi() + nume + cal.aZM()
                                               + procesare.Zona.LiniiCitite + cal.aZm() +
                                               (procesare.Zona.CapeteLibere.Count > 0
                                                   ? cal.aQ() + procesare.Zona.CapeteLibere.Count + cal.aZN()
                                                   : cal.v()) + cal.Kz();

            MessageManager.SendStatus(cal.aZL() + avertisment, Brushes.Orange);
            MessageBox.Show(this, avertisment, cal.aZl(),
                MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Entries whose ID has no loaded document are dropped, and sorting by ID keeps the preview
        // order stable.
        List<(CGXmlDoc doc, int arie)> rezultate = procesare.Statistica
            .Select(x => GetDocByArie(x))
            .Where(x => x.doc is not null)
            .OrderBy(x => x.doc!.ID)
            .ToList();

        // Counts loaded documents without a Statistica entry, e.g. 10 loaded and 7 entries gives
        // 3.
        int divizate = manager.xmlDocList.Count - procesare.Statistica.Count;

        // mesajZona is empty when there are no warnings; otherwise it is the file name followed by
        // one warning per line.
        string mesajZona = AvertizariGeometrii(procesare.Zona, nume);
        foreach (string aviz in Avertizari(procesare.Zona))
            MessageManager.SendMessage(cal.aZL() + aviz, Brushes.Orange);

        // No loaded document matched, so the user is informed and nothing is changed.
        if (rezultate.Count == 0)
        {
            string mesajGoala = mesajZona
                                + cal.aZn()
                                + (divizate > 0 ? cal.je() + divizate + cal.aZO() : cal.v());

            MessageManager.SendStatus(cal.aZo(), Brushes.Green);
            MessageBox.Show(this, mesajGoala, cal.aZl(), MessageBoxButton.OK,
                MessageBoxImage.Information);
            return;
        }
        // END dialog gol

        // Inceput dialog
        StringBuilder text = new StringBuilder(mesajZona);
        text.AppendLine().AppendLine();
        text.AppendLine($@"{rezultate.Count}{cal.gU()}{manager.xmlDocList.Count}" + cal.aZP());
        // Only the first DocumenteListateLaConfirmare documents are itemised, and the rest are
        // summarised as a count below.
        foreach (var (doc, arie) in rezultate.Take(DocumenteListateLaConfirmare))
        {
            // The document's current stored area, shown beside the newly computed one.
            int arieC = doc.ArieIntravilanParcele;

            // Flags mismatches: the document is not marked intravilan but now has area, or is
            // marked intravilan but the area is zero or negative.
            string comentarii = doc.land.address.Intravilan switch
            {
                false when arie > 0 => cal.aZp(),
                true when arie <= 0 => cal.aZQ(),
                _ => cal.v()
            };

            text.AppendLine(cal.aZq() + doc.ID +
                            cal.df() + arieC + cal.gE() +
                            arie + cal.gY() + comentarii);
        }

        if (rezultate.Count > DocumenteListateLaConfirmare)
            text.AppendLine(cal.aZR() + (rezultate.Count - DocumenteListateLaConfirmare) + cal.aZr());

        if (divizate > 0)
            text.AppendLine().AppendLine(divizate + cal.aZS());

        text.AppendLine();
        text.Append(cal.aZs());

        // The icon becomes Warning when any geometry warning exists, and any answer other than Yes
        // abandons without changes.
        if (MessageBox.Show(this, text.ToString(), cal.aZl(), MessageBoxButton.YesNo,
                Avertizari(procesare.Zona).Any() ? MessageBoxImage.Warning : MessageBoxImage.Question) != MessageBoxResult.Yes)
            return;

        List<CGXmlDoc.SchimbareIntravilan> rez;
        try
        {
            // Keys come from Statistica's dictionary keys, so ToDictionary cannot meet duplicate
            // IDs.
            rez = manager.AplicaIntravilan(rezultate.ToDictionary(d => d.doc.ID, d => d.arie));
        }
        catch (Exception ex)
        {
            // The list is refreshed before the error is shown, so it reflects the manager's state
            // after the failed call.
            RefreshCgxmlList();
            MessageManager.SendStatus(cal.aZT() + ex.Message, Brushes.Red);
            MessageBox.Show(this, cal.aZt() + ex.Message +
                                  cal.aZU(), cal.aZl(), MessageBoxButton.OK,
                MessageBoxImage.Error);
            return;
        }

        RefreshCgxmlList();

        // Atribuire splits rez into two counts that sum to rez.Count, while Denegata is counted
        // separately and may overlap them.
        int intravilan = rez.Count(x => x.Atribuire);
        int extravilan = rez.Count(x => !x.Atribuire);
        int denegata = rez.Count(x => x.Denegata);

        MessageManager.SendStatus(string.Concat(
                cal.aZl(), cal.df(), rez.Count, cal.aZu(),
                intravilan > 0 ? cal.aQ() + intravilan + cal.aZV() : cal.v(),
                extravilan > 0 ? cal.aQ() + extravilan + cal.aZv() : cal.v(),
                denegata > 0 ? cal.aQ() + denegata + cal.aZW() : cal.v(),
                cal.aZw()),
            Brushes.Green);
    }

    /// <summary>
    /// Posts the percentage, then yields at Background priority so the dispatcher can render the
    /// status before the list refresh.
    /// </summary>
    private async Task ActualizareProgres(int procent)
    {
        MessageManager.SendStatus($"{cal.aZX()}{procent}%", Brushes.Yellow);
        await Dispatcher.Yield(DispatcherPriority.Background);
        RefreshCgxmlList();
    }

    /// <summary>
    /// Mesaje suplimentare pentru potentiale probleme in geometria create de zona intravilan generata automat.
    /// </summary>
    private static IEnumerable<string> Avertizari(ZonaIntravilan zona)
    {
        // Free-end coordinates are rounded to two decimals, e.g. (123.456, 7.891) becomes (123.46;
        // 7.89).
        if (zona.CapeteLibere.Count > 0)
        {
            yield return zona.CapeteLibere.Count +
                         cal.aZx() +
                         cal.aZY() +
                         FormateazaPuncte(zona.CapeteLibere
                             .Select(c => (Math.Round(c.X, 2), Math.Round(c.Y, 2))))
                         + cal.Kz();
        }

        if (zona.TexteInAfara.Count > 0)
        {
            // Names at most five outside texts and adds a suffix when there are more.
            yield return zona.TexteInAfara.Count +
                         cal.aZy() + string.Join(cal.aQ(),
                             zona.TexteInAfara.Take(5).Select(t => t.Text)) +
                         (zona.TexteInAfara.Count > 5 ? cal.gb() : cal.v()) + cal.az();
        }

        if (zona.EntitatiIgnorate.Count > 0)
        {
            // One entry per ignored entity key with its count, each formatted by cal.baa.
            yield return cal.aZZ() + string.Join(cal.aQ(), zona.EntitatiIgnorate
                               .Select(p => cal.baa(p.Key, p.Value)))
                           + cal.az();
        }
    }

    private async Task<bool> AsiguraAutentificareSiDateServer()
    {
        // Waits for the app's startup load first, so the checks below see its final state.
        if (!App.IncarcareInCurs.IsCompleted)
        {
            MessageManager.SendStatus(cal.aZz(), Brushes.Yellow);
            await App.IncarcareInCurs;
        }

        // Validates the session once when it is authenticated but not yet validated.
        // IsAuthenticated is read again afterwards because validation may change it.
        if (AuthService.Instance.IsAuthenticated && !AuthService.Instance.SessionValidated)
        {
            MessageManager.SendStatus(cal.azA(), Brushes.Yellow);
            await AuthService.Instance.ValidateSessionAsync();
        }

        // Only this case skips both login and reload.
        if (AuthService.Instance.IsAuthenticated && App.ServerDataLoaded)
            return true;

        if (!AuthService.Instance.IsAuthenticated)
        {
            // Owner makes the login window modal over this window, and cancelling it returns
            // false.
            var loginWindow = new LoginWindow { Owner = this };

            if (loginWindow.ShowDialog() != true)
            {
                MessageManager.SendStatus(cal.aza(), Brushes.Orange);
                return false;
            }
        }

        // Re-incearca incarcarea serverData dupa login 
        MessageManager.SendStatus(cal.azB(), Brushes.Yellow);
        // Also reached when authenticated but server data is not loaded, so the data is reloaded
        // after any successful login.
        await App.IncarcaServerDataAsync();

        ActualizeazaVederile(true);

        // Reports how many rule documents and presets were loaded, plus the combined count of
        // counties, communes and localities.
        MessageManager.SendStatus(cal.azb()
                                  + RuleEngine.RuleDocsStore.Instance.ruleDocs.Count +
                                  cal.azC() + VelviLin.Services.FilterPresetService.Instance.presets.Count
                                  + cal.azc()
                                  + (DataLoader.Instance.Judete.Count +
                                  DataLoader.Instance.Comune.Count +
                                  DataLoader.Instance.Localitati.Count) + cal.azD(),
            Brushes.Green);
        return true;
    }

    /// <summary>Documentul cu ID-ul din cheie și aria intravilan calculată pentru el.</summary>
    private static (CGXmlDoc? doc, int arie) GetDocByArie(KeyValuePair<int, int> x) =>
        (CGDocManager.Instance.xmlDocList.GetValueOrDefault(x.Key), x.Value);

    /// <summary>Avertismentele de geometrie ale zonei, sub numele fișierului; gol dacă nu sunt.</summary>
    private static string AvertizariGeometrii(ZonaIntravilan zona, string nume)
    {
        // Materialised once, so the iterator is not re-run to count and then join.
        var avertizari = Avertizari(zona).ToList();
        return avertizari.Count == 0 ? cal.v() : nume + ":" + Environment.NewLine + string.Join(Environment.NewLine, avertizari);
    }

    /// <summary>
    /// Each point is written as "(X; Y)", and the points are joined with the cal.aQ() separator.
    /// </summary>
    private static string FormateazaPuncte(IEnumerable<(double X, double Y)> puncte) =>
        string.Join(cal.aQ(), puncte.Select(p => $"({p.X}; {p.Y})"));
}
