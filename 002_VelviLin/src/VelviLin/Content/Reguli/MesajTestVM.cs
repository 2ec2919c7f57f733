using RuleEngine;

namespace VelviLin.Content.Reguli
{
	/// <summary>
	/// Un mesaj al testului.
	///
	/// Înfășoară un <see cref="MesajSimulare"/>; regula care a scris mesajul,
	/// dacă s-a putut identifica, e alăturată.
	/// </summary>
	public sealed class MesajTestVM
	{
		public MesajTestVM(MesajSimulare mesaj, NodRegulaVM regula, string numeRegula)
		{
			Mesaj = mesaj;
			Regula = regula;
			NumeRegula = numeRegula;
		}

		/// <summary>Mesajul simulării.</summary>
		public MesajSimulare Mesaj { get; }

		/// <summary>Nodul regulii care a scris mesajul; <see langword="null"/> dacă nu s-a putut identifica.</summary>
		public NodRegulaVM Regula { get; }

		/// <summary>Numele regulii, alăturat sursei.</summary>
		public string NumeRegula { get; }

		public string Text => Mesaj.Text;

		public string Gravitate => DescriereRegula.Gravitate(Mesaj.Severitate);

		/// <summary>Sursa, cu regula alăturată, dacă s-a putut identifica.</summary>
		public string Sursa => NumeRegula == null
			? Mesaj.Set
			: Mesaj.Set + " › " + NumeRegula;

		/// <summary>
		/// Compares the displayed severity text against the same constants used for badges on
		/// message nodes, so both views colour alike.
		/// </summary>
		public CuloareInsigna Culoare => Gravitate switch {
			DescriereRegula.Eroare => CuloareInsigna.Eroare,
			DescriereRegula.Avertisment => CuloareInsigna.Avertisment,
			_ => CuloareInsigna.Info
		};

		public InsignaReguli Insigna => new InsignaReguli(Gravitate, Culoare);

		public bool EsteEroare => Culoare == CuloareInsigna.Eroare;

		public bool EsteAvertisment => Culoare == CuloareInsigna.Avertisment;
	}
}
