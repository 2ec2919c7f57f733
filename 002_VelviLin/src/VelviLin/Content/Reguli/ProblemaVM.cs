using RuleEngine;

namespace VelviLin.Content.Reguli
{
	/// <summary>
	/// Un rând din panoul de probleme.
	///
	/// Înfășoară un <see cref="ProblemaRegula"/> și, dacă există, nodul din arbore
	/// la care se referă.
	/// </summary>
	public sealed class ProblemaVM
	{
		public ProblemaVM(ProblemaRegula problema, NodRegulaVM nod)
		{
			Problema = problema;
			Nod = nod;
		}

		/// <summary>Problema înfășurată.</summary>
		public ProblemaRegula Problema { get; }

		/// <summary>Nodul din arbore la care se referă problema. Poate lipsi.</summary>
		public NodRegulaVM Nod { get; }

		public GravitateProblema Gravitate => Problema.Gravitate;

		public string Mesaj => Problema.Mesaj;

		/// <summary>Regula, cu drumul până la ea: „Aduna taxă › Dupa-Potrivire".</summary>
		public string Regula => Nod != null
			? (string.IsNullOrEmpty(Nod.Locatie) ? Nod.Titlu : Nod.Locatie + " › " + Nod.Titlu)
			: string.Empty;

		/// <summary>Denumirea simbolului aplicație din cataloagele UI.</summary>
		public string Icoana => Gravitate switch {
			GravitateProblema.Eroare => "DismissCircle",
			GravitateProblema.Avertisment => "Warning",
			_ => "Info"
		};
	}
}
