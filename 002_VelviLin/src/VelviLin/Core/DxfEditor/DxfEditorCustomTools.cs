/*
 * Numbers cadastral parcels, corrects and validates their geometry, and writes owner, area and
 * subparcel labels into an in-memory netDxf document. Each public entry point checks the document,
 * reads layer names from ConfigLoader.Config.values, pulls polylines and texts through DxfLib and
 * passes them to NetTopology, then reports through MessageManager. Numbering finds parcels without
 * a number text and orders them in bands along the dominant shared-edge direction
 * (SortColumnMajor, DetectDominantAxis, CanonicalEdge). It then gives them free ids counting up
 * from the configured UAT start and writes the last id back to districtData.xml. The "PeAnsamblu"
 * variants gather layers from several sectors through DxfEditorViewModel and keep only the
 * entities each sector's metadata accepts. The subparcel and observation label writers remove the
 * texts they wrote earlier before adding new ones, so running them again replaces their labels.
 */
using DocumentManager;
using DxfClasses;
using FunctionLibrary;
using VelviLin.Core;
using VelviLin.Helpers;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using NetTopologySuite.Geometries;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Xml.Linq;

namespace VelviLin.Core.DxfEditor
{
	/// <summary>
	/// Clasa statică ce conține logica personalizată pentru editarea fișierelor DXF.
	/// </summary>
	public static class DxfEditorCustomTools
	{
		// ─── Actiuni stil CARE Numerotare ───────────────────────────────────────────

		/// <summary>
		/// Numerotează secvențial parcelele care nu conțin deja texte de număr cadastral.
		/// Adaugă etichetele ca Text entities în documentul DXF și actualizează contorul UAT.
		/// </summary>
		/// <param name="dxf">Documentul DXF în memorie.</param>
		/// <param name="idUriInAlteSectoare">Optional; id-uri deja folosite în alte sectoare.</param>
		/// <returns>Numărul de etichete noi adăugate.</returns>
		public static int NumeroteazaParcele(DxfDocument dxf, IEnumerable<int> idUriInAlteSectoare = null)
		{
			if (dxf is null)
				throw new ArgumentNullException(nameof(dxf), "Documentul DXF nu este initializat.");

			// The public overload fixes the direction to TopToBottom, so bands are taken from the
			// highest perpendicular projection downwards and each band is read in ascending order
			// along the dominant axis.
			return NumeroteazaParcele(dxf, FloodDirection.TopToBottom, idUriInAlteSectoare);
		}

		/// <summary>
		/// Corectează geometriile parcelelor și ale aliniamentelor.
		/// </summary>
		/// <param name="dxf">Documentul DXF in memorie.</param>
		/// <returns>Numarul total de corectii aplicate.</returns>
		public static int CorecteazaGeometrii(DxfDocument dxf)
		{
			if (dxf is null)
				throw new ArgumentNullException(nameof(dxf), "Documentul DXF nu este initializat.");

			// Layer names are looked up by configuration key, so renaming a layer in the drawing
			// needs the matching configuration value changed as well.
			string parceleLayer = ConfigLoader.Config.values["layerName_parcele"];
			string aliPLayer = ConfigLoader.Config.values["layerName_ali_p"];

			MessageManager.SendStatus("Corectare geometrii...");

			var parcele = DxfLib.PolylineFromDxf(parceleLayer, dxf);
			var aliP = DxfLib.PolylineFromDxf(aliPLayer, dxf);

			// The correction tolerance here is 0.01 drawing units; the returned count is both
			// reported and returned to the caller.
			int corectii = NetTopology.RunGeometryCorrection(parcele, aliP, 0.01);

			MessageManager.SendMessage($"Corectii geometrii: {corectii}", Brushes.Green);
			return corectii;
		}

		/// <summary>
		/// Validează geometriile parcelelor din documentul DXF curent.
		/// </summary>
		/// <param name="dxf">Documentul DXF in memorie.</param>
		public static void ValideazaGeometrii(DxfDocument dxf)
		{
			if (dxf is null)
				throw new ArgumentNullException(nameof(dxf), "Documentul DXF nu este initializat.");

			string nrCadastraleLayer = ConfigLoader.Config.values["layerName_nrcad"];
			string parceleLayer = ConfigLoader.Config.values["layerName_parcele"];

			MessageManager.SendStatus("Validare geometrii...");

			// Only the texts that pass TextNumericFilter are paired with parcels, so non-numeric
			// texts on the number layer take no part in validation.
			var nrCadastraleAll = DxfLib.TextNumericFilter(DxfLib.TextFromDxf(nrCadastraleLayer, dxf));
			var parceleAll = DxfLib.PolylineFromDxf(parceleLayer, dxf);

			// CheckHasID receives the same two lists that RunGeometryValidation gets next, with
			// the much finer 0.0001 tolerance.
			DxfLib.CheckHasID(nrCadastraleAll, parceleAll);
			NetTopology.RunGeometryValidation(parceleAll, nrCadastraleAll, dxf, 0.0001);

			MessageManager.SendMessage("Validare geometrii finalizată.", Brushes.Green);
		}

