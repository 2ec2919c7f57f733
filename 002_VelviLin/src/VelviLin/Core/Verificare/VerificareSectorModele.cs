namespace VelviLin.Core.Verificare;

/// <summary>Intrarea uneia dintre cele trei surse ale planului de verificare.</summary>
public sealed record ElementVerificare(
	int Id,
	MotivVerificare Motiv,
	SursaParteaIII ParteaIII,
	string CalePdf);

/// <summary>Ce alege utilizatorul pentru o verificare.</summary>
public sealed class PlanVerificare(int populatie, int marimeCeruta, List<ElementVerificare> elemente)
{
	/// <summary>
	/// Total count the sample is drawn from.
	/// </summary>
	public int Populatie { get; } = populatie;

	/// <summary>Ce a cerut utilizatorul: procent sau număr absolut.</summary>
	public int MarimeCeruta { get; } = marimeCeruta;

	public IReadOnlyList<ElementVerificare> Elemente { get; } = elemente;

	/// <summary>
	/// Motiv is a flag set, so one element may count toward several of these totals.
	/// </summary>
	public int InEsantion => Elemente.Count(d => d.Motiv.HasFlag(MotivVerificare.Esantion));

	public int CuParteaIII => Elemente.Count(d => d.Motiv.HasFlag(MotivVerificare.ParteaIII));

	public int FaraDosarIe => Elemente.Count(d => d.Motiv.HasFlag(MotivVerificare.FaraDosarIe));
}
