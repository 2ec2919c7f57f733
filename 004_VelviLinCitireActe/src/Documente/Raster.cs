namespace VelviLin.CitireActe.Documente;

/// <summary>
/// Hartă de biți neutră față de formate, cu eliberare deterministă.
/// Nu conține nimic Windows și nu depinde de BitmapSource.
/// </summary>
public sealed class Raster : IDisposable
{
    private byte[]? _pixeli;

    public int Latime { get; }
    public int Inaltime { get; }
    public int Canale { get; }
    /// <summary>
    /// Rows have no padding, so all indexing assumes a stride of width × channels.
    /// </summary>
    public int Pas => Latime * Canale; // octeți pe rând, fără padding
    public double Dpi { get; }

    public Raster(int latime, int inaltime, int canale, double dpi = 0.0, byte[]? pixeli = null)
    {
        if (latime <= 0 || inaltime <= 0) throw new ArgumentOutOfRangeException(nameof(latime), "Dimensiuni invalide.");
        if (canale != 1 && canale != 3) throw new ArgumentOutOfRangeException(nameof(canale), "Sunt suportate 1 sau 3 canale.");

        // The size is computed in long so that large dimensions cannot overflow int before the
        // check.
        var lungimeNecesara = (long)latime * inaltime * canale;
        if (lungimeNecesara > Array.MaxLength) throw new ArgumentOutOfRangeException(nameof(latime), "Imagine prea mare.");
        if (pixeli is not null && pixeli.Length != lungimeNecesara) throw new ArgumentException($"Bufferul are {pixeli.Length} octeți; sunt necesari {lungimeNecesara}.", nameof(pixeli));

        Latime = latime;
        Inaltime = inaltime;
        Canale = canale;
        Dpi = dpi;
        // A supplied buffer is used as-is, without a copy, so the raster and the caller share it.
        _pixeli = pixeli ?? new byte[lungimeNecesara];
    }

    public bool EsteEliberat => _pixeli is null;

    /// <summary>
    /// Any pixel access after Dispose throws ObjectDisposedException.
    /// </summary>
    public Span<byte> Pixeli => (_pixeli ?? throw new ObjectDisposedException(nameof(Raster))).AsSpan();

    public Span<byte> Rand(int y) => Pixeli.Slice(y * Pas, Pas);

    public Raster Cloneaza() => new(Latime, Inaltime, Canale, Dpi, Pixeli.ToArray());

    /// <summary>Copie gri 1 canal (BT.601).</summary>
    public Raster InGri()
    {
        if (Canale == 1) return Cloneaza();
        var rezultat = new Raster(Latime, Inaltime, 1, Dpi);
        var sursa = Pixeli;
        var destinatie = rezultat.Pixeli;
        for (int i = 0, j = 0; i < destinatie.Length; i++, j += 3)
            // Luminozitate = 0.299R + 0.587G + 0.114B, rotunjită, în aritmetică întreagă.
            destinatie[i] = (byte)((sursa[j] * 299 + sursa[j + 1] * 587 + sursa[j + 2] * 114 + 500) / 1000);
        return rezultat;
    }

    /// <summary>Șterge pixelii din memorie și îi eliberează; apelurile repetate nu au efect.</summary>
    public void Dispose()
    {
        if (_pixeli is null) return;
        // Pixels are zeroed before the reference is dropped, so image contents do not linger in
        // the freed array.
        Array.Clear(_pixeli);
        _pixeli = null;
    }
}
