using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VelviLin.Helpers;
using System.Windows.Media;


namespace VelviLin.Services;

/// <summary>
/// Manages all filter presets
/// </summary>
class FilterPresetService
{

    /// <summary>
    /// Lazy&lt;T&gt; creates the single instance on first access to Instance, with thread-safe
    /// initialization by default.
    /// </summary>
    private static readonly Lazy<FilterPresetService> _instance = new(() => new FilterPresetService());
    public static FilterPresetService Instance => FilterPresetService._instance.Value;

    // Preset data storage
    public Dictionary<string, FilterData> presets = new();

    private FilterPresetService()
    {
    }

    /// <summary>
    /// Loads all presets into memory.
    /// </summary>
    public async Task LoadPresets()
    {
        foreach (var name in XDocService.Instance.PresetList)
        {
            var presetDocument = await XDocService.Instance.GetPreset(name);
            // Indexer assignment overwrites an existing entry, so calling LoadPresets again
            // replaces presets of the same name instead of throwing.
            this.presets[name] = new FilterData(presetDocument);
        }
    }

    /// <summary>
    /// Gets a filter data preset by it's name.
    /// </summary>
    public async Task<FilterData?> GetPreset(string presetName)
    {
        if (this.presets.ContainsKey(presetName))
            return this.presets[presetName];

        // A missing name is reported to the user in red rather than thrown; callers must handle
        // the null result.
        MessageManager.SendMessage(baa.cal.avA() + presetName + baa.cal.az(), Brushes.Red);
        return null;
    }
}
