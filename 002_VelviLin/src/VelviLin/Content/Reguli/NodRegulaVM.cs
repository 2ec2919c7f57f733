using System.Collections.ObjectModel;
using RuleEngine;

namespace VelviLin.Content.Reguli
{
	/// <summary>
	/// O linie a ierarhiei de reguli — un bloc, o regulă, o secțiune sau un comentariu.
	///
	/// Înfășoară un <see cref="NodRegula"/>: tot ce vede utilizatorul vine de acolo
	/// (comanda, descrierea, starea).
	/// </summary>
	public sealed class NodRegulaVM : ModelVizual
	{
		private string _titlu = string.Empty;
		private string _subtitlu;
		private bool _areDescriere;
		private bool _isExpanded = true;
		private bool _isSelected;
		private bool _vizibil = true;
		private bool _potrivireCautare;

		public NodRegulaVM(NodRegula nod, NodRegulaVM parinte, ContextRegula context)
		{
			Nod = nod;
			Parinte = parinte;
			Context = context;
		}

		/// <summary>Nodul pe care îl înfășoară.</summary>
		public NodRegula Nod { get; }

		/// <summary>Nodul părinte; <c>null</c> la rădăcina fișierului.</summary>
		public NodRegulaVM Parinte { get; }

		/// <summary>Câmpurile care se pot folosi în regulile acestui fișier.</summary>
		public ContextRegula Context { get; }

		public TipNodRegula Tip => Nod.Tip;

		public bool EsteSectiune => Nod.Tip == TipNodRegula.Sectiune;

		public bool EsteComentariu => Nod.Tip == TipNodRegula.Comentariu;

		public bool EsteRegula => Nod.EsteElement;

		/// <summary>
		/// Câmpurile care se pot folosi <b>înăuntrul</b> nodului.
		///
		/// Singurul bloc care le schimbă este <c>PENTRU-FIECARE</c>, după colecția lui;
		/// în rest, înăuntrul unui bloc se văd aceleași câmpuri ca în afara lui.
		/// </summary>
		public ContextRegula ContextInterior => Nod.Tip == TipNodRegula.PentruFiecare
			? CatalogReguli.ContextInterior(Nod.Colectie, Context)
			: Context;

		public bool Activ {
			get => Nod.Activ;
			set {
				if (Nod.Activ == value)
					return;
				// The node's state is not changed here; if nobody handles ActivSchimbare the
				// toggle has no effect and Activ still reads the old value.
				ActivSchimbare?.Invoke(this, value);
			}
		}

		/// <summary>
		/// Declanșat de fiecare dată când utilizatorul pornește sau oprește nodul.
		///
		/// Schimbarea stării nu se face aici, ci de cel care ascultă evenimentul.
		/// </summary>
		public event Action<NodRegulaVM, bool> ActivSchimbare;

		/// <summary>Dacă regula chiar se execută: ea însăși și toți strămoșii ei să fie pornite.</summary>
		public bool RuleazaEfectiv => Nod.Activ && (Parinte?.RuleazaEfectiv ?? true);

		/// <summary>Textul principal al nodului.</summary>
		public string Titlu {
			get => _titlu;
			private set => Schimba(ref _titlu, value);
		}

		/// <summary>
		/// Textul de sub titlu: rezumatul regulii, când titlul este descrierea ei.
		/// </summary>
		public string Subtitlu {
			get => _subtitlu;
			private set {
				if (Schimba(ref _subtitlu, value))
					Anunta(nameof(AreSubtitlu));
			}
		}

		public bool AreSubtitlu => !string.IsNullOrWhiteSpace(Subtitlu);

		/// <summary>Dacă regula are descriere; în cazul ăsta <see cref="Titlu"/> e descrierea, nu rezumatul.</summary>
		public bool AreDescriere {
			get => _areDescriere;
			private set => Schimba(ref _areDescriere, value);
		}

		/// <summary>Denumirea tipului, în majuscule, pentru badge.</summary>
		public string Eticheta => Nod.Tip switch {
			TipNodRegula.Daca => "DACĂ",
			TipNodRegula.PentruFiecare => "REPETĂ",
			TipNodRegula.Seteaza => "SETEAZĂ",
			TipNodRegula.Apeleaza => "APELEAZĂ",
			TipNodRegula.Mesaj => DescriereRegula.Gravitate(Nod.Severitate).ToUpperInvariant(),
			TipNodRegula.Sectiune => "SECȚIUNE",
			TipNodRegula.Comentariu => "NOTĂ",
			_ => string.Empty
		};

		public InsignaReguli Insigna => new InsignaReguli(Eticheta, Culoare);

