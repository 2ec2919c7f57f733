/*
 * Data holders for an IE registry import. Each TerenIe carries a label, a text position, an
 * outline and its CladireIe buildings. RezultatGeometriiIe collects the parcels with counters and
 * with lists of skipped or failed items. EntitatiGeometriiIe groups the DXF entities to add, the
 * ones replaced and the layers to create.
 */
using netDxf.Entities;
using netDxf.Tables;
using NetTopologySuite.Geometries;

namespace VelviLin.Core.DxfEditor
{
	/// <summary>
	/// Un teren din registrul IE: eticheta, poziția textului, conturul și clădirile lui.
	/// </summary>
	public sealed class TerenIe
	{
		public string Eticheta { get; init; } = "";
		public Coordinate? PozitieText { get; init; }
		public IReadOnlyList<Coordinate> Contur { get; init; } = [];
		public List<CladireIe> Cladiri { get; } = new();
	}

	public sealed class CladireIe
	{
		/// <summary>
		/// Defaults to null, so every initializer must set it.
		/// </summary>
		public IReadOnlyList<Coordinate> Contur { get; init; } = null!;
		public string Eticheta { get; init; } = "";
		public Coordinate? PozitieText { get; init; }
	}

	public sealed class RezultatGeometriiIe
	{
		public List<TerenIe> Terenuri { get; } = [];
		public int Fisiere { get; set; }
		public int TerenuriFaraGeometrie { get; set; }
		public int TerenuriInAfaraZonei { get; set; }
		public int CladiriCuGeometrie { get; set; }
		public List<string> CladiriFaraGeometrie { get; } = [];
		public List<string> TerenuriInvalide { get; } = new();
		public List<string> Erori { get; } = new();
		public long DurataMs { get; set; }
	}

	public sealed class EntitatiGeometriiIe
	{
		public List<EntityObject> Noi { get; } = [];
		public List<EntityObject> Inlocuite { get; } = [];
		public List<Layer> LayereNoi { get; } = [];
	}
}