		/// <summary>
		/// Validează întregul document DXF (geometrii + intersecții cu alte layere critice).
		/// </summary>
		/// <param name="dxf">Documentul DXF in memorie.</param>
		public static void ValideazaDxf(DxfDocument dxf)
		{
			if (dxf is null)
				throw new ArgumentNullException(nameof(dxf), "Documentul DXF nu este initializat.");

			string nrCadastraleLayer = ConfigLoader.Config.values["layerName_nrcad"];
			string parceleLayer = ConfigLoader.Config.values["layerName_parcele"];
			string intravilanLayer = ConfigLoader.Config.values["layerName_clad_intra"];
			string aliPLayer = ConfigLoader.Config.values["layerName_ali_p"];

			MessageManager.SendStatus("Validare completă...");

			var nrCadastraleAll = DxfLib.TextNumericFilter(DxfLib.TextFromDxf(nrCadastraleLayer, dxf));
			var parceleAll = DxfLib.PolylineFromDxf(parceleLayer, dxf);
			// The intravilan layer texts go through the same numeric filter as the cadastral
			// numbers before the full validation.
			var intravilanAll = DxfLib.TextNumericFilter(DxfLib.TextFromDxf(intravilanLayer, dxf));
			var aliPAll = DxfLib.PolylineFromDxf(aliPLayer, dxf);

			DxfLib.CheckHasID(nrCadastraleAll, parceleAll);
			// Full validation receives parcels, numbers, alignment polylines and intravilan texts,
			// with tolerances 0.01 and 0.
			NetTopology.RunFullValidation(parceleAll, nrCadastraleAll, aliPAll, intravilanAll, dxf, 0.01, 0d);

			MessageManager.SendMessage("Validare completă finalizată.", Brushes.Green);
		}

		/// <summary>
		/// Adaugă pe parcele etichetele cu observațiile de teren (proprietari și suprafață).
		/// </summary>
		/// <param name="dxf">Documentul DXF in memorie.</param>
		/// <returns>Numărul de parcele etichetate.</returns>
		public static int AdaugaObservatii(DxfDocument dxf)
		{
			if (dxf is null)
				throw new ArgumentNullException(nameof(dxf), "Documentul DXF nu este initializat.");

			// A thin wrapper: it only adds the null check before the observation writer.
			return AdaugaObservatiiTeren(dxf);
		}

		/// <summary>
		/// Inserează etichetele de suprafață pentru subparcele.
		/// </summary>
		/// <param name="dxf">Documentul DXF in memorie.</param>
		/// <returns>Numărul de subparcele etichetate.</returns>
		public static int ProceseazaSubparcele(DxfDocument dxf)
		{
			if (dxf is null)
				throw new ArgumentNullException(nameof(dxf), "Documentul DXF nu este initializat.");

			// A thin wrapper: it only adds the null check before the subparcel label writer.
			return InsereazaSuprafeteSubparcele(dxf);
		}

		// ─── Motoare Interne ────────────────────────────────────────────────────────

		/// <summary>
		/// Numerotează parcelele fără număr cadastral.
		/// </summary>
		/// <param name="dxf">Documentul original.</param>
		/// <param name="direction">Sensul propagării.</param>
		/// <param name="idUriRezervate">Id-uri deja folosite în alte documente.</param>
		/// <returns>Numărul de parcele numerotate.</returns>
		private static int NumeroteazaParcele(DxfDocument dxf, FloodDirection direction, IEnumerable<int> idUriRezervate = null)
		{
			var parceleLayer = ConfigLoader.Config.values["layerName_parcele"];
			var nrCadLayer = ConfigLoader.Config.values["layerName_nrcad"];

			// Parcels are the closed polylines of the parcel layer; the texts on the number layer
			// mark which parcels already have a number.
			var parcele = DxfLib.PolylineFromDxf(parceleLayer, dxf);
			var texte = DxfLib.TextFromDxf(nrCadLayer, dxf);

			// Without the number layer there is no layer to put new labels on, so the method
			// returns 0 and adds nothing.
			if (!dxf.Layers.Contains(nrCadLayer))
			{
				MessageManager.SendMessage($"Layer-ul '{nrCadLayer}' nu există!", Brushes.Red);
				return 0;
			}

			var layerNrCad = dxf.Layers[nrCadLayer];
			var parceleNumerotate = new HashSet<Polyline2D>();
			int adaugate = 0;
			var idUriFolosite = new HashSet<int>();

			// Each existing text marks the first parcel FindParent returns for its position as
			// numbered. When its value parses as an int, that id is also reserved; a non-numeric
			// text still marks its parcel but reserves no id.
			foreach (var text in texte)
			{
				if (text != null)
				{
					var parinti = DxfLib.FindParent(new Vertex(text.Position.X, text.Position.Y), parcele);
					if (parinti != null && parinti.Count > 0)
						parceleNumerotate.Add(parinti.First());

					if (int.TryParse(text.Value, out int id))
						idUriFolosite.Add(id);
				}
			}

			// Ids from other sectors join the reserved set, so new numbers don't repeat ones
			// already used there.
			if (idUriRezervate != null)
				idUriFolosite.UnionWith(idUriRezervate);

			// Numbering starts at the configured genCertific_idUAT value; int.Parse throws if that
			// value is not a whole number.
			int idCurent = int.Parse(ConfigLoader.Config.values["genCertific_idUAT"]);
			var neNumerotate = parcele.Except(parceleNumerotate).ToList();

			// When every parcel already has a number, nothing is sorted and the district counter
			// file is left untouched.
			if (neNumerotate.Count == 0) return 0;

			var sortate = SortColumnMajor(neNumerotate, direction);
			// ultimulId is only read when at least one label was added, and the loop always
			// assigns it first.
			int ultimulId = idCurent - 1;

			foreach (var parcela in sortate)
			{
				while (idUriFolosite.Contains(idCurent)) idCurent++;
				NetTopology.AddTextToPolyline(parcela, idCurent.ToString(), dxf, layerNrCad);
				idUriFolosite.Add(idCurent);
				ultimulId = idCurent;
				idCurent++;
				adaugate++;
			}

			// The counter is written as the last id assigned, not as the next free one.
			if (adaugate > 0) ActualizeazaContorUAT(ultimulId);

			return adaugate;
		}

