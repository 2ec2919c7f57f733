using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VelviLin.Core.FileTree;

/// <summary>Un nod al arborelui de fișiere al districtului: un fișier ori un dosar.</summary>
public class FileTreeItem : INotifyPropertyChanged
{
    private string _fullPath = "";
    private bool _isExpanded, _isSelected, _isMultiSelected, _isCut, _isRenaming;
    private string _renameText = "";

    public FileTreeItem(string fullPath, bool isDirectory, FileTreeItem? parent = null)
    {
        _fullPath = fullPath;
        IsDirectory = isDirectory;
        Parent = parent;
        _renameText = FileName;
    }

    public string FullPath => _fullPath;

    /// <summary>Numele afișat: ultimul segment al căii (pentru o rădăcină de disc, calea întreagă).</summary>
    public string FileName => Path.GetFileName(Path.TrimEndingDirectorySeparator(_fullPath)) is { Length: > 0 } n ? n : _fullPath;

    public bool IsDirectory { get; }
    public FileTreeItem? Parent { get; set; }
    public ObservableCollection<FileTreeItem> Children { get; } = new();

    /// <summary>Rădăcina arborelui: nu se șterge, nu se mută.</summary>
    public bool IsPersistedRoot { get; set; }

    /// <summary>Un dosar deschis își citește conținutul de pe disc.</summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            if (!Seteaza(ref _isExpanded, value)) return;
            if (value && IsDirectory)
                FileTreeService.Synchronize(this);
        }
    }

    public bool IsSelected { get => _isSelected; set => Seteaza(ref _isSelected, value); }
    public bool IsMultiSelected { get => _isMultiSelected; set => Seteaza(ref _isMultiSelected, value); }
    public bool IsCut { get => _isCut; set => Seteaza(ref _isCut, value); }
    public bool IsRenaming { get => _isRenaming; set => Seteaza(ref _isRenaming, value); }
    public string RenameText { get => _renameText; set => Seteaza(ref _renameText, value ?? ""); }

    /// <summary>Nodul a fost mutat ori redenumit: calea lui și ale urmașilor deja citiți se schimbă.</summary>
    public void SchimbaCalea(string caleNoua)
    {
        string veche = _fullPath;
        _fullPath = caleNoua;
        OnPropertyChanged(nameof(FullPath));
        OnPropertyChanged(nameof(FileName));
        if (!_isRenaming)
            RenameText = FileName;
        foreach (var copil in Children)
            copil.SchimbaCalea(FileTreeService.MapMovedPath(copil.FullPath, veche, caleNoua) ?? copil.FullPath);
    }

    public override string ToString() => FileName;

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? nume = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nume));

    private bool Seteaza<T>(ref T camp, T valoare, [CallerMemberName] string? nume = null)
    {
        if (EqualityComparer<T>.Default.Equals(camp, valoare)) return false;
        camp = valoare;
        OnPropertyChanged(nume);
        return true;
    }
}
