/*
 * Lets the user pick a rule field path, either from a grouped, searchable list of catalog options
 * shown in a popup or by typing a path by hand. The stored path is resolved against the rule
 * catalog to set the label text, its colour and the tooltip. Setting Cale, Context or TextGol
 * re-renders that display, and opening the toggle button reloads the option list. Choosing a path
 * closes the popup and raises CaleAleasa. In DoarAlegere mode no selection is kept: the path is
 * held only while CaleAleasa runs and can be read through CaleUltimaAlegere.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using RuleEngine;

namespace VelviLin.Content.Reguli
{
public partial class SelectorCamp : UserControl
{
    /// <summary>
    /// Never null, and stored trimmed; empty means no path is set, so the TextGol placeholder is
    /// shown.
    /// </summary>
    private string _cale=string.Empty;
    private ContextRegula _context=ContextRegula.Document;
    private string _textGol=Texte.SelectorFaraCamp;
    public SelectorCamp()
    {InitializeComponent();IncarcaElemente();}
    /// <summary>
    /// A null value becomes empty, and "  a.b " is stored as "a.b".
    /// </summary>
    public string Cale{get=>_cale;set{_cale=(value??string.Empty).Trim();IncarcaElemente();}}
    public ContextRegula Context{get=>_context;set{_context=value??ContextRegula.Document;IncarcaElemente();}}
    /// <summary>
    /// Only passed to catalog calls, and setting it does not re-render, so it takes effect on the
    /// next reload.
    /// </summary>
    public bool DoarModificabile{get;set;}
    public bool DoarAlegere{get;set;}
    public string TextGol{get=>_textGol;set{_textGol=value;IncarcaElemente();}}
    public event EventHandler? CaleAleasa;
    private void IncarcaElemente()
    {
        // Returns early if the named elements do not exist yet.
        if(txtEticheta is null)return;
        // Shows the placeholder in the secondary colour with no tooltip.
        if(DoarAlegere||_cale.Length==0)
        {
            txtEticheta.Text=_textGol;
            txtEticheta.SetResourceReference(TextBlock.ForegroundProperty,"TextFillColorSecondaryBrush");
            buton.ToolTip=null;
            return;
        }
        RezolvareCale rezolvare=CatalogReguli.RezolvaCale(_cale,_context,DoarModificabile);
        // A path that is not found is shown raw. It turns the critical colour if it is missing or
        // resolves with a problem, and the tooltip then appends the problem text.
        txtEticheta.Text=rezolvare.Gasita?CatalogReguli.EtichetaCale(_cale,_context):_cale;
        txtEticheta.SetResourceReference(TextBlock.ForegroundProperty,
            rezolvare.Gasita&&rezolvare.Problema==null?"TextFillColorPrimaryBrush":"SystemFillColorCriticalBrush");
        buton.ToolTip=rezolvare.Gasita&&rezolvare.Problema==null
            ?Texte.CampValid+_cale
            :_cale+Texte.SeparatorProblema+rezolvare.Problema;
    }
    private void buton_Checked(object sender,System.Windows.RoutedEventArgs e)
    {
        // Clears the search and prefills the manual box with the current path, except in
        // DoarAlegere mode.
        txtCautare.Text=string.Empty;txtCaleManuala.Text=DoarAlegere?string.Empty:_cale;IncarcaOptiuni();
    }
    private void Popup_Opened(object? sender,EventArgs e)
    {Dispatcher.BeginInvoke(FocalizeazaCautarea,System.Windows.Threading.DispatcherPriority.Input);}
    private void FocalizeazaCautarea()
    {txtCautare.Focus();Keyboard.Focus(txtCautare);}
    private void IncarcaOptiuni()
    {
        List<ElementCamp> toate=
            CatalogReguli.OptiuniCampuri(_context,DoarModificabile,chkTehnice.IsChecked==true)
                .Select(d=>new ElementCamp(d.Cale,d.Eticheta,d.Grup,EtichetaTip(d.TipValoare),d.Descriere)).ToList();
        // Each reload builds a new list, so its default view is new and the grouping is added only
        // once.
        ICollectionView colectie=CollectionViewSource.GetDefaultView(toate);
        colectie.GroupDescriptions.Add(new PropertyGroupDescription(nameof(ElementCamp.Grup)));
        colectie.Filter=FiltruOptiuni;
        lista.ItemsSource=colectie;
        // Preselects the current path, compared case-insensitively.
        ElementCamp? curent=toate.FirstOrDefault(d=>EsteCaleCurenta(d));
        lista.SelectedItem=curent;
        if(curent is not null)lista.ScrollIntoView(curent);
    }
    private static string EtichetaTip(TipValoareCamp tip)=>tip switch
    {
        TipValoareCamp.Text=>Texte.TipText,
        TipValoareCamp.Numar=>Texte.TipNumar,
        TipValoareCamp.DaNu=>Texte.TipDaNu,
        _=>string.Empty
    };
    private bool FiltruOptiuni(object? obiect)
    {
        string? cautare=txtCautare.Text?.Trim();
        // An empty search shows every item.
        if(string.IsNullOrEmpty(cautare)||obiect is not ElementCamp element)return true;
        // The search matches the group, the label and the path joined together.
        string text=$"{element.Grup}{Texte.SeparatorCautare}{element.Eticheta}{Texte.SeparatorCautare}{element.Cale}";
        string normal=FaraDiacritice(text);
        return normal.Contains(FaraDiacritice(cautare),StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// FormD splits "ă" into "a" plus a combining breve, and dropping non-spacing marks leaves "a",
    /// so typing without diacritics still matches.
    /// </summary>
    private static string FaraDiacritice(string text)
        =>new(text.Normalize(NormalizationForm.FormD)
            .Where(d=>System.Globalization.CharUnicodeInfo.GetUnicodeCategory(d)!=
                      System.Globalization.UnicodeCategory.NonSpacingMark).ToArray());
    private void txtCautare_TextChanged(object sender,TextChangedEventArgs e)
    {
        if(lista.ItemsSource is not ICollectionView colectie)return;
        colectie.Refresh();
        // If the selected item is filtered out, the first visible item is selected, or none if
        // nothing is visible.
        if(lista.SelectedItem is null||!FiltruOptiuni(lista.SelectedItem))
            lista.SelectedIndex=lista.Items.Count>0?0:-1;
    }
    private void chkTehnice_CheckedChanged(object sender,System.Windows.RoutedEventArgs e)
    {IncarcaOptiuni();}
    private void txtCautare_PreviewKeyDown(object sender,KeyEventArgs e)
    {
        switch(e.Key)
        {
            case Key.Enter:
                // Enter chooses the highlighted item while focus stays in the search box.
                if(lista.SelectedItem is ElementCamp element)AleegeCale(element.Cale);
                e.Handled=true;
                break;
            case Key.Escape:
                popup.IsOpen=false;
                e.Handled=true;
                break;
            case Key.Down:
                // Moving down is clamped at the last item; from no selection (-1) it moves to item
                // 0.
                if(lista.Items.Count>0)
                {lista.SelectedIndex=Math.Min(lista.SelectedIndex+1,lista.Items.Count-1);
                    lista.ScrollIntoView(lista.SelectedItem);}
                e.Handled=true;
                break;
            case Key.Up:
                // Moving up stops at the first item and does not wrap.
                if(lista.SelectedIndex>0)
                {lista.SelectedIndex--;lista.ScrollIntoView(lista.SelectedItem);}
                e.Handled=true;
                break;
        }
    }
    private void lista_MouseUp(object sender,MouseButtonEventArgs e)
    {
        if(e.ChangedButton!=MouseButton.Left)return;
        // Only counts clicks that land inside an item container, so clicks on empty space do not
        // choose anything.
        if(lista.SelectedItem is ElementCamp element&&
           ItemsControl.ContainerFromElement(lista,e.OriginalSource as DependencyObject)!=null)
            AleegeCale(element.Cale);
    }
    private void lista_KeyDown(object sender,KeyEventArgs e)
    {
        if(e.Key==Key.Enter&&lista.SelectedItem is ElementCamp element)
        {AleegeCale(element.Cale);e.Handled=true;}
    }
    private void AplicaCale_Click(object sender,System.Windows.RoutedEventArgs e)
    {
        // Whitespace-only input is ignored.
        if(!string.IsNullOrWhiteSpace(txtCaleManuala.Text))AleegeCale(txtCaleManuala.Text.Trim());
    }
    private void txtCaleManuala_KeyDown(object sender,KeyEventArgs e)
    {
        if(e.Key!=Key.Enter)return;
        // Reuses the click handler.
        AplicaCale_Click(sender,e);e.Handled=true;
    }
    private void AleegeCale(string cale)
    {
        popup.IsOpen=false;
        // Normal mode goes through the setter so the display refreshes. DoarAlegere mode sets the
        // field directly, keeping the placeholder, and clears it again after the handlers have
        // run.
        if(!DoarAlegere)Cale=cale;
        else _cale=cale;
        CaleAleasa?.Invoke(this,EventArgs.Empty);
        if(DoarAlegere)_cale=string.Empty;
    }
    /// <summary>
    /// In DoarAlegere mode this is meaningful only inside a CaleAleasa handler.
    /// </summary>
    public string CaleUltimaAlegere=>_cale;
    private bool EsteCaleCurenta(ElementCamp element)=>
        string.Equals(element.Cale,_cale,StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// TipText holds the display label produced by EtichetaTip.
    /// </summary>
    public sealed record ElementCamp(string Cale,string Eticheta,string Grup,string TipText,string Descriere);
}
}
