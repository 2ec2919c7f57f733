/*
 * Shows a group of CGXML entries that have no IE dossier and carry the same data. The constructor
 * builds one member view model per group member, looking each up by document ID. It also works out
 * the subtitle, the badge, the reference text and the majority's entries once. It then subscribes
 * to every member's change notifications. The mention and status properties are computed each time
 * they are read, and CgxmlSchimbat raises change events for them whenever a member's AreMentiune
 * or Vazut changes.
 */
using VelviLin.Core.Verificare;
using PresetManager;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace VelviLin.Content;

public sealed class GrupCgxmlVM : INotifyPropertyChanged
{
    public GrupCgxmlVM(GrupFaraDosarIe grup, IReadOnlyDictionary<int, CgxmlVerificatVM> cgxml)
    {
        Grup = grup;

        // The indexer throws if a member's document ID is missing, so the dictionary must hold an
        // entry for every member.
        Membri = grup.Membri.Select(m => new MembruGrupVM(cgxml[m.Doc.ID], m)).ToList();

        // With 5 members and Diferite 2, this reads "5 fișe identice · 3 … 2 fără".
        Subtitlu = $"{Membri.Count} fișe identice · {Membri.Count - grup.Diferite} CGXML au ID-ul în atribut, {grup.Diferite} fără — datele sunt aceleași";

        // The badge depends on Diferite: 0 marks the group as added, 1 as slightly modified, and
        // any other count names the number of variants.
        Insigne =
        [
            grup.Diferite switch
            {
                0 => new InsignaVM("Mai multe CGXML-uri identice între ele", TipInsigna.Adaugat),
                1 => new InsignaVM("Seamănă, cu un mic detaliu diferit", TipInsigna.Modificat),
                var nr => new InsignaVM($"Sunt {nr} variante", TipInsigna.Modificat),
            },
        ];

        // The singular wording is used only when exactly one member is in the majority.
        ReferintaText = grup.InMajoritate != 1
            ? $"Varianta care se potrivește cu registrul — pentru {grup.InMajoritate} din {Membri.Count}, ID-ul {grup.Referinta.ID}. Restul folosesc ID-ul în atribut — poți alege orice varianta."
            : $"Varianta care se potrivește cu registrul — ID-ul {grup.Referinta.ID}.";

        InscrieriMajoritate =
            ComparaImobilIE.InscrieriFaraModif(grup.Referinta)
                .Select(d => new InscriereVM(d, true, ModFisaInscriere.DoarDocument,
                    "de tranzacție"))
                .ToList();

        // These subscriptions keep the derived status properties below up to date.
        foreach (MembruGrupVM membru in Membri)
            membru.Cgxml.PropertyChanged += CgxmlSchimbat;
    }

    public GrupFaraDosarIe Grup { get; }

    public IReadOnlyList<MembruGrupVM> Membri { get; }

    public string Titlu => "grup fără dosar IE";

    public string Subtitlu { get; }

    public IReadOnlyList<InsignaVM> Insigne { get; }

    public string ReferintaText { get; }

    public IReadOnlyList<InscriereVM> InscrieriMajoritate { get; }

    public bool AreMentiune => Membri.Any(d => d.Cgxml.AreMentiune);

    public string StareText
    {
        get
        {
            // Mentions take precedence over seen counts. With 4 members, no mentions and 2 seen,
            // this returns "2 din 4 fișe rest verificate".
            int mentiuni = Membri.Count(d => d.Cgxml.AreMentiune);
            if (mentiuni > 0)
            {
                if (mentiuni == 1)
                    return "una cu mențiune";
                return $"{mentiuni} cu mențiune";
            }

            int amanate = Membri.Count(d => d.Cgxml.Vazut);
            return amanate switch
            {
                0 => "",
                _ when amanate == Membri.Count => "toate fișele rest verificate",
                _ => $"{amanate} din {Membri.Count} fișe rest verificate",
            };
        }
    }

    public bool AreStare => StareText.Length > 0;

    public MembruGrupVM PrimulDeVazut =>
        Membri.FirstOrDefault(d => !d.CaMajoritatea) ?? Membri[0];

    /// <summary>
    /// The search matches the fixed title or any member ID, ignoring case.
    /// </summary>
    public bool Contine(string cautare) =>
        Titlu.Contains(cautare, System.StringComparison.OrdinalIgnoreCase) ||
        Membri.Any(d => d.Cgxml.Id.ToString().Contains(cautare,
            System.StringComparison.OrdinalIgnoreCase));

    public event PropertyChangedEventHandler? PropertyChanged;

    private void Notifica([CallerMemberName] string? nume = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nume));
    }

    private void CgxmlSchimbat(object? sender, PropertyChangedEventArgs e)
    {
        // Only these two member properties feed the three derived properties raised below.
        if (e.PropertyName is nameof(CgxmlVerificatVM.AreMentiune) or nameof(CgxmlVerificatVM.Vazut))
        {
            Notifica(nameof(AreMentiune));
            Notifica(nameof(StareText));
            Notifica(nameof(AreStare));
        }
    }
}
