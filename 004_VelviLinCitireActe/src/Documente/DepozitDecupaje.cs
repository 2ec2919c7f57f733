/*
 * Holds image rasters in a thread-safe dictionary under random 16-hex-character keys. Disposing
 * the store disposes every stored raster and then empties it.
 */
using System.Collections.Concurrent;

namespace VelviLin.CitireActe.Documente;

/// <summary>Depozitează decupajele de imagine sub o cheie aleatoare.</summary>
public sealed class DepozitDecupaje : IDisposable
{
    private readonly ConcurrentDictionary<string, Raster> _decupaje = new();

    public string Adauga(Raster imagine)
    {
        var cheie = Guid.NewGuid().ToString("N")[..16];
        _decupaje[cheie] = imagine;
        return cheie;
    }

    /// <summary>
    /// Returns null for an unknown key instead of throwing.
    /// </summary>
    public Raster? Ia(string cheie) => _decupaje.GetValueOrDefault(cheie);

    public int Numar => _decupaje.Count;

    public void Dispose()
    {
        foreach (var r in _decupaje.Values) r.Dispose();
        _decupaje.Clear();
    }
}
