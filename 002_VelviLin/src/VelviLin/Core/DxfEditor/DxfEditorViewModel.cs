using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using netDxf;
using netDxf.Entities;
using netDxf.Tables;
using VelviLin.Core.Sectoare;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>
    /// Starea editorului DXF: desenul deschis, sectoarele aduse în referință, unealta, vederea,
    /// selecția și clipboard-ul. Lista de entități și de layere ale canvas-ului se reface la prima
    /// citire după o schimbare a desenului.
    /// </summary>
    public partial class DxfEditorViewModel
    {
        private static List<EntityObject> _clipboard = new();
        private List<EditorEntity>? _entitati;
        private List<EditorLayer>? _layere;
        private bool _deRefacut = true;

        public DxfDocument? Document { get; private set; }
        public string? FilePath { get; private set; }
        public EditorMode Mode { get; set; } = EditorMode.Editor;
        public EditorToolType CurrentTool { get; set; } = EditorToolType.None;
        public EditorCommandManager CommandManager { get; } = new();
        public bool IsModified { get; set; }

        /// <summary>Data scrierii de pe disc a fișierului deschis, reținută la încărcare și la salvare.</summary>
        public DateTime StampPlansa { get; private set; }

        public double ZoomLevel { get; set; } = 1;
        public double PanX { get; set; }
        public double PanY { get; set; }

        public bool SnapEnabled { get; set; } = true;
        public bool SnapEndpoint { get; set; } = true;
        public bool SnapMidpoint { get; set; } = true;
        public bool SnapIntersection { get; set; } = true;
        public bool SnapExtended { get; set; }
        public bool SnapNearest { get; set; }

        public bool AreaColoringEnabled { get; set; }

        /// <summary>Parcelele desenului legate de documentele CGXML deschise.</summary>
        public Dictionary<Polyline2D, global::DocumentManager.CGXmlDoc> ParcelDocLinks { get; } = new();

        /// <summary>Sectoarele rude încărcate în referință.</summary>
        public List<SectorReferit> Referinte { get; } = new();

        public EditorLayer? ActiveLayer { get; set; }

        public event Action? EntitiesChanged;
        public event Action? SelectionChanged;
        public event Action? ReferinteSchimbate;

        /// <summary>Entitățile de pe canvas: ale desenului, apoi ale sectoarelor în referință.</summary>
        public List<EditorEntity> Entities
        {
            get
            {
                Reface();
                return _entitati!;
            }
        }

        public List<EditorLayer> Layers
        {
            get
            {
                Reface();
                return _layere!;
            }
        }

        /// <summary>Entitățile copiate, comune tuturor filelor.</summary>
        public List<EntityObject> Clipboard => _clipboard;

        /// <summary>Numele desenului din care s-a copiat ultima oară.</summary>
        public static string? SursaClipboard { get; private set; }

        /// <summary>Secvența clipboard-ului sistemului citită ultima oară.</summary>
        public static uint SecventaClipboardSistem { get; private set; }

        public static void MarcheazaClipboardSistemCitit() => SecventaClipboardSistem = ClipboardCad.Secventa;

        /// <summary>Data ultimei scrieri a fișierului (UTC), ca în <see cref="SectorReferit.StampDisc"/>.</summary>
        public static DateTime StampDisc(string cale) => File.GetLastWriteTimeUtc(cale);

        /// <summary>Desenul deschis a fost scris pe disc de altcineva de la încărcare.</summary>
        public bool PlansaSchimbataPeDisc => FilePath != null && File.Exists(FilePath)
            && File.GetLastWriteTimeUtc(FilePath) != StampPlansa;

        // ==================== DOCUMENT ====================

        /// <summary>Pune desenul dat în editor; istoricul de comenzi și selecția se golesc.</summary>
        public void LoadDocument(DxfDocument document, string? cale)
        {
            Document = document;
            FilePath = cale == null ? null : Path.GetFullPath(cale);
            StampPlansa = cale != null && File.Exists(cale) ? StampDisc(cale) : default;
            IsModified = false;
            ParcelDocLinks.Clear();
            CommandManager.Clear();
            RebuildFromDocument();
        }

        /// <summary>Anunță că desenul s-a schimbat; entitățile și layerele se refac la prima citire.</summary>
        public void RebuildFromDocument()
        {
            _deRefacut = true;
            EntitiesChanged?.Invoke();
        }

        public void MarcheazaModificat(DxfDocument document)
        {
            var referinta = Referinte.FirstOrDefault(r => r.Document == document);
            if (referinta != null) referinta.IsModified = true;
            else IsModified = true;
        }

        /// <summary>Marchează modificat fiecare desen (plansa ori referință) din care fac parte entitățile.</summary>
        public void MarcheazaModificat(List<EntityObject> entitati)
        {
            foreach (var doc in entitati.Select(DocumentulEntitatii).Distinct())
                MarcheazaModificat(doc);
        }

        /// <summary>Desenul din care face parte entitatea: al unei referințe ori plansa deschisă.</summary>
        public DxfDocument DocumentulEntitatii(EntityObject entitate) =>
            Referinte.FirstOrDefault(r => FiltruSectorInrudit.Afisabile(r.Document).Contains(entitate))?.Document ?? Document!;

        /// <summary>Salvează desenul peste fișierul lui; null dacă nu e nimic de salvat.</summary>
        public RezultatSalvareDxf? SaveDxf()
        {
            if (Document == null || FilePath == null || Mode != EditorMode.Editor) return null;
            var rezultat = DxfFisier.Salveaza(Document, FilePath);
            StampPlansa = StampDisc(FilePath);
            IsModified = false;
            return rezultat;
        }

        /// <summary>Salvează desenul în alt fișier, care devine fișierul deschis.</summary>
        public RezultatSalvareDxf? SaveDxfAs(string cale, bool standalone)
        {
            if (Document == null) return null;
            var rezultat = DxfFisier.Salveaza(Document, cale);
            FilePath = Path.GetFullPath(cale);
            StampPlansa = StampDisc(FilePath);
            IsModified = false;
            return rezultat;
        }

        /// <summary>Fișierul deschis a fost mutat ori redenumit pe disc.</summary>
        public void FisierMutat(string caleNoua)
        {
            FilePath = Path.GetFullPath(caleNoua);
            if (File.Exists(FilePath)) StampPlansa = StampDisc(FilePath);
        }

        // ==================== SECTOARE ÎN REFERINȚĂ ====================

        public SectorReferit? Referinta(string folder) =>
            Referinte.FirstOrDefault(r => InfoSector.AcelasiFolder(r.Folder, folder));

        /// <summary>Aduce un sector în referință; prefixul lui se schimbă dacă se ciocnește cu al altuia.</summary>
        public void AdaugaReferinta(SectorReferit sector)
        {
            int n = 2;
            var prefix = sector.Prefix;
            while (Referinte.Any(r => string.Equals(r.Prefix, sector.Prefix, StringComparison.OrdinalIgnoreCase)))
                sector.Prefix = prefix + "_" + n++;
            StareSectoareInrudite.Aplica(sector);
            sector.ReflectaObiectele();
            Referinte.Add(sector);
            RebuildFromDocument();
            AnuntaReferinteSchimbate();
        }

        public void ScoateReferinta(SectorReferit sector)
        {
            if (!Referinte.Remove(sector)) return;
            RebuildFromDocument();
            AnuntaReferinteSchimbate();
        }

        /// <summary>Pune în locul desenului unei referințe cel citit de pe disc.</summary>
        public void InlocuiesteDesenul(SectorReferit sector, DxfDocument document, DateTime stampDisc)
        {
            sector.Document = document;
            sector.StampDisc = stampDisc;
            sector.IsModified = false;
            sector.ReflectaObiectele();
            RebuildFromDocument();
            AnuntaReferinteSchimbate();
        }

        /// <summary>
        /// Sectorul dat devine plansa la care se lucrează, iar plansa de pînă acum (sectorul
        /// <paramref name="info"/>) trece în referință.
        /// </summary>
        public void TreciPePlansa(SectorReferit sector, InfoSector info)
        {
            Referinte.Remove(sector);
            if (Document != null && FilePath != null)
            {
                var vechi = new SectorReferit(info, Document, FilePath, StampPlansa) { IsModified = IsModified };
                AdaugaReferinta(vechi);
            }
            Document = sector.Document;
            FilePath = sector.CaleDxf;
            StampPlansa = sector.StampDisc;
            IsModified = sector.IsModified;
            ParcelDocLinks.Clear();
            CommandManager.Clear();
            RebuildFromDocument();
            AnuntaReferinteSchimbate();
        }

        public RezultatSalvareDxf SalveazaReferinta(SectorReferit sector)
        {
            var rezultat = DxfFisier.Salveaza(sector.Document, sector.CaleDxf);
            sector.StampDisc = StampDisc(sector.CaleDxf);
            sector.IsModified = false;
            return rezultat;
        }

        public void AnuntaReferinteSchimbate() => ReferinteSchimbate?.Invoke();

        /// <summary>
        /// Pentru fiecare desen (plansa, apoi referințele vizibile), layerul care are rolul dat:
        /// în plansă cel din configurare, în referință cel din rolurile sectorului.
        /// </summary>
        public IEnumerable<(DxfDocument, string, SectorReferit?)> LayereleRolului(string rol)
        {
            if (Document != null && ConfigLoader.Config.values.TryGetValue(rol, out var layer))
                yield return (Document, layer, null);
            foreach (var r in Referinte)
                if (r.Sector.Roluri.TryGetValue(rol, out var layerR) && !string.IsNullOrWhiteSpace(layerR))
                    yield return (r.Document, layerR, r);
        }

        public IEnumerable<EditorLayer> LayereleSectorului(SectorReferit? sector) =>
            Layers.Where(l => l.Referinta == sector);

        // ==================== SELECȚIE / VIZIBILITATE ====================

        /// <summary>O entitate se vede dacă layerul ei se vede și, în referință, sectorul ei se vede.</summary>
        public bool EsteVizibila(EditorEntity e)
        {
            if (e.Referinta != null && (!e.Referinta.Vizibil || !e.Referinta.SeVede(e.DxfEntity!)
                || e.Referinta.LayereAscunse.Contains(e.DxfEntity!.Layer?.Name ?? ""))) return false;
            var layer = Layers.FirstOrDefault(l => l.Name == e.LayerName && l.Referinta == e.Referinta);
            return layer == null || layer.IsVisible;
        }

        /// <summary>Se selectează doar entitățile vizibile, de pe layere neblocate, din sectoare neblocate.</summary>
        public bool EsteSelectabila(EditorEntity e)
        {
            if (!EsteVizibila(e) || (e.Referinta != null && e.Referinta.Blocat)) return false;
            var layer = Layers.FirstOrDefault(l => l.Name == e.LayerName && l.Referinta == e.Referinta);
            return layer == null || !layer.IsLocked;
        }

        public void ClearSelection()
        {
            foreach (var e in Entities) e.IsSelected = false;
            NotifySelectionChanged();
        }

        public void SelectEntity(EditorEntity e)
        {
            e.IsSelected = true;
            NotifySelectionChanged();
        }

        public List<EditorEntity> GetSelectedEntities() => Entities.Where(e => e.IsSelected).ToList();

        public void NotifySelectionChanged() => SelectionChanged?.Invoke();

        // ==================== CLIPBOARD ====================

        /// <summary>Copiază entitățile selectate în clipboard-ul comun; întoarce câte s-au copiat.</summary>
        public int CopySelectedToClipboard(string sursa)
        {
            var copii = GetSelectedEntities().Where(e => e.DxfEntity != null)
                .Select(e => (EntityObject)e.DxfEntity!.Clone()).ToList();
            if (copii.Count == 0) return 0;
            PuneInClipboard(copii, sursa);
            return copii.Count;
        }

        public void PuneInClipboard(List<EntityObject> entitati, string sursa)
        {
            _clipboard = entitati;
            SursaClipboard = sursa;
            SecventaClipboardSistem = ClipboardCad.Secventa;
        }

        /// <summary>
        /// Lipește copii ale clipboard-ului, deplasate cu <paramref name="deplasare"/> (DXF), în plansă
        /// ori în sectorul dat, printr-o comandă anulabilă.
        /// </summary>
        public void PasteFromClipboard(bool peLoc, Vector2? deplasare, SectorReferit? sector)
        {
            if (_clipboard.Count == 0) return;
            var copii = _clipboard.Select(e => (EntityObject)e.Clone()).ToList();
            if (!peLoc && deplasare is { } d)
                foreach (var e in copii) OffsetEntity(e, d.X, d.Y);
            CommandManager.Execute(new Commands.PasteEntitiesCommand(this, copii, sector?.Document));
        }

        /// <summary>Mută entitatea cu (dx, dy) în coordonate DXF.</summary>
        public static void OffsetEntity(EntityObject e, double dx, double dy)
        {
            switch (e)
            {
                case Polyline2D p:
                    foreach (var v in p.Vertexes) v.Position = new Vector2(v.Position.X + dx, v.Position.Y + dy);
                    break;
                case Line l:
                    l.StartPoint = new Vector3(l.StartPoint.X + dx, l.StartPoint.Y + dy, l.StartPoint.Z);
                    l.EndPoint = new Vector3(l.EndPoint.X + dx, l.EndPoint.Y + dy, l.EndPoint.Z);
                    break;
                case Text t:
                    t.Position = new Vector3(t.Position.X + dx, t.Position.Y + dy, t.Position.Z);
                    break;
                case MText m:
                    m.Position = new Vector3(m.Position.X + dx, m.Position.Y + dy, m.Position.Z);
                    break;
                case Point pt:
                    pt.Position = new Vector3(pt.Position.X + dx, pt.Position.Y + dy, pt.Position.Z);
                    break;
                case Insert i:
                    i.Position = new Vector3(i.Position.X + dx, i.Position.Y + dy, i.Position.Z);
                    break;
            }
        }

        // ==================== ARII ====================

        public enum SursaArieTinta { Niciuna, IE, Legala, Posesie }

        /// <summary>Aria cu care se compară parcela: din IE, altfel legală, altfel din posesie.</summary>
        public static (SursaArieTinta, int) ArieTinta(global::DocumentManager.CGXmlDoc doc)
        {
            if (int.TryParse(doc.dosar?.IEArea, out var ie)) return (SursaArieTinta.IE, ie);
            if (int.TryParse(doc.dosar?.ArieLegala, out var legala)) return (SursaArieTinta.Legala, legala);
            if (int.TryParse(doc.dosar?.AriePosesie, out var posesie)) return (SursaArieTinta.Posesie, posesie);
            return (SursaArieTinta.Niciuna, 0);
        }

        /// <summary>
        /// Leagă fiecare parcelă închisă de pe layerul parcelelor de documentul al cărui ID e numărul
        /// din textul de pe layerul numerelor aflat în ea; parcelele fără text ori document rămân nelegate.
        /// </summary>
        public void LeagaParcelele(IEnumerable<global::DocumentManager.CGXmlDoc> documente, string layerParcele, string layerNr)
        {
            ParcelDocLinks.Clear();
            if (Document == null) return;
            var dupaId = documente.GroupBy(d => d.ID).ToDictionary(g => g.Key, g => g.First());
            var numere = new List<(Text text, global::DocumentManager.CGXmlDoc doc)>();
            foreach (var t in Document.Entities.Texts)
                if ((t.Layer?.Name.Equals(layerNr, StringComparison.OrdinalIgnoreCase) ?? false)
                    && int.TryParse(t.Value?.Trim(), out var id) && dupaId.TryGetValue(id, out var doc))
                    numere.Add((t, doc));
            foreach (var poly in Document.Entities.Polylines2D.Where(p => p.IsClosed && (p.Layer?.Name.Equals(layerParcele, StringComparison.OrdinalIgnoreCase) ?? false)))
            {
                var gasit = numere.FirstOrDefault(n => IsPointInsideClosedPolyline(poly, n.text.Position.X, n.text.Position.Y));
                if (gasit.doc != null) ParcelDocLinks[poly] = gasit.doc;
            }
        }

        public global::DocumentManager.CGXmlDoc? FindLinkedDoc(Polyline2D poly) =>
            ParcelDocLinks.TryGetValue(poly, out var doc) ? doc : null;

        /// <summary>
        /// Aria desenată, rotunjită la mp, a parcelei și a celorlalte parcele legate de același
        /// document; întoarce și ID-urile acelor documente.
        /// </summary>
        public (int, List<int>) AriaDeComparat(Polyline2D poly, global::DocumentManager.CGXmlDoc doc, HashSet<Polyline2D>? excluse)
        {
            var legate = ParcelDocLinks.Where(p => p.Value == doc && (excluse == null || !excluse.Contains(p.Key))).Select(p => p.Key).ToList();
            if (!legate.Contains(poly)) legate.Add(poly);
            double arie = legate.Sum(AriaPolilinie);
            return ((int)Math.Round(arie), legate.Select(p => ParcelDocLinks.TryGetValue(p, out var d) ? d.ID : doc.ID).Distinct().ToList());
        }

        /// <summary>Aria (pozitivă) a poliliniei, cu formula lui Gauss pe vârfuri.</summary>
        public static double AriaPolilinie(Polyline2D p)
        {
            double s = 0;
            var v = p.Vertexes;
            for (int i = 0; i < v.Count; i++)
            {
                var a = v[i].Position;
                var b = v[(i + 1) % v.Count].Position;
                s += a.X * b.Y - b.X * a.Y;
            }
            return Math.Abs(s) / 2;
        }

        /// <summary>Punct în interiorul poliliniei închise (regula par-impar pe vârfuri).</summary>
        public static bool IsPointInsideClosedPolyline(Polyline2D p, double x, double y)
        {
            var v = p.Vertexes;
            bool inauntru = false;
            for (int i = 0, j = v.Count - 1; i < v.Count; j = i++)
            {
                var a = v[i].Position;
                var b = v[j].Position;
                if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
                    inauntru = !inauntru;
            }
            return inauntru;
        }

        // ==================== REFACERE ====================

        private void Reface()
        {
            if (!_deRefacut && _entitati != null) return;
            _deRefacut = false;
            var selectate = _entitati?.Where(e => e.IsSelected).Select(e => e.DxfEntity).ToHashSet() ?? new();
            var vizibilitate = _layere?.ToDictionary(l => (l.Name, l.Referinta), l => (l.IsVisible, l.IsLocked));
            var activ = ActiveLayer;
            _entitati = new List<EditorEntity>();
            _layere = new List<EditorLayer>();
            if (Document != null)
                Adauga(Document, null, selectate, vizibilitate);
            foreach (var r in Referinte)
                Adauga(r.Document, r, selectate, vizibilitate);
            ActiveLayer = _layere.FirstOrDefault(l => activ != null && l.Name == activ.Name && l.Referinta == activ.Referinta)
                ?? _layere.FirstOrDefault(l => l.Referinta == null);
            if (ActiveLayer != null) ActiveLayer.IsActive = true;
        }

        private void Adauga(DxfDocument doc, SectorReferit? r, HashSet<EntityObject?> selectate,
            Dictionary<(string, SectorReferit?), (bool, bool)>? vizibilitate)
        {
            var prefix = r == null ? "" : r.Prefix + "_";
            var entitati = FiltruSectorInrudit.Afisabile(doc).ToList();
            var dupaNume = new Dictionary<Layer, EditorLayer>();
            foreach (var layer in doc.Layers)
            {
                var el = new EditorLayer
                {
                    Name = prefix + layer.Name,
                    NumeInDesen = layer.Name,
                    Referinta = r,
                    EntityCount = entitati.Count(e => e.Layer == layer),
                };
                if (vizibilitate != null && vizibilitate.TryGetValue((el.Name, r), out var v))
                    (el.IsVisible, el.IsLocked) = v;
                _layere!.Add(el);
                dupaNume[layer] = el;
            }
            foreach (var e in entitati)
            {
                _entitati!.Add(new EditorEntity
                {
                    DxfEntity = e,
                    LayerName = prefix + (e.Layer?.Name ?? ""),
                    Referinta = r,
                    IsSelected = selectate.Contains(e),
                    Bounds = Limite(e),
                    Layer = e.Layer != null && dupaNume.TryGetValue(e.Layer, out var el) ? el : null,
                    Kind = e is Text or MText ? EditorEntityKind.Text : EditorEntityKind.Entity,
                });
            }
        }
    }
}
