using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelviLin.Core.DxfEditor.Raster;

/// <summary>Persistă configurația rasterelor: un JSON global și, opțional, un JSON în folderul
/// districtului activ cu suprascrierile pentru acel district.</summary>
public static class RasterConfigStore
{
  private const string FileName = "rasters.json";

  private static readonly JsonSerializerOptions WriteOptions = new()
  {
    WriteIndented = true,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
  };

  /// <summary>Calea JSON-ului global, recalculată la fiecare apel; o cale înlocuită
  /// (<see cref="CaleGlobalaInlocuita"/>) are prioritate.</summary>
  public static string GlobalPath =>
      CaleGlobalaInlocuita ?? AppPaths.UserFile(FileName, Path.Combine(nameof(VelviLin), FileName));

  /// <summary>Înlocuire a căii globale, folosită de teste.</summary>
  internal static string? CaleGlobalaInlocuita { get; set; }

  /// <summary>Calea JSON-ului districtului activ, sau <see langword="null"/> dacă nu e activ niciun
  /// district sau folderul lui nu există.</summary>
  public static string? DistrictPath
  {
    get
    {
      var cale = ConfigLoader.Config.districtPath;
      if (string.IsNullOrWhiteSpace(cale)) return null;
      // A district whose folder no longer exists is treated as no district, so nothing is written
      // into a missing path.
      return Directory.Exists(cale) ? Path.Combine(cale, FileName) : null;
    }
  }

  public static bool HasDistrict => DistrictPath != null;

  /// <summary>Numele folderului districtului activ, sau șir gol dacă nu e activ niciun district.</summary>
  public static string DistrictName
  {
    get
    {
      var cale = ConfigLoader.Config.districtPath;
      // DirectoryInfo.Name does not check that the folder exists, so the name is available even
      // when DistrictPath is null.
      return string.IsNullOrWhiteSpace(cale) ? "" : new DirectoryInfo(cale).Name;
    }
  }

  public static RasterGlobalConfig LoadGlobal()
  {
    try
    {
      if (File.Exists(GlobalPath) && JsonSerializer.Deserialize<RasterGlobalConfig>(File.ReadAllText(GlobalPath)) is
          { } config)
      {
        config.Groups ??= [];
        foreach (var group in config.Groups)
        {
          group.Tiles ??= [];
          // Older configs kept only the Files list; it is turned into Tiles only when Tiles is
          // empty, and then removed so it is not written again.
          if (group.Tiles.Count == 0 && group.Files is { Count: > 0 } files)
            foreach (var path in files) group.Tiles.Add(new RasterTile { Path = path });
          group.Files = null;
          // Every group gets a stable Id on load, so a district override can refer to it.
          if (string.IsNullOrWhiteSpace(group.Id)) group.Id = Guid.NewGuid().ToString("N");
          group.Opacity = ClampOpacity(group.Opacity);
        }

        return config;
      }
    }
    catch
    {
    }

    // A missing, unreadable or invalid file silently gives an empty config.
    return new RasterGlobalConfig();
  }

  public static void SaveGlobal(RasterGlobalConfig config)
  {
    try
    {
      Directory.CreateDirectory(Path.GetDirectoryName(GlobalPath)!);
      File.WriteAllText(GlobalPath, JsonSerializer.Serialize(config, WriteOptions));
    }
    catch
    {
    }
  }

  public static RasterDistrictConfig LoadDistrict()
  {
    try
    {
      if (DistrictPath is { } path && File.Exists(path) &&
          JsonSerializer.Deserialize<RasterDistrictConfig>(File.ReadAllText(path)) is { } config)
      {
        config.Overrides ??= [];
        return config;
      }
    }
    catch
    {
    }

    return new RasterDistrictConfig();
  }

  /// <summary>Nu scrie nimic dacă nu e activ niciun district; fără suprascrieri, fișierul
  /// districtului se șterge.</summary>
  public static void SaveDistrict(RasterDistrictConfig config)
  {
    try
    {
      if (DistrictPath is not { } path) return;
      // An empty override list deletes the file instead of writing an empty JSON.
      if (config.Overrides.Count == 0)
      {
        if (File.Exists(path)) File.Delete(path);
        return;
      }

      File.WriteAllText(path, JsonSerializer.Serialize(config, WriteOptions));
    }
    catch
    {
    }
  }

  /// <summary>Șterge fișierul districtului activ, dacă există.</summary>
  public static void ClearDistrict()
  {
    try
    {
      if (DistrictPath is { } path && File.Exists(path)) File.Delete(path);
    }
    catch
    {
    }
  }

  /// <summary>NaN devine 1; altfel opacitatea se limitează la intervalul [0,1; 1].</summary>
  public static double ClampOpacity(double value) => double.IsNaN(value) ? 1 : System.Math.Clamp(value, .1, 1);
}
