using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace VelviLin.Services;

/// <summary>
/// Documentele XML primite de la server (preseturile de filtre). Serverul nu e aici: fără sesiune
/// lista rămâne goală și nu se încarcă nimic.
/// </summary>
class XDocService
{
    public static XDocService Instance { get; } = new();

    private readonly Dictionary<string, XDocument> _preseturi = new();

    public IEnumerable<string> PresetList => _preseturi.Keys.ToList();

    public Task<XDocument> GetPreset(string name) => Task.FromResult(_preseturi[name]);
}

/// <summary>Un preset de filtre, citit din documentul lui.</summary>
class FilterData
{
    public FilterData(XDocument document) => Document = document;

    public XDocument Document { get; }
}
