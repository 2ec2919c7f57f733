/*
 * Keeps a UI-bound list of the current sector's group members, with per-member status text that
 * raises change notifications. One shared Instance owns the list. Deschide stores the normalized
 * current sector, syncs its group through GrupSectoare, reports messages and then rebuilds the
 * list. Inrudeste, Scoate and Inlocuieste run the same report-and-rebuild path through Apliceaza.
 * Each rebuild carries session state over from the previous members. Delegates assigned from
 * outside handle switching, and ActualizeazaDesene pushes drawing state into the existing members.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Data;
using VelviLin.Helpers;

namespace VelviLin.Core.Sectoare;

// ─────────────────────────────────────────────────────────────────────
// Un membru al grupului
// ─────────────────────────────────────────────────────────────────────
public sealed class MembruGrup : INotifyPropertyChanged
{
	private string _eticheta;
	private bool _lipsa, _incarcat, _modificat;
	private string? _eroare;

	/// <summary>
	/// Folder and EsteCurent are fixed for the member's life. The label and all state fields can
	/// change later.
	/// </summary>
	public MembruGrup(string folder, string eticheta, bool esteCurent)
	{
		Folder = folder;
		_eticheta = eticheta;
		EsteCurent = esteCurent;
	}

	public event PropertyChangedEventHandler? PropertyChanged;

	// ── identitate ───────────────────────────────────────────────────
	public string Folder { get; }          // folderul sectorului
	public bool EsteCurent { get; }          // e plansa deschisă

	// ── date (INotifyPropertyChanged) ────────────────────────────────
	public string Eticheta { get => _eticheta; set => seteaza(ref _eticheta, value); }
	public bool Lipsa { get => _lipsa; set => seteaza(ref _lipsa, value); }
	public bool Incarcat { get => _incarcat; set => seteaza(ref _incarcat, value); }
	public bool Modificat { get => _modificat; set => seteaza(ref _modificat, value); }
	public string? Eroare { get => _eroare; set => seteaza(ref _eroare, value); }

	/// <summary>Textul de stare afișat („Modificat” / „Încărcat” / „Lipsă” / eroarea).</summary>
	public string TextStare
	{
		get
		{
			// Precedence is missing, then error, then load state. A relative with no state shows
			// empty text, but the open plan always shows some text.
			if (Lipsa) return "Lipsă";
			if (Eroare != null) return Eroare;
			if (!EsteCurent) return Modificat ? "Modificat" : Incarcat ? "Încărcat" : "";
			return Modificat ? "Plansa deschisă · modificată" : "Plansa deschisă";
		}
	}

	public string Tooltip
		=> Lipsa ? Folder + " (lipsă)"
		: EsteCurent ? Folder + " · plansa deschisă" : Folder + " · sector înrudit";

	/// <summary>
	/// Does nothing for an equal value. Otherwise it also notifies TextStare and Tooltip, because
	/// both are computed from these fields and would show stale text without it.
	/// </summary>
	private void seteaza<T>(ref T camp, T valoare, [System.Runtime.CompilerServices.CallerMemberName] string? proprietate = null)
	{
		if (EqualityComparer<T>.Default.Equals(camp, valoare)) return;
		camp = valoare;
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(proprietate));
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TextStare)));
		PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Tooltip)));
	}
}

/// <summary>
/// Totul de care UI-ul are nevoie pentru „Sectoare înrudite": membrii grupului
/// sectorului curent și legăturile cu MainWindow.
/// </summary>
public sealed class SectoareInrudite
{
	private readonly object _blocare = new();

	/// <summary>
	/// The constructor is private, so every caller shares Instance and its single synchronized
	/// collection.
	/// </summary>
	private SectoareInrudite()
	{
		// Colecția e legată direct în UI, deci accesul ei e sincronizat.
		BindingOperations.EnableCollectionSynchronization(Toate, _blocare);
	}

	public static SectoareInrudite Instance { get; } = new();

	// ─── datele ───────────────────────────────────────────────────────

	public ObservableCollection<MembruGrup> Toate { get; } = new();

	public string? SectorCurent { get; private set; }

	/// <summary>Membrii grupului, fără planșa deschisă.</summary>
	public IEnumerable<MembruGrup> Rude => Toate.Where(m => !m.EsteCurent);

	public bool AreRude => Toate.Any(m => !m.EsteCurent);

	/// <summary>Lista s-a schimbat.</summary>
	public event Action? Schimbat;

	// ─── injectate de MainWindow ──────────────────────────────────────

	/// <summary>Trecerea pe un alt membru al grupului.</summary>
	public Func<string, Task>? CerereTrecere { get; set; }

	public Func<string, bool>? InainteDeScoatere { get; set; }

	public Action<string>? ReincarcaDesenul { get; set; }

	// ─── surse ────────────────────────────────────────────────────────

	public void Deschide(string folderSector)
	{
		// The normalized value is kept, and Reimprospateaza later passes it back into this method.
		SectorCurent = InfoSector.Normalizeaza(folderSector);
		var r = GrupSectoare.Sincronizeaza(SectorCurent);
		// Seteaza only posts the group's messages (yellow) and errors (red) to the status bar. The
		// list itself is rebuilt on the next line.
		Seteaza(r);
		ActualizeazaIncarcarile(r.Membri);
	}

	public void Inchide()
	{
		// Returns early so Schimbat is not raised when nothing is open and the list is already
		// empty.
		if (SectorCurent is null && Toate.Count == 0) return;
		SectorCurent = null;
		lock (_blocare) Toate.Clear();
		Schimbat?.Invoke();
	}

	/// <summary>
	/// Each of these returns null when no sector is open, and no operation runs in that case.
	/// </summary>
	public RezultatGrup? Inrudeste(string folder)
		=> Apliceaza(s => GrupSectoare.Inrudeste(s, folder));

	public RezultatGrup? Scoate(string folder)
		=> Apliceaza(s => GrupSectoare.Scoate(s, folder));

	public RezultatGrup? Inlocuieste(string folderVechi, string folderNou)
		=> Apliceaza(s => GrupSectoare.Inlocuieste(s, folderVechi, folderNou));

	/// <summary>Recitește grupul sectorului curent.</summary>
	public void Reimprospateaza()
	{
		if (SectorCurent is not null) Deschide(SectorCurent);
	}

	/// <summary>
	/// Trecerea pe alt membru al grupului, prin <c>CerereTrecere</c>. Nu face nimic
	/// fără sector curent sau când folderul e chiar sectorul curent.
	/// </summary>
	public Task TreciPe(string folder)
	{
		if (SectorCurent is null
			|| InfoSector.AcelasiFolder(folder, SectorCurent)
			|| CerereTrecere is null)
			return Task.CompletedTask;

		return CerereTrecere(folder);
	}

	// ─── stare ────────────────────────────────────────────────────────

	/// <summary>
	/// Starea desenului pentru fiecare membru: planșa curentă din sesiune,
	/// ceilalți din lista primită.
	/// </summary>
	public void ActualizeazaDesene(bool plansaDeschisa, bool plansaModificata,
		IReadOnlyCollection<(string FisierProiect, bool Modificat, string? Eroare)> aduse)
	{
		foreach (var membru in Toate)
		{
			if (membru.EsteCurent)
			{
				membru.Incarcat = plansaDeschisa;
				membru.Modificat = plansaDeschisa && plansaModificata;
			}
			else
			{
				// When no entry matches, FirstOrDefault returns the default tuple, so fisier is
				// null. Incarcat and Modificat then become false, and Eroare is cleared.
				var (fisier, modificat, eroare) = aduse.FirstOrDefault(a =>
					InfoSector.AcelasiFolder(a.FisierProiect, membru.Folder));
				membru.Incarcat = fisier != null && eroare is null;
				membru.Modificat = fisier != null && modificat;
				membru.Eroare = eroare;
			}
		}
	}

	// ─── intern ───────────────────────────────────────────────────────

	private RezultatGrup? Apliceaza(Func<string, RezultatGrup> operatie)
	{
		if (SectorCurent is null) return null;
		var r = operatie(SectorCurent);
		Seteaza(r);
		ActualizeazaIncarcarile(r.Membri);
		return r;
	}

	private void Seteaza(RezultatGrup r)
	{
		foreach (var mesaj in r.Mesaje) MessageManager.SendStatus("Sectoare înrudite: " + mesaj, System.Windows.Media.Brushes.Yellow);
		foreach (var eroare in r.Erori) MessageManager.SendStatus("Sectoare înrudite: " + eroare, System.Windows.Media.Brushes.Red);
	}

	private void ActualizeazaIncarcarile(IEnumerable<string> foldereMembri)
	{
		// The lookup is case-insensitive. Two members whose folders differ only in case would make
		// ToDictionary throw.
		var vechi = Toate.ToDictionary(m => m.Folder, m => m, StringComparer.OrdinalIgnoreCase);

		var nou = new List<MembruGrup>();
		// With no current sector, nou stays empty and the list below ends up cleared.
		if (SectorCurent is not null)
		{
			// The open plan always comes first and is labelled without the group's label map.
			nou.Add(IaStarea(new MembruGrup(SectorCurent,
				GrupSectoare.Eticheta(SectorCurent, null), esteCurent: true), vechi));

			var etichete = GrupSectoare.Citeste(SectorCurent)?.Etichete;
			// Relatives are sorted by their displayed label, ignoring case under the current
			// culture.
			foreach (var f in foldereMembri.OrderBy(f => GrupSectoare.Eticheta(f, etichete),
				StringComparer.CurrentCultureIgnoreCase))
			{
				var m = new MembruGrup(f, GrupSectoare.Eticheta(f, etichete), esteCurent: false)
				{
					Lipsa = !Directory.Exists(f) || !InfoSector.EsteSector(f),
				};
				nou.Add(IaStarea(m, vechi));
			}
		}

		// Clearing and refilling use the same lock that was registered for UI collection
		// synchronization.
		lock (_blocare)
		{
			Toate.Clear();
			foreach (var m in nou) Toate.Add(m);
		}
		Schimbat?.Invoke();
	}

	/// <summary>Preia starea de sesiune a membrului din lista anterioară.</summary>
	private static MembruGrup IaStarea(MembruGrup m, Dictionary<string, MembruGrup> vechi)
	{
		// State is copied only when the role matches. A folder that was the open plan and is now a
		// relative starts with fresh state, and the reverse also holds.
		if (vechi.TryGetValue(m.Folder, out var v) && v.EsteCurent == m.EsteCurent)
		{
			m.Incarcat = v.Incarcat;
			m.Modificat = v.Modificat;
			m.Eroare = v.Eroare;
		}
		return m;
	}
}