		/// <summary>
		/// Inserează etichetele de suprafață ale subparcelelor, separat pentru partea din afara și din interiorul regiunii de intravilan.
		/// </summary>
		private static int InsereazaSuprafeteSubparcele(DxfDocument dxf)
		{
			var subparceleLayer = ConfigLoader.Config.values["layerName_subparcele"];
			var categoriiLayer = ConfigLoader.Config.values["layerName_nrcad"];
			var intravilanLayer = ConfigLoader.Config.values["layerName_clad_intra"];
			var parceleLayer = ConfigLoader.Config.values["layerName_parcele"];

			// Closed subparcel polylines receive area labels, and open polylines on the same layer
			// serve as split lines for step 3.
			var subparcele = DxfLib.PolylineFromDxf(subparceleLayer, dxf);
			var liniiDeschise = DxfLib.OpenPolylineFromDxf(subparceleLayer, dxf);
			// The old subparcel texts are collected here and removed in step 1, so a rerun
			// replaces labels instead of stacking them.
			var texteVechi = DxfLib.TextFromDxf(subparceleLayer, dxf);
			var texteCategorii = DxfLib.TextFromDxf(categoriiLayer, dxf);

			// The intravilan layer is repaired before its polylines are read, so the region below
			// is built from the repaired geometry.
			ZonaIntravilan.ReparaLayer(dxf, intravilanLayer);
			// Item1 is the combined intravilan geometry and Item2 the list of levels; both are
			// passed together to every IntersectionAreaWithRegion call below.
			var regiune = NetTopology.BuildNestedRegion(DxfLib.PolylineFromDxf(intravilanLayer, dxf), intravilanLayer + "_Suprafete", 0.5);
			NetTopologySuite.Geometries.Geometry regiuneIntravilan = regiune.Item1;
			List<double> nivele = regiune.Item2;

			// This check runs after the region is built; with no subparcel layer the method
			// returns 0 before any text is removed.
			if (!dxf.Layers.Contains(subparceleLayer))
			{
				MessageManager.SendMessage("Layer-ul '" + subparceleLayer + "' nu există!", Brushes.Red);
				return 0;
			}

			var layerSubparcele = dxf.Layers[subparceleLayer];
			int etichetate = 0;

			// 1. Ștergem textele existente de pe layer
			foreach (var textVechi in texteVechi) dxf.Entities.Remove(textVechi);

			// 2. Etichete pentru subparcelele închise
			foreach (var subparcela in subparcele)
			{
				// Only subparcels that contain at least one text from the number layer are
				// labelled, and the first of those texts supplies the category value.
				var categorii = DxfLib.FindChild(subparcela, texteCategorii);

				if (categorii != null && categorii.Any())
				{
					// The intravilan part is rounded to whole square metres before the outside
					// part is derived from it.
					int suprafataIntra = (int)Math.Round(NetTopology.IntersectionAreaWithRegion(subparcela, regiuneIntravilan, nivele));

					// The outside part is the full area minus the rounded intravilan part. For an
					// area of 1250.4 and 800 inside, this writes "450.4_mp|<value>_mp" followed by
					// "800_mp|<value>_m2". A subparcel lying wholly inside gets only the second
					// label.
					if (DxfToCGLib.ToCGPolyline(subparcela).Area - suprafataIntra > 0)
					{
						var eticheta = $"{ (DxfToCGLib.ToCGPolyline(subparcela).Area - suprafataIntra)}_mp|{ categorii.FirstOrDefault().Value.ToString() }_mp";
						NetTopology.AddTextToPolyline(subparcela, eticheta, dxf, layerSubparcele);
					}

					if (suprafataIntra > 0)
					{
						var eticheta = $"{ suprafataIntra }_mp|{ categorii.FirstOrDefault().Value.ToString() }_m2";
						NetTopology.AddTextToPolyline(subparcela, eticheta, dxf, layerSubparcele);
					}
					// The count goes up once per subparcel, whether one or two labels were
					// written.
					etichetate++;
				}
			}

			// 3. Împărțirea parcelelor prin liniile deschise, combinată cu eticheta de categorie
			if (liniiDeschise.Count > 0)
			{
				var parcele = DxfLib.PolylineFromDxf(parceleLayer, dxf);

				// Texte de categorie deja folosite de subparcelele închise
				var usedCatTexts = new HashSet<Text>();
				foreach (var subparcela in subparcele)
				{
					var catUnits = DxfLib.FindChild(subparcela, texteCategorii);
					if (catUnits != null)
						foreach (var c in catUnits) usedCatTexts.Add(c);
				}

				var fallbackCatTexts = texteCategorii.Where(t => !usedCatTexts.Contains(t)).ToList();

				foreach (var parcela in parcele)
				{
					var intraPoly = new List<Polyline2D>();
					// An open line is tied to a parcel when any of its vertices lies inside or on
					// the parcel's edge. A line that crosses the parcel with all of its vertices
					// outside is not picked up.
					foreach (var lin in liniiDeschise)
					{
						bool isOverlaping = false;
						foreach (var vertex in lin.Vertexes)
						{
							if (NetTopology.IsPointInsidePolygonOrLimit(new Vertex(vertex.Position.X, vertex.Position.Y), parcela))
							{
								isOverlaping = true;
								break;
							}
						}
						if (isOverlaping) intraPoly.Add(lin);
					}

					// Parcels with no attached split line, or with no leftover category text
					// inside them, are skipped.
					if (intraPoly.Count == 0) continue;

					var fallbackCatTextsInside = new List<Text>();
					foreach (var cat in fallbackCatTexts)
					{
						if (NetTopology.IsPointInsidePolygonOrLimit(new Vertex(cat.Position.X, cat.Position.Y), parcela))
						{
							fallbackCatTextsInside.Add(cat);
						}
					}

					if (fallbackCatTextsInside.Count == 0) continue;

					// Only parcels that the lines actually cut into more than one piece get
					// labels; an unsplit parcel gets none here.
					var splitPolys = NetTopology.SplitPolygonByLines(parcela, intraPoly);

					if (splitPolys.Count > 1)
					{
						foreach (var bucata in splitPolys)
						{
							// Each piece takes the first leftover category text that falls inside
							// it, and pieces without one are skipped.
							Text catText = null;
							foreach (var catTxt in fallbackCatTextsInside)
							{
								if (NetTopology.IsPointInsideNtsPolygon(catTxt.Position.X, catTxt.Position.Y, bucata))
								{
									catText = catTxt;
									break;
								}
							}

							if (catText == null) continue;

							// Piece areas are rounded, so a sliver under 0.5 square metres rounds
							// to 0 and is skipped.
							int totalP2 = (int)Math.Round(bucata.Area);
							if (totalP2 <= 0) continue;

							// Unlike step 2, both areas here are rounded integers, so these labels
							// always hold whole numbers.
							int intraP2 = (int)Math.Round(NetTopology.IntersectionAreaWithRegion(bucata, regiuneIntravilan, nivele));

							Coordinate interiorPoint;
							try
							{
								// The interior point lies inside the piece. If computing it
								// throws, the centroid is used instead, which can fall outside a
								// concave piece, and the error is reported in red.
								interiorPoint = NetTopologySuite.Algorithm.InteriorPoint.GetInteriorCoord(bucata);
							}
							catch (Exception ex)
							{
								interiorPoint = bucata.Centroid?.Coordinate;
								MessageManager.SendMessage($"Fan-out point fallback: {ex.Message}", Brushes.Red);
							}

							if (interiorPoint != null)
							{
								var catVal = catText.Value.ToString().Trim();
								
								// Both labels for a piece go at the same point, and the piece is
								// counted once.
								if (totalP2 - intraP2 > 0)
								{
									var lbl = $"{totalP2 - intraP2}_mp|{catVal}_mp";
									NetTopology.AddTextToPolylineAtPoint(interiorPoint, lbl, dxf, layerSubparcele);
								}
								if (intraP2 > 0)
								{
									var lbl = $"{intraP2}_mp|{catVal}_m2";
									NetTopology.AddTextToPolylineAtPoint(interiorPoint, lbl, dxf, layerSubparcele);
								}
								etichetate++;
							}
						}
					}
				}
			}

			return etichetate;
		}

