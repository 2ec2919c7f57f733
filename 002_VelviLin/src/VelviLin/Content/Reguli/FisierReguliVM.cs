using RuleEngine;

namespace VelviLin.Content.Reguli
{
	/// <summary>
	/// Un fișier de reguli, așa cum apare în panoul din stânga.
	///
	/// Înfășoară un <see cref="SetReguli"/> sau, pentru fișierele alese de pe disc,
	/// calea pe care se află, și spune totul despre el: unde e, dacă e al serverului,
	/// al sectorului sau extern, dacă e pornit și dacă mai poate fi modificat.
	/// </summary>
	public sealed class FisierReguliVM : ModelVizual
	{
		private bool _activ;
		private bool _modificat;
		private string _detalii = string.Empty;
		private IReadOnlyList<InsignaReguli> _insigne = Array.Empty<InsignaReguli>();

		/// <summary>
		/// Pass either a set, or null with the disk path; Loc, Nume and Cale all decide from which
		/// one is present.
		/// </summary>
		public FisierReguliVM(SetReguli set, string caleExterna = null)
		{
			Set = set;
			CaleExterna = caleExterna;
		}

		/// <summary>Setul din memorie, dacă fișierul nu a fost ales de pe disc.</summary>
		public SetReguli Set { get; }

		/// <summary>Calea fișierului, pentru fișierele alese de pe disc.</summary>
		public string CaleExterna { get; }

		/// <summary>De unde vine fișierul.</summary>
		public LocFisierReguli Loc {
			get {
				// A null Set is what marks a file picked from disk; any other file is Server or
				// Sector by its origin, so an origin other than Server counts as Sector.
				if (Set == null)
					return LocFisierReguli.Extern;
				return Set.Sursa == SursaSetReguli.Server ? LocFisierReguli.Server : LocFisierReguli.Sector;
			}
		}

		/// <summary>Numele afișat.</summary>
		public string Nume => Set?.Nume ?? Path.GetFileNameWithoutExtension(CaleExterna) ?? string.Empty;

		/// <summary>Calea de pe disc, dacă există.</summary>
		public string Cale => Set?.Cale ?? CaleExterna;

		/// <summary>Un fișier extern sau cu eroare de citire nu se poate modifica.</summary>
		public bool PoateFiModificat => Loc != LocFisierReguli.Extern && Set?.EroareCitire == null;

		/// <summary>Un fișier extern sau cu eroare de citire nu se poate porni sau opri.</summary>
		public bool PoatePorniOpri => Loc != LocFisierReguli.Extern && Set?.EroareCitire == null;

		/// <summary>Grupul din care face parte în listă.</summary>
		public string Grup => Loc switch {
			LocFisierReguli.Server => "De la server",
			LocFisierReguli.Sector => "Din sector",
			_ => "De pe disc"
		};

		/// <summary>Denumirea simbolului aplicație din cataloagele UI.</summary>
		public string Icoana => Loc switch {
			LocFisierReguli.Server => "Suitcase",
			LocFisierReguli.Sector => Set?.EsteCopie == true ? "Copy" : "Puzzle",
			_ => "Eye"
		};

		/// <summary>Pornit sau oprit.</summary>
		public bool Activ {
			get => _activ;
			set {
				// Schimba reports whether the value changed, so setting the same state again
				// raises no ActivSchimbat.
				if (Schimba(ref _activ, value))
					ActivSchimbat?.Invoke(this);
			}
		}

		/// <summary>Declanșat de fiecare dată când se schimbă starea fișierului prin <see cref="Activ"/>.</summary>
		public event Action<FisierReguliVM> ActivSchimbat;

		/// <summary>Stabilește starea fișierului fără a declanșa <see cref="ActivSchimbat"/> — pentru restaurare.</summary>
		public void PuneActiv(bool activ)
		{
			// Writes the field directly so listeners are not told, but the binding still refreshes
			// through Anunta.
			_activ = activ;
			Anunta(nameof(Activ));
		}

		/// <summary>S-a modificat de la ultima salvare.</summary>
		public bool Modificat {
			get => _modificat;
			set => Schimba(ref _modificat, value);
		}

		/// <summary>Text cu detalii, sub titlu.</summary>
		public string Detalii {
			get => _detalii;
			set => Schimba(ref _detalii, value);
		}

		/// <summary>Indiciile fișierului.</summary>
		public IReadOnlyList<InsignaReguli> Insigne {
			get => _insigne;
			set => Schimba(ref _insigne, value);
		}

		/// <summary>
		/// An external file has no Set, so Cale is CaleExterna here; if that is null the text is
		/// just the suffix.
		/// </summary>
		public string ToolTip => Loc switch {
			LocFisierReguli.Server => "Regulile acestui sector, puse la dispoziție de server",
			LocFisierReguli.Sector => Cale ?? string.Empty,
			_ => Cale + " (nu face parte din fluxul DRA)"
		};
	}
}
