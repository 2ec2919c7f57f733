/*
 * Holds the district's CG documents in memory, keyed by integer ID, and keeps them in step with
 * one XML database file whose path comes from the configuration. Initialize creates the
 * process-wide instance and loads the file, and the Instance getter throws until that has
 * happened. Loading parses each doc node, reads identities missing from the file out of the
 * drawings in parallel, writes them back, then relinks dosare and recomputes part groups and
 * sector areas. SaveDatabase and import rewrite the whole file, SaveDocumentToDatabase patches one
 * node, and geometry updates, applied intravilan changes and imports rebuild GrupuriParti.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Windows.Media;
using System.Xml.Linq;
using ConfigLoader;
using FunctionLibrary;
using VelviLin.Helpers;
using PresetManager;
using RuleEngine;

namespace DocumentManager
{
  public class CGDocManager
  {
    private readonly DataLoader dataLoader = DataLoader.Instance;
    private static CGDocManager _instance;
    /// <summary>
    /// Private, so instances come only from Initialize; the second progress sink goes to the
    /// PresetReader, not to database loading.
    /// </summary>
    private CGDocManager(IProgress<(double Procent, string Mesaj)>? progresPersoane)
    {
      xmlDocList = new();
      xmlDosarList = new Dictionary<string, Dosar>();
      PresetReader = new PresetReader(progresPersoane);
    }

    public PresetReader PresetReader;
    public static bool IsInitialized => _instance != null;

    /// <summary>
    /// Each call builds a fresh instance and replaces the previous one, then loads synchronously,
    /// so Instance points to the new object even while it is still loading.
    /// </summary>
    public static void Initialize(
      IProgress<(double Procent, string Mesaj)>? progres = null,
      IProgress<(double Procent, string Mesaj)>? progresPersoane = null) =>
      (_instance = new(progresPersoane)).LoadDatabase(progres);

    public static CGDocManager Instance
    {
      get
      {
        // An uninitialized access is both shown in red on the status line and thrown, with the
        // caller's type, method and source position in the message.
        if (_instance == null)
        {
          // Frame 1 is the method that read Instance; file and line appear only when debug symbols
          // are available, otherwise as "?" or 0.
          var frame = new System.Diagnostics.StackTrace(true).GetFrame(1);
          string caller = frame != null
            ? $"{frame.GetMethod()?.DeclaringType?.FullName ?? "?"}.{frame.GetMethod()?.Name ?? "?"} ({frame.GetFileName() ?? "?"}:{frame.GetFileLineNumber()})"
            : "?";

          string mesaj = "CGDocManager nu a fost inițializat. Trebuie apelat CGDocManager.Initialize() înainte.\n" +
                         $"Apelat din: {caller}";

          MessageManager.SendStatus(mesaj, Brushes.Red);
          throw new InvalidOperationException(mesaj);
        }

        return _instance;
      }
    }

    public Dictionary<int, CGXmlDoc> xmlDocList { get; private set; }
    /// <summary>
    /// Dosare keyed by string; replaced wholesale on each load and mutated in place by
    /// RedenumesteDosar.
    /// </summary>
    public Dictionary<string, Dosar> xmlDosarList { get; private set; }
    public static int ID_LIMIT;
    public string DbPath => System.IO.Path.Combine(Config.districtPath, Config.values["xmlCGName"]);

    /// <summary>
    /// Index from document ID to its part group, filled by VerificaPartiGlobal or
    /// RecalculeazaGrupuriParti; empty until one of them runs.
    /// </summary>
    public IReadOnlyDictionary<int, GrupParti> GrupuriParti { get; private set; } = new Dictionary<int, GrupParti>();

    public IReadOnlyList<IdentificatorParte> PartiInAltSector { get; private set; } =
      new List<IdentificatorParte>();

    public void LoadDatabase(IProgress<(double Procent, string Mesaj)>? progres = null)
    {
      // The dosar list is read even when the database file is missing, but the early returns below
      // then skip relinking and group recomputation.
      xmlDocList.Clear();
      xmlDosarList = Dosar.CitesteLista(Path.Combine(Config.districtPath, Dosar.FisierLista));
      progres?.Report((0.0, "Se citește baza de date XML..."));

      if (!File.Exists(DbPath))
      {
        progres?.Report((1.0, "Baza de date nu a fost găsită."));
        return;
      }

      XDocument doc;
      try
      {
        doc = XDocument.Load(DbPath);
      }
      catch (Exception ex)
      {
        MessageManager.SendStatus($"Eroare la citirea bazei de date XML: {ex.Message}", Brushes.Red);
        return;
      }

      var recitite = new List<(CGXmlDoc Doc, XElement Node)>();

      // A file without a root yields no nodes rather than an error.
      var nodes = doc.Root?.Elements("doc").ToList() ?? new List<XElement>();
      for (int i = 0; i < nodes.Count; i++)
      {
        var node = nodes[i];
        // Nodes without a parseable integer id are skipped; a repeated id overwrites the earlier
        // document below.
        if (!int.TryParse((string?)node.Attribute("id"), out int id)) continue;

        var docActual = new CGXmlDoc(id);
        docActual.LoadFrom(node);

        // Documents whose identity is not stored in the node are kept with their node so the
        // identity read from the drawing can be written back into that same node.
        if (!docActual.IncarcaIdentitateaDinBazaDeDate(node)) recitite.Add((docActual, node));

        xmlDocList[id] = docActual;

        // Parsing covers the first half of the bar: with 200 nodes, i = 99 reports 0.50 × 100 /
        // 200 = 0.25.
        ReportAspru(progres, 0.50 * (i + 1) / nodes.Count,
                    $"Se citește baza de date CG... ({i + 1} / {nodes.Count}");
      }

      // Documentele fără identitate în baza de date o citesc din desen, în paralel.
      CitesteIdentitatile(recitite.Select(x => x.Doc).ToList(),
                          progres == null ? null : new ProgresDirect<(int Done, int Total)>(p =>
                            progres.Report((0.5 + 0.45 * p.Done / p.Total,
                                            $"Se citește identitatea din desene... ({p.Done} / {p.Total}"))));

      progres?.Report((0.95, "Sincronizare baza de date..."));
      // Must follow CitesteIdentitatile so the nodes receive the identities just applied to the
      // documents.
      SalveazaCititeDinDesen(doc, recitite);

      // Runs after all documents exist, since relinking and grouping walk the whole xmlDocList.
      RelinkDosare();

      progres?.Report((0.97, "Recalculare arii tăiate din intravilan..."));
      AriaTintaIe.RecalculeazaSector(xmlDocList.Values);

      progres?.Report((1.0, $"{xmlDocList.Count} documente încărcate."));
    }

    // Se raportează doar când procentul întreg se schimbă.
    private int _ultimulProcentRaportat = -1;

    /// <summary>
    /// Throttles a progress sink to at most one report per whole percent; the last value is kept on
    /// the instance.
    /// </summary>
    private void ReportAspru(IProgress<(double Procent, string Mesaj)>? progres, double d, string mesaj)
    {
      if (progres == null) return;
      // Truncates: 0.257 and 0.259 both give 25, so the second call is dropped.
      int procent = (int)(d * 100);
      if (procent == _ultimulProcentRaportat) return;
      _ultimulProcentRaportat = procent;
      progres.Report((d, mesaj));
    }

    // Scrie în baza de date identitatea citită din desene.
    private void SalveazaCititeDinDesen(XDocument doc, List<(CGXmlDoc Doc, XElement Node)> recitite)
    {
      // Nothing to write, so the file is not resaved.
      if (recitite.Count == 0) return;
      try
      {
        // Each attribute from ToDbAttributes is set on the original node, overwriting values with
        // the same name; every document in the list is written, including those whose drawing read
        // failed.
        foreach (var (docActual, node) in recitite)
          foreach (var atribut in docActual.ToDbAttributes()) node.SetAttributeValue(atribut.Name, atribut.Value);

        // Saves the whole loaded XDocument; a failure is only reported in orange and loading
        // continues.
        doc.Save(DbPath);
      }
      catch (Exception ex)
      {
        MessageManager.SendStatus($"Eroare la salvarea identității în baza de date: {ex.Message}", Brushes.Orange);
      }
    }

    // Citirea din desene se face în paralel; aplicarea identităților este serială.
    private static void CitesteIdentitatile(List<CGXmlDoc> documente,
                                            IProgress<(int Done, int Total)>? progres = null)
    {
      // Reads the identities of several documents from their drawings concurrently, then applies
      // them on the calling thread.
      if (documente.Count == 0) return;

      // Results are keyed by document ID so the serial pass can apply them without touching
      // documents from worker threads.
      var citite = new ConcurrentDictionary<int, CGXmlDoc.IdentitateDesen>();
      var erori = new ConcurrentQueue<string>();
      int gata = 0;
      int ultimulProcent = -1;
      var sincronProgres = new object();

      Parallel.ForEach(documente, doc =>
      {
        try
        {
          var identitate = doc.CitesteIdentitateaDinDesen();
          // A null identity means nothing is applied for that document; an exception is queued as
          // text instead of stopping the loop.
          if (identitate.HasValue) citite[doc.ID] = identitate.Value;
        }
        catch (Exception ex)
        {
          erori.Enqueue($"ID {doc.ID}: {ex.Message}");
        }

        if (progres == null) return;
        // Interlocked keeps the count exact across threads; the lock makes reported percentages
        // strictly increasing, e.g. 3 documents report 33, 66 and 100.
        int done = Interlocked.Increment(ref gata);
        lock (sincronProgres)
        {
          int procent = done * 100 / documente.Count;
          if (procent <= ultimulProcent) return;
          ultimulProcent = procent;
          progres.Report((done, documente.Count));
        }
      });

      // Aplicat serial, după citirea paralelă.
      foreach (var doc in documente)
        if (citite.TryGetValue(doc.ID, out var identitate))
          doc.AplicaIdentitatea(identitate);

      // Errors are reported only after all documents are processed and applied.
      foreach (var eroare in erori) MessageManager.SendStatus(eroare, Brushes.Orange);
    }

    public void SaveDatabase()
    {
      // Rebuilds the entire file from memory in ascending ID order, so nodes not in xmlDocList are
      // dropped from the file.
      XElement docsNode = new XElement("docs",
                                       xmlDocList.Values.OrderBy(d => d.ID).Select(d => d.ToDatabaseNode())
      );

      XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), docsNode);

      try
      {
        Directory.CreateDirectory(Path.GetDirectoryName(DbPath)!);
        doc.Save(DbPath);
        MessageManager.SendMessage($"Baza de date CAD a fost salvată ({xmlDocList.Count} documente).", Brushes.Green);
      }
      catch (Exception ex)
      {
        // Reported and rethrown, so callers such as ImportCgxmlFiles stop on a failed save.
        MessageManager.SendStatus($"Eroare la salvarea bazei de date CAD: {ex.Message}", Brushes.Red);
        throw;
      }
    }

    /// <summary>
    /// Updates one document's node in the file without rewriting the others; xmlDocList is not
    /// changed.
    /// </summary>
    public void SaveDocumentToDatabase(CGXmlDoc doc)
    {
      XDocument xDoc;
      XElement docsNode;

      if (File.Exists(DbPath))
      {
        try
        {
          xDoc = XDocument.Load(DbPath);
        }
        catch (Exception ex)
        {
          MessageManager.SendStatus($"Eroare la citirea bazei de date XML: {ex.Message}", Brushes.Red);
          throw;
        }

        docsNode = xDoc.Root ?? new XElement("docs");
        if (xDoc.Root == null) xDoc.Add(docsNode);
      }
      else
      {
        docsNode = new XElement("docs");
        xDoc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), docsNode);
      }

      // Only the first node with a matching id is removed; the new node is appended at the end, so
      // the document moves to the last position.
      var existingNode = docsNode.Elements("doc").FirstOrDefault(x => (int?)x.Attribute("id") == doc.ID);
      existingNode?.Remove();

      docsNode.Add(doc.ToDatabaseNode());

      try
      {
        Directory.CreateDirectory(Path.GetDirectoryName(DbPath)!);
        xDoc.Save(DbPath);
        MessageManager.SendMessage($"Documentul {doc.ID} a fost salvat în BD.", Brushes.Green);
      }
      catch (Exception ex)
      {
        MessageManager.SendStatus($"Eroare la salvarea documentului {doc.ID} în BD: {ex.Message}", Brushes.Red);
        throw;
      }
    }

    public void ExportDocuments(IEnumerable<CGXmlDoc> docs, string folder, bool cuDataDeAzi = false)
    {
      string? dataAzi = cuDataDeAzi ? DateTime.Now.ToString("dd.MM.yyyy") : null;
      foreach (var doc in docs)
      {
        // Each export is named after the document ID; when requested, the current date in
        // dd.MM.yyyy form is passed to SaveTo, otherwise null.
        string filePath = Path.Combine(folder, doc.ID + ".cgxml");
        doc.SaveTo(filePath, dataAzi);
      }
    }

    /// <summary>
    /// Replaces the in-memory set with the imported files when at least one of them loads; a file
    /// that fails is collected as an error and does not stop the others.
    /// </summary>
    public void ImportCgxmlFiles(IEnumerable<string> filePaths)
    {
      var documentsNou = new Dictionary<int, CGXmlDoc>();
      var erori = new List<string>();

      foreach (var filePath in filePaths)
      {
        try
        {
          // The file name must be the integer ID, e.g. "1234.cgxml" gives 1234.
          if (!int.TryParse(Path.GetFileNameWithoutExtension(filePath), out int id))
            throw new InvalidOperationException(
              $"Numele fișierului {Path.GetFileName(filePath)} nu este un ID valid.");

          // A second file with the same ID is rejected and the first one loaded is kept.
          if (documentsNou.ContainsKey(id))
            throw new InvalidOperationException($"Identificatorul {id} apare de mai multe ori.");

          var xDoc = XDocument.Load(filePath);
          var root = xDoc.Root ?? throw new InvalidOperationException("Fișier CGXML invalid.");

          var doc = new CGXmlDoc(id);
          doc.LoadFrom(root);
          // Aligns the document's internal IDs with the ID taken from the file name before the
          // drawing information is loaded.
          doc.RealignIds(id);
          doc.LoadDxfBaseInfo();

          documentsNou[id] = doc;
        }
        catch (Exception ex)
        {
          erori.Add($"{Path.GetFileName(filePath)}: {ex.Message}");
        }
      }

      if (documentsNou.Count > 0)
      {
        BackupDatabase();
        // Documents not present among the imported files are discarded, and SaveDatabase then
        // removes them from the file too.
        xmlDocList = documentsNou;
        RecalculeazaGrupuriParti();

        AriaTintaIe.RecalculeazaSector(xmlDocList.Values);

        SaveDatabase();
        MessageManager.SendMessage($"Sincronizare realizată. {documentsNou.Count} documente importate și salvate.",
                                   Brushes.Green);
      }

      foreach (var err in erori)
        MessageManager.SendMessage($"Eroare import CGXML: {err}", Brushes.Red);
    }

// Creează o copie datată a BD-ului înainte de import.

    private void BackupDatabase()
    {
      // Copies the database under a name stamped to the minute before an import overwrites it.
      if (!File.Exists(DbPath)) return;
      var dir = Path.GetDirectoryName(DbPath)!;
      var backup = Path.Combine(dir,
                                $"{Path.GetFileNameWithoutExtension(DbPath)}_{DateTime.Now:dd.MM.yyyy_HH-mm}{Path.GetExtension(DbPath)}");
      try
      {
        // With overwrite false, a second backup within the same minute fails and is only reported;
        // the import continues.
        File.Copy(DbPath, backup, overwrite: false);
        MessageManager.SendMessage($"Backup salvat: {Path.GetFileName(backup)}", Brushes.Yellow);
      }
      catch (Exception ex)
      {
        MessageManager.SendStatus($"Backup eșuat: {ex.Message}", Brushes.Red);
      }
    }

    /// <summary>
    /// Rebuilds every document from the DXF files whose names are integers, discarding the current
    /// list.
    /// </summary>
    public void AutoGenerateDocs()
    {
      string folder = Path.Combine(Config.districtPath, Config.values["dxfFolder"]);
      xmlDocList.Clear();

      // A missing folder leaves xmlDocList empty and the later steps run on no documents.
      if (Directory.Exists(folder))
        foreach (var file in Directory.GetFiles(folder, "*.dxf"))
          if (int.TryParse(Path.GetFileNameWithoutExtension(file), out int id))
          {
            var doc = new CGXmlDoc(id);
            xmlDocList[doc.ID] = doc;
          }

      foreach (var id in xmlDocList.Keys)
      {
        try
        {
          // A document whose load fails is reported but stays in the list.
          xmlDocList[id].LoadDxfToCG();
        }
        catch (Exception ex)
        {
          MessageManager.SendMessage($"Eroare la încărcarea ID {id}: {ex.Message}", Brushes.Red);
        }
      }

      // Groups are rebuilt before the spreadsheet is populated.
      VerificaPartiGlobal();
      XlsxManager.Instance.PopulateImobileXlsx();
      MessageManager.SendMessage($"S-au încărcat {xmlDocList.Count} documente și s-a sincronizat Excelul.",
                                 Brushes.Green);
    }

    /// <summary>
    /// Reloads the parts in other sectors and unifies groups using the preset reader, then indexes
    /// them by document ID.
    /// </summary>
    public void VerificaPartiGlobal()
    {
      PartiInAltSector = PartiAlteSectoare.Incarca();
      var grupuri = PartiDosar.Unifica(xmlDocList.Values, PresetReader, PartiInAltSector);
      GrupuriParti = PartiDosar.Indexeaza(grupuri);
    }

    /// <summary>
    /// Reloads the parts in other sectors, groups the documents and propagates the Ie state within
    /// each group before indexing; the preset reader is not used.
    /// </summary>
    public void RecalculeazaGrupuriParti()
    {
      PartiInAltSector = PartiAlteSectoare.Incarca();
      var grupuri = PartiDosar.Grupeaza(xmlDocList.Values);
      PartiDosar.PropagaStareaIe(grupuri);
      GrupuriParti = PartiDosar.Indexeaza(grupuri);
    }

    /// <summary>
    /// Returns null for a null document or a document that belongs to no group.
    /// </summary>
    public GrupParti? GrupPentru(CGXmlDoc? doc) =>
      doc != null && GrupuriParti.TryGetValue(doc.ID, out var grup) ? grup : null;

    // Aria tăiată din intravilanul zonei date: calculată, nestocată. Returnează
    // aria pentru fiecare document atins.
    public Dictionary<int, int> CalculeazaIntravilan(ZonaIntravilan zona)
    {
      // Only documents that return an area for the zone get an entry, so the result can be empty.
      var arii = new Dictionary<int, int>();
      foreach (var (id, doc) in xmlDocList)
        if (doc.ArieIntravilanDinZona(zona) is { } arie)
          arii[id] = arie;
      return arii;
    }

    // Aplică ariile pe documente și întoarce schimbările făcute.
    public List<CGXmlDoc.SchimbareIntravilan> AplicaIntravilan(IReadOnlyDictionary<int, int> arii)
    {
      var schimbari = new List<CGXmlDoc.SchimbareIntravilan>();
      // IDs not in xmlDocList and documents that report no change are skipped.
      foreach (var (id, arie) in arii)
        if (xmlDocList.TryGetValue(id, out var doc) && doc.AplicaArieIntravilan(arie) is { } s)
          schimbari.Add(s);

      // Groups are rebuilt only when at least one document changed.
      if (schimbari.Count > 0)
        VerificaPartiGlobal();

      return schimbari;
    }

    public void ActualizeazaGeometrie(bool adaptCGXml = true)
    {
      foreach (var id in xmlDocList.Keys)
        xmlDocList[id].UpdateGeometries(adaptCGXml);

      // Chooses the grouping method according to adaptCGXml.
      if (adaptCGXml) VerificaPartiGlobal();
      else RecalculeazaGrupuriParti();
    }

    // Execuția este sincronă; se întoarce Task.CompletedTask.
    public Task ValidateCGXmlDocAsync(CGXmlDoc doc)
    {
      ValidateCGXmlDoc(doc);
      return Task.CompletedTask;
    }

    public void ValidateCGXmlDoc(CGXmlDoc doc)
    {
      // The message cache is cleared before the sector rules run on the document.
      RuleHelpers.ClearMessageCache();
      RuleEngineRunner.ExecutaReguliSector(doc, Config.districtPath);
    }

    // Releagă documentele de dosare și recalculează grupurile de părți.
    public void RelinkDosare()
    {
      ReleagaDocumenteleDeDosare();
      RecalculeazaGrupuriParti();
    }

    // Reîmprospătează legătura fiecărui document cu dosarul său.
    public void ReleagaDocumenteleDeDosare()
    {
      foreach (CGXmlDoc d in xmlDocList.Values)
        d.RefreshDosarLink();
    }

    public string? RedenumesteDosar(Dosar dosar, string numarNou)
    {
      string? nouaCheie = RedenumireDosar.Muta(xmlDosarList, dosar, numarNou);
      // Documents are relinked only when Muta returns null; its result is passed back unchanged.
      if (nouaCheie == null)
        ReleagaDocumenteleDeDosare();
      return nouaCheie;
    }

    /// <summary>
    /// Reindexează documentele după schimbări în lista (sortare, mutare etc.).
    /// </summary>
    public void ReindexeazaDocumentele()
    {
      // Reinserts every document in ascending ID order under its current ID, so a key whose
      // document's ID has changed is corrected; two documents now sharing an ID leave only the
      // later one.
      var docs = xmlDocList.Values.OrderBy(d => d.ID).ToList();
      xmlDocList.Clear();
      foreach (var doc in docs)
        xmlDocList[doc.ID] = doc;
    }
  }
}