		/// <summary>
		/// Scrie pe layer-ul de observații de teren datele extrase din documentele parcelelor.
		/// </summary>
		private static int AdaugaObservatiiTeren(DxfDocument dxf)
		{
			var parceleLayer = ConfigLoader.Config.values["layerName_parcele"];
			var nrCadLayer = ConfigLoader.Config.values["layerName_nrcad"];
			// The observation layer name is fixed in code and the layer is created when the
			// document lacks it.
			string observatiiTerenLayerName = "Observatii teren";

			Layer layerObservatii;
			if (!dxf.Layers.Contains(observatiiTerenLayerName))
			{
				layerObservatii = new Layer(observatiiTerenLayerName);
				dxf.Layers.Add(layerObservatii);
			}
			else
			{
				layerObservatii = dxf.Layers[observatiiTerenLayerName];
			}

			// Earlier texts on this layer are matched by name case-insensitively and copied to a
			// list first, so the loop doesn't enumerate the collection it removes from.
			var texteVechi = dxf.Entities.Texts.Where(t => t.Layer != null && t.Layer.Name.Equals(observatiiTerenLayerName, StringComparison.OrdinalIgnoreCase)).ToList();
			foreach (var t in texteVechi)
			{
				dxf.Entities.Remove(t);
			}

			var parcele = DxfLib.PolylineFromDxf(parceleLayer, dxf);
			var nrCadastrale = DxfLib.TextFromDxf(nrCadLayer, dxf);

			int etichetate = 0;
			foreach (var parcela in parcele)
			{
				// The parcel's first number text, trimmed and parsed, is the key into
				// CGDocManager.Instance.xmlDocList. Parcels whose number doesn't parse or has no
				// document are skipped.
				var copii = DxfLib.FindChild(parcela, nrCadastrale);
				if (copii.Count == 0) continue;

				var valoare = copii.First().Value?.Trim();

				if (int.TryParse(valoare, out int id) && CGDocManager.Instance.xmlDocList.TryGetValue(id, out CGXmlDoc doc))
				{
					var (linii, culoare) = GetObservationData(doc);
					if (linii != null && linii.Count() > 0)
					{
						// The lines, colour and the sizes 2.0 and 1.5 are handed to NetTopology;
						// only parcels that produced at least one line are counted.
						NetTopology.AddTextToPolyline(parcela, linii, dxf, layerObservatii, culoare, 2.0, 1.5);
						etichetate++;
					}
				}
			}

			return etichetate;
		}

		/// <summary>
		/// Extrage proprietarii și suprafața unei parcele din documentul ei.
		/// </summary>
		private static (List<string>, AciColor) GetObservationData(CGXmlDoc doc)
		{
			// Splits the name on whitespace, drops every word containing '.' or ',', and rejoins
			// with single spaces. "Ion I. Popescu," becomes "Ion", and null becomes an empty
			// string.
			string CurataNume(string valoare) => string.Join(" ", (valoare ?? string.Empty)
				.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)
				.Where(cuvant => !cuvant.Contains('.') && !cuvant.Contains(','))).Trim();

