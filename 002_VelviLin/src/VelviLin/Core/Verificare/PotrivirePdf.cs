namespace VelviLin.Core.Verificare;

/// <summary>
/// Result of matching PDFs to registry ids; ids that do not match or repeat are kept as text for
/// reporting.
/// </summary>
public sealed class PotrivirePdf
{
	/// <summary>Identificatorul publicat → calea PDF-ului.</summary>
	public Dictionary<int, string> PeId { get; } = [];

	/// <summary>Identificatorii citiți dintr-un PDF dar care nu apar în registru.</summary>
	public List<string> Necorelate { get; } = [];

	/// <summary>Identificatorii publicați de mai multe PDF-uri.</summary>
	public List<string> Duble { get; } = [];
}
