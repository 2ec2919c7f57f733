/*
 * Dialog that reads a signed offset for a range of document IDs, validates it and previews the
 * shifted range. Each text change re-parses the input and asks
 * DocumentManager.OffsetIdCgxml.VerificaOffset about the first and last ID, then updates the error
 * text, preview and Apply button together. Offset changes only when the input is valid. The
 * checkbox controls which DXF notices are shown. The constructor runs both refresh methods once so
 * the first screen matches the empty input.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace VelviLin.Content;

/// <summary>
/// Dialog care cere operatorului valoarea de offset ce se aplica peste
/// ID-urile celor 1..N documente selectate. Afiseaza si previzualizarea
/// rezultatului si o alerta daca offset-ul introdus nu este valid.
/// </summary>
public partial class OffsetIdCgxmlDialog
{
    private readonly int _primulId;
    private readonly int _ultimulId;
    private readonly bool _layerIdEsteSiLayerDosar;

    /// <summary>Ultimul offset valid introdus (valoare semnata).</summary>
    public int Offset { get; private set; }

    /// <summary>True cand operatorul a bifat modificarea layer-ului din DXF.</summary>
    public bool ModificaDxf => chkModificaDxf.IsChecked == true;

    public OffsetIdCgxmlDialog(int numarDocumente, int primulId, int ultimulId, string layerId, bool layerIdEsteSiLayerDosar)
    {
        InitializeComponent();
        _primulId = primulId;
        _ultimulId = ultimulId;
        _layerIdEsteSiLayerDosar = layerIdEsteSiLayerDosar;

        string documenteTxt = numarDocumente == 1 ? baa.cal.Bf() : $"{baa.cal.aMw()}{numarDocumente}{baa.cal.Zc()}";
        string idsTxt = primulId == ultimulId ? $"{baa.cal.hC()}{primulId}" : $"{baa.cal.hC()}{primulId}{baa.cal.oJ()}{ultimulId}";
        txtDescriere.Text = $"{baa.cal.aMX()}{documenteTxt}{baa.cal.aMx()}{idsTxt}{baa.cal.aMY()}{baa.cal.aMy()}";

        // Eticheta arata layer-ul concret.
        txtModificaDxf.Text = $"{baa.cal.aMZ()}{layerId}{baa.cal.aMz()}";

        txtLayerComun.Text = $"{baa.cal.amA()}{layerId}{baa.cal.ama()}{baa.cal.au()}{baa.cal.Bx()}{baa.cal.amB()}{baa.cal.Bx()}{baa.cal.aAy()}{baa.cal.amb()}";

        // Both methods are called after the fields are set because they read _primulId, _ultimulId
        // and _layerIdEsteSiLayerDosar.
        RefreshVizibilitate();
        TraceazaOperatia();
        Loaded += (_, _) => txtOffset.Focus();
    }

    /// <summary>Refresh preview ori de cate ori operatorul schimba valoarea.</summary>
    private void Revalidate(object sender, TextChangedEventArgs e) => TraceazaOperatia();

    /// <summary>CheckBox-ul influenteaza vizibilitatea avertismentelor.</summary>
    private void CheckBoxToggle(object sender, RoutedEventArgs e)
    {
        RefreshVizibilitate();
    }

    private void TraceazaOperatia()
    {
        // Controls can still be null if XAML raises TextChanged while InitializeComponent is
        // loading, so the update is skipped until they exist.
        if (btnAplica is null || txtPrevizualizare is null || txtEroare is null)
            return;

        // Trim is needed because AllowLeadingSign rejects surrounding spaces. A value like "+5" or
        // "-5" parses, while "1,000", "2.5" or an int overflow fails TryParse.
        string text = txtOffset.Text.Trim();

        string? eroare = null;
        int offset = 0;
        if (text.Length == 0)
        {
            txtPrevizualizare.Text = baa.cal.v();
        }
        else if (!int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out offset))
        {
            eroare = baa.cal.amC();
        }
        else
        {
            // Only the two ends of the range are checked, and a null result means the offset is
            // accepted.
            eroare = DocumentManager.OffsetIdCgxml.VerificaOffset([_primulId, _ultimulId], offset);
        }

        // Empty input shows no error but still counts as invalid, so Apply stays disabled.
        bool offsetValid = text.Length > 0 && eroare == null;
        txtEroare.Text = eroare ?? baa.cal.v();
        txtEroare.Visibility = eroare == null ? Visibility.Collapsed : Visibility.Visible;

        // With IDs 100 to 120 and offset -5, the preview shows 95 to 115. A single ID shows only
        // one mapping.
        txtPrevizualizare.Text = offsetValid
            ? _primulId != _ultimulId
                ? $"{baa.cal.hC()}{_primulId}{baa.cal.oJ()}{_ultimulId}{baa.cal.amc()}{_primulId + offset}{baa.cal.oJ()}{_ultimulId + offset}{baa.cal.az()}"
                : $"{baa.cal.hC()}{_primulId}{baa.cal.amD()}{_primulId + offset}{baa.cal.az()}"
            : baa.cal.v();

        btnAplica.IsEnabled = offsetValid;
        // Offset keeps the last valid value when later input is invalid. Apply is disabled
        // meanwhile, so the stale value is never confirmed.
        if (offsetValid)
            Offset = offset;
    }

    private void RefreshVizibilitate()
    {
        if (txtLayerComun is null || txtFaraDxf is null) return;
        // The shared-layer notice appears only when the DXF change is checked and the layer is
        // also the dossier layer.
        txtLayerComun.Visibility = ModificaDxf && _layerIdEsteSiLayerDosar ? Visibility.Visible : Visibility.Collapsed;
        txtFaraDxf.Visibility = ModificaDxf ? Visibility.Collapsed : Visibility.Visible;
    }

    private void Aplica(object sender, RoutedEventArgs e)
    {
        // Because of this check, DialogResult is set only while the current text is valid.
        if (!btnAplica.IsEnabled)
            return;

        DialogResult = true;
    }
}