			var linii = new List<string>();
			string proprietari = string.Empty;
			var persoane = new Dictionary<string, Person>();

			// Owners come from registrations when electronicID is set, otherwise from the file's
			// acts. With neither source, the result is an empty owner line followed by the area
			// line.
			if (!string.IsNullOrEmpty(doc.electronicID))
			{
				foreach (var inscriere in doc.registrations ?? Enumerable.Empty<Registration>())
				{
					// Only registrations with RightType "TIP_DREPT" are read, and persons with
					// IdCode "COD_EXCLUS" are skipped.
					if (inscriere.RightType == "TIP_DREPT")
					{
						foreach (var persoana in inscriere.Persons ?? Enumerable.Empty<Person>())
						{
							if (persoana.IdCode != "COD_EXCLUS")
							{
								// Persons are keyed by IdCode, so someone listed in several
								// registrations appears once and the last entry wins. Persons with
								// "COD_FARA_IDENTIFICARE" are appended straight away on every
								// occurrence, so they come before the keyed persons in the final
								// string.
								if (persoana.IdCode != "COD_FARA_IDENTIFICARE")
								{
									persoane[persoana.IdCode] = persoana;
								}
								else
								{
									string prenume = CurataNume(persoana.FirstName);
									string nume = CurataNume(persoana.LastName);
									proprietari = proprietari + nume + " " + prenume + ",";
								}
							}
						}
					}
				}

				// With no owners at all, the only line returned is the area; null land gives "0
				// mp".
				if (persoane.Count == 0 && string.IsNullOrWhiteSpace(proprietari))
				{
					linii.Add((doc.land?.Area.ToString() ?? "0") + " mp");
					return (linii, AciColor.ByLayer);
				}

				foreach (var kvp in persoane)
				{
					// A preset person found under the same IdCode supplies the name as LastName
					// then FirstName, without cleaning; otherwise the document's cleaned names are
					// used.
					if (CGDocManager.Instance?.PresetReader?.persoaneLista != null
						&& CGDocManager.Instance.PresetReader.persoaneLista.TryGetValue(kvp.Key, out Person presetata)
						&& presetata != null)
					{
						proprietari = proprietari + presetata.LastName + " " + presetata.FirstName + ",";
					}
					else
					{
						string prenume = CurataNume(kvp.Value.FirstName);
						string nume = CurataNume(kvp.Value.LastName);
						proprietari = proprietari + nume + " " + prenume + ",";
					}
				}

				// Drops the trailing comma. "POP ION,DAN ANA," becomes "POP ION,DAN ANA".
				if (!string.IsNullOrEmpty(proprietari))
					proprietari = proprietari.Remove(proprietari.Length - 1);
			}
			else if (doc.dosar != null && !string.IsNullOrEmpty(doc.NrDosar))
			{
				var nume = new List<string>();
				// Acts are separated by ';'. Each act keeps the text after the first " - " (or the
				// whole act when that separator is missing), then only the text before the first
				// '.', and that text is split on ','. For "12 - Ion Pop,Ana Dan. rest", this
				// yields "Ion Pop" and "Ana Dan".
				foreach (string act in (doc.dosar.Acte ?? string.Empty).Split(';', StringSplitOptions.None))
				{
					if (string.IsNullOrWhiteSpace(act)) continue;

					string[] parti = act.Split(" - ", StringSplitOptions.None);
					string continut = parti.Length >= 2 ? parti[1] : parti[0];

					string[] fraze = continut.Split('.', StringSplitOptions.None);
					if (fraze.Length == 0 || string.IsNullOrWhiteSpace(fraze[0])) continue;

					foreach (string semn in fraze[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
					{
						var scrisa = PresetManager.ActDosar.CitesteSemne(semn);
						// The preset lookup key is the Cnp that CitesteSemne reads when it has
						// one, otherwise its Text. A preset match here is written as FirstName
						// then LastName, the reverse of the registration branch.
						string cheie = scrisa.Cnp ?? scrisa.Text;
						if (CGDocManager.Instance?.PresetReader?.persoaneLista != null
							&& CGDocManager.Instance.PresetReader.persoaneLista.TryGetValue(cheie, out Person presetata)
							&& presetata != null)
						{
							nume.Add(presetata.FirstName + " " + presetata.LastName);
						}
						else
						{
							nume.Add(scrisa.Text);
						}
					}
				}
				// File-based owners are joined with a bare comma and carry no trailing comma to
				// remove.
				proprietari = string.Join(',', nume);
			}

			// The usual result is two lines: the owners, then the area in "mp".
			linii.Add(proprietari);
			linii.Add((doc.land?.Area.ToString() ?? "0") + " mp");
			return (linii, AciColor.ByLayer);
		}

		private static void ActualizeazaContorUAT(int lastUsedId)
		{
			// A missing district file is skipped silently. Only the first StartingFlagNumber
			// element is overwritten, and when none exists the file is not saved.
			var districtFilePath = ConfigLoader.Config.districtPath + "\\districtData.xml";
			if (!File.Exists(districtFilePath)) return;
			var doc = XDocument.Load(districtFilePath);
			var node = doc.Descendants("StartingFlagNumber").FirstOrDefault();
			if (node != null)
			{
				node.Value = lastUsedId.ToString();
				doc.Save(districtFilePath);
			}
		}

		// ─── Helpers Math & Projection ──────────────────────────────────────────────

		private static (double x, double y) Centroid(Polyline2D poly)
		{
			// Averages the vertex coordinates instead of taking the area centroid, so densely
			// vertexed sides pull the point towards them.
			double x = poly.Vertexes.Average(v => v.Position.X);
			double y = poly.Vertexes.Average(v => v.Position.Y);
			return (x, y);
		}

		/// <summary>
		/// Maps each polyline to those sharing an edge whose endpoints snap to the same 0.01 grid
		/// keys, in either direction. The modulo includes the closing edge from the last vertex
		/// back to the first, and zero-length edges are skipped. Edges that only partly overlap, or
		/// meet at a T-junction, don't produce adjacency. The Contains checks keep each neighbour
		/// list free of repeats.
		/// </summary>
		private static Dictionary<Polyline2D, List<Polyline2D>> BuildAdjacency(List<Polyline2D> polys)
		{
			var adjacency = new Dictionary<Polyline2D, List<Polyline2D>>();
			foreach (var p in polys) adjacency[p] = new List<Polyline2D>();

			var edgeToPolys = new Dictionary<((long, long), (long, long)), List<Polyline2D>>();
			foreach (var poly in polys)
			{
				var verts = poly.Vertexes;
				int count = verts.Count;
				for (int i = 0; i < count; i++)
				{
					int next = (i + 1) % count;
					var v1 = verts[i].Position;
					var v2 = verts[next].Position;
					if (Math.Abs(v1.X - v2.X) < 1e-10 && Math.Abs(v1.Y - v2.Y) < 1e-10) continue;

					var edge = CanonicalVertex(v1, v2);
					if (!edgeToPolys.ContainsKey(edge)) edgeToPolys[edge] = new List<Polyline2D>();
					edgeToPolys[edge].Add(poly);
				}
			}

			foreach (var kvp in edgeToPolys)
			{
				var list = kvp.Value;
				for (int i = 0; i < list.Count; i++)
					for (int j = i + 1; j < list.Count; j++)
						if (!ReferenceEquals(list[i], list[j]))
						{
							if (!adjacency[list[i]].Contains(list[j])) adjacency[list[i]].Add(list[j]);
							if (!adjacency[list[j]].Contains(list[i])) adjacency[list[j]].Add(list[i]);
						}
			}
			return adjacency;
		}

		private static double DetectDominantAxis(List<Polyline2D> polygons)
		{
			// Edges are grouped by their direction-free key so that an edge drawn by two polylines
			// lands in one group.
			var edgeInfo = new Dictionary<((long, long), (long, long)), List<(Polyline2D, Vector2, Vector2)>>();

			foreach (var poly in polygons)
			{
				var verts = poly.Vertexes;
				int count = verts.Count;
				for (int i = 0; i < count; i++)
				{
					int next = (i + 1) % count;
					var v1 = verts[i].Position;
					var v2 = verts[next].Position;
					if (Math.Abs(v1.X - v2.X) < 1e-10 && Math.Abs(v1.Y - v2.Y) < 1e-10) continue;

					var edge = CanonicalEdge(v1, v2);
					if (!edgeInfo.ContainsKey(edge)) edgeInfo[edge] = new List<(Polyline2D, Vector2, Vector2)>();
					edgeInfo[edge].Add((poly, v1, v2));
				}
			}

			var sharedEdgeVectors = new List<(Vector2 start, Vector2 end, double length)>();
			foreach (var kvp in edgeInfo)
			{
				var val = kvp.Value;
				bool isShared = false;
				for (int i = 0; i < val.Count && !isShared; i++)
					for (int j = i + 1; j < val.Count && !isShared; j++)
						if (!ReferenceEquals(val[i].Item1, val[j].Item1)) isShared = true;

				// An edge counts only when at least two different polylines share it, and it is
				// measured from its first occurrence.
				if (isShared)
				{
					var (p, v1, v2) = val[0];
					double dx = v2.X - v1.X;
					double dy = v2.Y - v1.Y;
					double len = Math.Sqrt(dx * dx + dy * dy);
					if (len > 1e-10) sharedEdgeVectors.Add((v1, v2, len));
				}
			}

			if (sharedEdgeVectors.Count == 0) return 0.0;

			const int binCount = 180;
			double[] bins = new double[binCount];

			foreach (var (start, end, len) in sharedEdgeVectors)
			{
				double dx = end.X - start.X;
				double theta = Math.Atan2(end.Y - start.Y, dx);
				// Directions are folded into [0, π), so opposite headings share a bin. An edge
				// from (0,0) to (-10,-10) gives -3π/4, which becomes π/4 and falls into bin 45.
				// Atan2 can return exactly π for a leftward edge, and the next line folds that to
				// 0.
				if (theta < 0) theta += Math.PI;
				if (theta >= Math.PI) theta -= Math.PI;

				int bin = (int)(theta / Math.PI * binCount);
				if (bin >= binCount) bin = binCount - 1;
				// Each of the 180 one-degree bins is weighted by edge length, so long shared
				// boundaries dominate over many short ones.
				bins[bin] += len;
			}

			int maxBin = 0;
			for (int i = 1; i < binCount; i++)
				if (bins[i] > bins[maxBin]) maxBin = i;

			// Returns the centre of the heaviest bin, with ties going to the lower bin; bin 45
			// gives 45.5 degrees in radians. Without any shared edge the axis is 0, the x
			// direction.
			return (maxBin + 0.5) * Math.PI / binCount;
		}

		private static List<Polyline2D> SortColumnMajor(List<Polyline2D> polygons, FloodDirection dir)
		{
			// An empty input returns early, which also guarantees that globalSortedPrimary[0]
			// exists further down.
			if (polygons.Count == 0) return new List<Polyline2D>();

			var centroids = new Dictionary<Polyline2D, (double x, double y)>();
			foreach (var p in polygons) centroids[p] = Centroid(p);

			double angle = DetectDominantAxis(polygons);
			double cosA = Math.Cos(angle);
			double sinA = Math.Sin(angle);

			var projections = new Dictionary<Polyline2D, (double pc, double sc)>();
			foreach (var poly in polygons)
			{
				var (cx, cy) = centroids[poly];
				// Rotates each centroid into the dominant-axis frame: pc runs along the axis and
				// sc runs across it.
				double pc = cx * cosA + cy * sinA;
				double sc = -cx * sinA + cy * cosA;
				projections[poly] = (pc, sc);
			}

			double minWidth = 0;
			foreach (var poly in polygons)
			{
				double minS = double.MaxValue, maxS = double.MinValue;
				foreach (var v in poly.Vertexes)
				{
					double s = -v.Position.X * sinA + v.Position.Y * cosA;
					if (s < minS) minS = s;
					if (s > maxS) maxS = s;
				}
				minWidth += (maxS - minS);
			}
			minWidth /= polygons.Count;
			// The band tolerance is 70% of the mean extent across the axis, and never less than 1.
			// Extents of 10, 20 and 30 average 20, giving a tolerance of 14.
			double bandTolerance = Math.Max(minWidth * 0.7, 1.0);


			bool primaryDescending;
			bool secondaryDescending;
			switch (dir)
			{
				case FloodDirection.TopToBottom: primaryDescending = true; secondaryDescending = false; break;
				case FloodDirection.BottomToTop: primaryDescending = false; secondaryDescending = false; break;
				case FloodDirection.LeftToRight: primaryDescending = false; secondaryDescending = true; break;
				case FloodDirection.RightToLeft: primaryDescending = true; secondaryDescending = true; break;
				// An unknown direction behaves like TopToBottom.
				default: primaryDescending = true; secondaryDescending = false; break;
			}

			// Left and right directions use the along-axis projection for bands and the
			// across-axis projection inside each band.
			bool swapAxes = (dir == FloodDirection.LeftToRight || dir == FloodDirection.RightToLeft);

			// Global primary sort using cached projections
			var globalSortedPrimary = new List<Polyline2D>(polygons);
			globalSortedPrimary.Sort((p1, p2) =>
			{
				double v1 = swapAxes ? projections[p1].pc : projections[p1].sc;
				double v2 = swapAxes ? projections[p2].pc : projections[p2].sc;
				int cmp = v1.CompareTo(v2);
				return primaryDescending ? -cmp : cmp;
			});

			// If we swapped axes, we need to recompute widths & band tolerance
			if (swapAxes)
			{
				double widthSum = 0;
				foreach (var poly in polygons)
				{
					double minP = double.MaxValue, maxP = double.MinValue;
					foreach (var v in poly.Vertexes)
					{
						double p = v.Position.X * cosA + v.Position.Y * sinA;
						if (p < minP) minP = p;
						if (p > maxP) maxP = p;
					}
					widthSum += (maxP - minP);
				}
				widthSum /= polygons.Count;
				bandTolerance = Math.Max(widthSum * 0.7, 1.0);
			}

			var result = new List<Polyline2D>();
			var currentBand = new List<Polyline2D>();

			// Helper functions for cached projection retrieval
			double FGetPrimVal(Polyline2D p) => swapAxes ? projections[p].pc : projections[p].sc;
			double FGetSecSortVal(Polyline2D p) => swapAxes ? projections[p].sc : projections[p].pc;

			// Bands are measured from the first polygon of each band, not the previous one. With
			// tolerance 14 and descending values 100, 95, 88, 85, the first three share a band and
			// 85 starts a new one.
			double bandPrimVal = FGetPrimVal(globalSortedPrimary[0]);

			foreach (var poly in globalSortedPrimary)
			{
				double primVal = FGetPrimVal(poly);

				bool newBand = primaryDescending
					? (bandPrimVal - primVal > bandTolerance)
					: (primVal - bandPrimVal > bandTolerance);

				if (newBand && currentBand.Count > 0)
				{
					// Each finished band is ordered by the secondary projection before it is
					// appended, which gives the column-within-band reading order.
					currentBand.Sort((p1, p2) =>
					{
						int cmp = FGetSecSortVal(p1).CompareTo(FGetSecSortVal(p2));
						return secondaryDescending ? -cmp : cmp;
					});
					result.AddRange(currentBand);
					currentBand = new List<Polyline2D>();
					bandPrimVal = primVal;
				}
				currentBand.Add(poly);
			}

			// The last band never meets a new-band trigger, so it is sorted and appended here.
			if (currentBand.Count > 0)
			{
				currentBand.Sort((p1, p2) =>
				{
					int cmp = FGetSecSortVal(p1).CompareTo(FGetSecSortVal(p2));
					return secondaryDescending ? -cmp : cmp;
				});
				result.AddRange(currentBand);
			}

			return result;
		}

		// ─── Actiuni stil CARE Validator ────────────────────────────────────────────

		/// <summary>
		/// Valideaza geometriile pe ansamblul sectoarelor referite, luand in calcul doar entitatile vizibile.
		/// </summary>
		/// <param name="vm">View Model ansamblu.</param>
		public static void ValideazaGeometriiPeAnsamblu(DxfEditorViewModel vm)
		{
			// A null Document throws before any layer is read; the exception names vm as the
			// parameter.
			DxfDocument dxf = vm.Document ?? throw new ArgumentNullException(nameof(vm), "Documentul DXF nu este initializat.");

			var antetGlobal = new List<Text>();
			// LayereleRolului yields a document, layer name and sector metadata for each sector.
			// Entities count when SeVede accepts them, and all of them count when the metadata is
			// null.
			foreach (var layDoc in vm.LayereleRolului("layerName_nrcad"))
			{
				var (layDxfLocal, layNumeRol, sectorMeta) = layDoc;
				antetGlobal.AddRange(DxfLib.TextNumericFilter(DxfLib.TextFromDxf(layNumeRol, layDxfLocal))
					.Where(t => sectorMeta?.SeVede(t) ?? true));
			}

			var parceleGlobal = new List<Polyline2D>();
			foreach (var layDoc in vm.LayereleRolului("layerName_parcele"))
			{
				var (layDxfLocal, layNumeRol, sectorMeta) = layDoc;
				parceleGlobal.AddRange(DxfLib.PolylineFromDxf(layNumeRol, layDxfLocal)
					.Where(p => sectorMeta?.SeVede(p) ?? true));
			}

			MessageManager.SendStatus($"Validare geometrii pe ansamblu ({vm.Referinte.Count} puncte)...");

			DxfLib.CheckHasID(antetGlobal, parceleGlobal);
			// Texts and parcels from every sector are validated together, while results go to the
			// view model's main document.
			NetTopology.RunGeometryValidation(parceleGlobal, antetGlobal, dxf, 0.0001);

			MessageManager.SendMessage("Validarea geometriilor finalizată", Brushes.Green);
		}

		/// <summary>
		/// Aplica corectii geometrice pe ansamblu; poligoanele sectoarelor blocate sau ascunse raman fixe,
		/// iar poligoanele ale caror vertexuri s-au schimbat sunt marcate ca modificate.
		/// </summary>
		public static int CorecteazaGeometriiPeAnsamblu(DxfEditorViewModel vm)
		{
			if (vm.Document is null) throw new ArgumentNullException(nameof(vm), "Documentul DXF nu este initializat.");

			// Polylines of sectors that are Blocat or not Vizibil go into this set, which the
			// correction receives so it can hold them fixed.
			var hardLockFixe = new HashSet<Polyline2D>();

			List<Polyline2D> GetPolyFiltered(string roleKey)
			{
				var result = new List<Polyline2D>();
				foreach (var layDoc in vm.LayereleRolului(roleKey))
				{
					var (layDxfLocal, layNumeRol, sectorMeta) = layDoc;
					var allPolys = DxfLib.PolylineFromDxf(layNumeRol, layDxfLocal).Where(p => sectorMeta?.SeVede(p) ?? true).ToList();
					result.AddRange(allPolys);

					// Detectează sectorul blocat
					if (sectorMeta != null && (sectorMeta.Blocat || !sectorMeta.Vizibil))
					{
						hardLockFixe.UnionWith(allPolys);
					}
				}
				return result;
			}

			var parcele = GetPolyFiltered("layerName_parcele");
			var aliP = GetPolyFiltered("layerName_ali_p");

			MessageManager.SendStatus($"Corectare geometrii pe ansamblu ({vm.Referinte.Count} puncte, {vm.Referinte.Count(s => s.Blocat || !s.Vizibil)} blocate)...");

			// Reținem coordonatele de dinainte pentru a detecta vertex-urile mutate de corectare
			var originalCoords = parcele.Concat(aliP)
				.Where(p => !hardLockFixe.Contains(p)).Distinct()
				.ToDictionary(p => p, p => p.Vertexes.Select(v => v.Position).ToArray());

			int corectii = NetTopology.RunGeometryCorrection(parcele, aliP, 0.01, hardLockFixe);

			// Marcăm ca modificate poligoanele ale căror vertexuri s-au schimbat
			vm.MarcheazaModificat(originalCoords
				.Where(kvp => !kvp.Key.Vertexes.Select(v => v.Position).SequenceEqual(kvp.Value))
				.Select(kvp => (EntityObject)kvp.Key).ToList());

			MessageManager.SendMessage($"Corectii geometrii: {corectii}", Brushes.Green);
			return corectii;
		}

		/// <summary>
		/// Snaps a coordinate to a 0.01 grid. 12.344 gives 1234 and 12.346 gives 1235, so points
		/// closer than 0.01 can still get different keys when they straddle a rounding boundary.
		/// </summary>
		internal static long ToIntKey(double val) => (long)Math.Round(val / 0.01);

		internal static (long, long) GetVertexKey(Vector2 v) => (ToIntKey(v.X), ToIntKey(v.Y));

		/// <summary>
		/// Ordering the two keys lexicographically gives A→B and B→A the same edge key.
		/// </summary>
		internal static ((long, long), (long, long)) CanonicalVertex(Vector2 a, Vector2 b)
		{
			var keyA = GetVertexKey(a);
			var keyB = GetVertexKey(b);
			if (keyA.Item1 < keyB.Item1 || (keyA.Item1 == keyB.Item1 && keyA.Item2 < keyB.Item2))
				return (keyA, keyB);
			return (keyB, keyA);
		}

		/// <summary>
		/// Uses the same 0.01 rounding as ToIntKey; CanonicalEdge is built on this key.
		/// </summary>
		internal static long DeterministicHashKey(double val) => (long)Math.Round(val / 0.01);

		internal static (long, long) DeterministicVertexKey(Vector2 v) => (DeterministicHashKey(v.X), DeterministicHashKey(v.Y));

		// Cheie de muchie independentă de sensul parcurgerii
		internal static ((long, long), (long, long)) CanonicalEdge(Vector2 a, Vector2 b)
		{
			// For (1.004, 2) and (0.5, 3), the keys are (100, 200) and (50, 300), and the result
			// is ((50, 300), (100, 200)).
			var keyA = DeterministicVertexKey(a);
			var keyB = DeterministicVertexKey(b);
			if (keyA.Item1 < keyB.Item1 || (keyA.Item1 == keyB.Item1 && keyA.Item2 < keyB.Item2))
				return (keyA, keyB);
			return (keyB, keyA);
		}
	}
}
