/*
 * Wraps one member of a pair group together with its verified CF. CaMajoritatea is copied from the
 * Membru at construction, and Ales is a bindable flag.
 */
using System.ComponentModel;
using VelviLin.Core.Verificare;

namespace VelviLin.Content;

/// <summary>Un membru al grupului-pereche, cu CF-ul lui din verificare.</summary>
public sealed class MembruGrupVM : INotifyPropertyChanged
{
    private bool _ales;

    public MembruGrupVM(CgxmlVerificatVM cgxml, GrupFaraDosarIe.Membru membru)
    {
        Cgxml = cgxml;
        CaMajoritatea = membru.CaMajoritatea;
    }

    public CgxmlVerificatVM Cgxml { get; }

    public bool CaMajoritatea { get; }

    /// <summary>Membrul afișat acum.</summary>
    public bool Ales
    {
        get => _ales;
        // PropertyChanged fires only on a real change, so setting the same value again sends no
        // notification.
        set { if (_ales == value) return; _ales = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Ales))); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
}
