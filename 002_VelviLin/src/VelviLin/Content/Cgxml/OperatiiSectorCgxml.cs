using System;
using System.Windows;
using DocumentManager;
using VelviLin.Core.CgxmlEditor;

namespace VelviLin.Content.Cgxml;

/// <summary>
/// Operațiile de sector pe un document CGXml deschis: regenerarea după identificatorul electronic și
/// aplicarea presetului. Fereastra proprietară a dialogurilor se obține la cerere.
/// </summary>
public sealed class OperatiiSectorCgxml(Func<Window?> fereastra) : IOperatiiSector
{
    #region IOperatiiSector

    /// <summary>Reîncarcă documentul și cere identificatorul electronic; dacă e dat, citește presetul din IE.</summary>
    public bool Regenereaza(CGXmlDoc document)
    {
        // Regeneration rebuilds the document from DXF first, so the current DXF content replaces
        // it even if the dialog is then cancelled.
        document.LoadDxfToCG();
        InputNameDialog dialog = new(baa.cal.BIJ(), document.electronicID ?? string.Empty) { Owner = fereastra() };
        // Cancelling still returns true; the sector and the just-reloaded document are kept.
        if (dialog.ShowDialog() != true)
        {
            return true; // anulat — sectorul rămâne
        }

        document.electronicID = dialog.ResultName;
        // An empty or blank ID is still stored, but no preset is read for it.
        if (!string.IsNullOrWhiteSpace(document.electronicID))
        {
            CGDocManager.Instance.PresetReader.LoadFromIE(document, false);
        }

        MainWindow.Instance?.RefreshCgxmlList();
        return true;
    }

    /// <summary>Aplică presetul documentului; refuză când documentul are deja un IE efectiv.</summary>
    public bool ExecutaPreset(CGXmlDoc document)
    {
        // A document with an effective electronic ID keeps its data; the preset is refused and
        // false is returned without changing anything.
        if (!string.IsNullOrWhiteSpace(document.IeEfectiv))
        {
            // The owner is resolved on each call, so it may be null when no window is available;
            // the message then shows without an owner.
            Window? owner = fereastra();
            if (owner is not null)
            {
                MessageBox.Show(owner, baa.cal.BIj(), baa.cal.BIK(), MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show(baa.cal.BIj(), baa.cal.BIK(), MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }

            return false;
        }

        CGDocManager.Instance.PresetReader.ApplyPreset(document);
        MainWindow.Instance?.RefreshCgxmlList();
        return true;
    }
    #endregion
}