		/// <summary>Culoarea badge-ului; e determinată de tipul nodului, deci nu se reglează în regulă.</summary>
		public CuloareInsigna Culoare => Nod.Tip switch {
			TipNodRegula.Daca => CuloareInsigna.Info,
			TipNodRegula.PentruFiecare => CuloareInsigna.Succes,
			TipNodRegula.Seteaza => CuloareInsigna.Neutru,
			TipNodRegula.Apeleaza => CuloareInsigna.Accent,
			TipNodRegula.Mesaj => DescriereRegula.Gravitate(Nod.Severitate) switch {
				DescriereRegula.Eroare => CuloareInsigna.Eroare,
				DescriereRegula.Avertisment => CuloareInsigna.Avertisment,
				_ => CuloareInsigna.Info
			},
			_ => CuloareInsigna.Neutru
		};

		private GravitateProblema? _gravitateProbleme;
		private string _textProbleme;

		/// <summary>
		/// Gravitatea celei mai severe probleme a nodului, sau <c>null</c> dacă e curat.
		/// </summary>
		public GravitateProblema? GravitateProbleme {
			get => _gravitateProbleme;
			set {
				// AreProbleme and IcoanaProbleme are derived from this value, so they are
				// announced with it.
				if (Schimba(ref _gravitateProbleme, value)) {
					Anunta(nameof(AreProbleme));
					Anunta(nameof(IcoanaProbleme));
				}
			}
		}

		/// <summary>
		/// Only errors and warnings count, so another severity leaves the node looking clean.
		/// </summary>
		public bool AreProbleme => GravitateProbleme is GravitateProblema.Eroare or GravitateProblema.Avertisment;

		/// <summary>Icoana problemelor nodului.</summary>
		public string IcoanaProbleme => GravitateProbleme == GravitateProblema.Eroare
			? "DismissCircle"
			: "Warning";

		/// <summary>Textul problemelor nodului.</summary>
		public string TextProbleme {
			get => _textProbleme;
			set => Schimba(ref _textProbleme, value);
		}

		public bool IsExpanded {
			get => _isExpanded;
			set => Schimba(ref _isExpanded, value);
		}

		public bool IsSelected {
			get => _isSelected;
			set => Schimba(ref _isSelected, value);
		}

		public bool Vizibil {
			get => _vizibil;
			set => Schimba(ref _vizibil, value);
		}

		/// <summary>
		/// Cu o căutare activă, dacă nodul ține de o potrivire.
		/// </summary>
		public bool PotrivireCautare {
			get => _potrivireCautare;
			set => Schimba(ref _potrivireCautare, value);
		}

		/// <summary>Refăcută, după ce s-a schimbat nodul.</summary>
		public void Reimprospateaza()
		{
			string rezumat = DescriereRegula.Rezumat(Nod, Context);
			// Only element nodes use a description as title; a blank or whitespace description
			// falls back to the summary.
			AreDescriere = Nod.EsteElement && !string.IsNullOrWhiteSpace(Nod.Descriere);

			if (AreDescriere) {
				// Setting Subtitlu also announces AreSubtitlu, so the subtitle row hides when it
				// becomes null.
				Titlu = Nod.Descriere.Trim();
				Subtitlu = rezumat;
			}
			else {
				Titlu = rezumat;
				Subtitlu = null;
			}

			// These properties read Nod directly and have no backing field, so they must be
			// announced by hand after the node changes.
			Anunta(nameof(EsteRegula));
			Anunta(nameof(EsteSectiune));
			Anunta(nameof(Eticheta));
			Anunta(nameof(Activ));
			Anunta(nameof(RuleazaEfectiv));
		}

		/// <summary>Anunță noua stare a nodului și a tuturor descendenților lui.</summary>
		public void ReimprospateazaStarea()
		{
			// RuleazaEfectiv depends on every ancestor, so a change on one node must be
			// re-announced down the whole subtree.
			Anunta(nameof(Activ));
			Anunta(nameof(RuleazaEfectiv));

			foreach (var copil in Copii)
				copil.ReimprospateazaStarea();
		}

		/// <summary>Nodurile copil.</summary>
		public ObservableCollection<NodRegulaVM> Copii { get; } = new ObservableCollection<NodRegulaVM>();

		/// <summary>Nodul și tot ce e dedesubtul lui.</summary>
		public System.Collections.Generic.IEnumerable<NodRegulaVM> CuDescendenti()
		{
			yield return this;

			foreach (var copil in Copii)
				foreach (var lanț in copil.CuDescendenti())
					yield return lanț;
		}

		/// <summary>Drumul de la rădăcina fișierului până la părintele nodului: „Aduna taxă › Dupa-Potrivire".</summary>
		public string Locatie {
			get {
				var parti = new List<string>();

				// The node's own title is left out; the path stops at its parent, and a root node
				// gives an empty string.
				for (var n = Parinte; n != null; n = n.Parinte) {
					// Long titles are cut to their first 45 characters plus "...", so a
					// 60-character title shows as 48; Insert(0) keeps root-first order while
					// walking upward.
					parti.Insert(0, n.Titlu.Length > 48
						? n.Titlu.Substring(0, 45) + "..."
						: n.Titlu);
				}

				return string.Join(" › ", parti);
			}
		}
	}
}
