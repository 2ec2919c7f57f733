using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using baa;

#nullable enable

namespace VelviLin.Caching
{
    /// <summary>
    /// Cache criptat (AES-GCM) al documentelor XML combinate si al manifestului "Ok",
    /// in folderul local al utilizatorului Windows curent (sau intr-un folder dat).
    /// Cheia se deriva per-host din HWID; fara cheie valida cache-ul e dezactivat.
    /// </summary>
    internal sealed class XmlDocumentCache
    {
        /// <summary>
        /// This is the 12-byte nonce size for AES-GCM; it also fixes the header offsets in the
        /// blob.
        /// </summary>
        private const int NonceSize = 12;
        /// <summary>
        /// This 16-byte tag is also the minimum length required of the decoded secret.
        /// </summary>
        private const int TagSize = 16;
        private const string ManifestFile = "manifest.bin";
        private readonly string _dir;
        private readonly byte[] _key;

        /// <summary>
        /// <paramref name="cacheKeyB64"/> este secretul cache-ului (base64url); cheia efectiva
        /// se deriva din el si din HWID. Daca lipseste oricare => cache-ul e dezactivat
        /// (citiri/scrieri no-op).
        /// </summary>
        /// <param name="cacheKeyB64">Secretul cache-ului. Null/gol => cache dezactivat in totalitate.</param>
        /// <param name="hwid">HWID-ul (derivarea cheii per-host). Null/gol => cache dezactivat.</param>
        /// <param name="baseDir">Folder override. Null = folderul de cache din %LocalAppData%.</param>
        public XmlDocumentCache(string cacheKeyB64, string hwid, string? baseDir = null)
        {
            _dir = baseDir
                ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    cal.YA(), cal.xX(), cal.yh());

            // The decoded secret must be at least 16 bytes and the HWID non-empty, otherwise _key
            // stays null and every operation is a no-op. HKDF outputs 32 bytes, so AES-GCM runs
            // with a 256-bit key.
            if (TryDecode(cacheKeyB64, out byte[] key) && key.Length >= TagSize && !string.IsNullOrEmpty(hwid))
            {
                // Cheia per-host: HKDF-SHA256 peste cheia partajata, salt = HWID, info = domeniu.
                _key = HKDF.DeriveKey(HashAlgorithmName.SHA256, key, 32,
                    Encoding.UTF8.GetBytes(hwid), KeyInfo);
            }
            // altfel _key = null => cache-ul e dezactivat in totalitate
        }

        /// <summary>true daca cache-ul e activ (o cheie per-host pregatita).</summary>
        public bool Enabled => _key != null;

        // ---------- manifest "Ok" ----------

        /// <summary>
        /// Scrie manifest-ul: lista {Path, Name, Sha256}, criptat. No-op daca cache-ul e dezactivat.
        /// </summary>
        public void SaveManifest(CacheManifest manifest)
        {
            if (!Enabled) return;
            // The timestamp is set before serialization, so it is stored inside the encrypted
            // payload and overwrites the caller's value.
            manifest.SavedAtUtc = DateTime.UtcNow;
            WriteEncrypted(cal.yI(), JsonSerializer.SerializeToUtf8Bytes(manifest), cal.yi());
        }

        /// <summary>
        /// Citeste manifest-ul. false => lipsa/dezactivat/corupt.
        /// </summary>
        public bool TryLoadManifest(out CacheManifest manifest)
        {
            // The out value is never null, even on failure.
            manifest = new CacheManifest();
            if (!Enabled || !TryReadEncrypted(cal.yI(), cal.yi(), out byte[] data)) return false;
            try
            {
                // A JSON literal null still returns true, with an empty manifest.
                manifest = JsonSerializer.Deserialize<CacheManifest>(data) ?? new CacheManifest();
                return true;
            }
            catch (JsonException) { return false; }
        }

        // ---------- documentul combinat ----------

        /// <summary>
        /// Salveaza documentul combinat sub cheia {Path+GV+Name} cu hash-ul sursei in metadata.
        /// No-op daca dezactivat.
        /// </summary>
        public void SaveDocument(string path, string name, string sha256, string xml)
        {
            if (!Enabled) return;
            var meta = new CombinedEntry { Path = path, Name = name, Sha256 = sha256, SavedAtUtc = DateTime.UtcNow, Xml = xml };
            // The associated data is path + separator + name. A blob copied onto another entry's
            // file name fails the tag check on read instead of returning the wrong document.
            WriteEncrypted(CacheFileName(path, name), JsonSerializer.SerializeToUtf8Bytes(meta), path + cal.GV() + name);
        }

        /// <summary>
        /// Citeste documentul combinat. false => cache miss/corupt/dezactivat.
        /// <paramref name="xml"/> = XML-ul combinat.
        /// </summary>
        public bool TryLoadDocument(string path, string name, string? expectedSha256, out string xml)
        {
            // xml is assigned before any early return, so callers get a value on every false path.
            xml = cal.v();
            // The associated data must be built exactly as in SaveDocument. Any difference makes
            // every read fail authentication and count as a miss.
            if (!Enabled || !TryReadEncrypted(CacheFileName(path, name), path + cal.GV() + name, out byte[] data)) return false;
            try
            {
                CombinedEntry? entry = JsonSerializer.Deserialize<CombinedEntry>(data);
                // Even after a successful decrypt, the stored Path and Name must equal the
                // requested ones; otherwise the read is treated as a miss.
                if (entry == null || entry.Path != path || entry.Name != name) return false;
                // daca se cere verificare si hash-ul nu se potriveste => miss
                if (expectedSha256 != null && !string.Equals(entry.Sha256, expectedSha256, StringComparison.OrdinalIgnoreCase))
                    return false; // sursa modificata => cache miss
                xml = entry.Xml;
                return true;
            }
            catch (JsonException) { return false; }
        }

        // ---------- cache explicit ----------

        /// <summary>
        /// Sterge toate fisierele cache. Idempotent; sterge fisier cu fisier, nu folderul.
        /// </summary>
        public void Clear()
        {
            try
            {
                if (Directory.Exists(_dir))
                {
                    // Only files matching the pattern are deleted, and the folder itself is kept.
                    // An IO or permission error stops the loop and leaves the remaining files in
                    // place.
                    foreach (string file in Directory.EnumerateFiles(_dir, cal.yJ()))
                        File.Delete(file);
                }
            }
            catch (IOException) { /* best-effort */ }
            catch (UnauthorizedAccessException) { /* best-effort */ }
        }

        // ---------- intern ----------

        /// <summary>Nume fisier cache per (Path, Name): primele 32 de caractere hex din SHA-256 + sufix.</summary>
        private static string CacheFileName(string path, string name)
            => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(path + cal.GV() + name))).ToLowerInvariant().Substring(0, 32) + cal.yj();

        /// <summary>
        /// Scriere atomica: criptat intr-un fisier temporar + File.Move overwrite.
        /// </summary>
        private void WriteEncrypted(string fileName, byte[] plain, string associatedData)
        {
            try
            {
                Directory.CreateDirectory(_dir);
                // A fresh random nonce is drawn on every write because AES-GCM must never reuse a
                // nonce under the same key. Rewriting the same entry therefore yields a different
                // blob each time.
                byte[] nonce = RandomNumberGenerator.GetBytes(NonceSize);
                byte[] cipher = new byte[plain.Length];
                byte[] tag = new byte[TagSize];
                using (var aes = new AesGcm(_key, TagSize))
                    aes.Encrypt(nonce, plain, cipher, tag, Encoding.UTF8.GetBytes(associatedData));

                // The on-disk layout is Magic | nonce (12) | tag (16) | ciphertext. GCM ciphertext
                // has the same length as the plaintext, so a 100-byte payload gives a blob of
                // Magic.Length + 128 bytes.
                var blob = new byte[Magic.Length + NonceSize + TagSize + cipher.Length];
                Buffer.BlockCopy(Magic, 0, blob, 0, Magic.Length);
                Buffer.BlockCopy(nonce, 0, blob, Magic.Length, NonceSize);
                Buffer.BlockCopy(tag, 0, blob, Magic.Length + NonceSize, TagSize);
                Buffer.BlockCopy(cipher, 0, blob, Magic.Length + NonceSize + TagSize, cipher.Length);

                string path = Path.Combine(_dir, fileName);
                string tmp = path + cal.EU();
                File.WriteAllBytes(tmp, blob);
                // The blob is written to a side file first and then moved over the target. Readers
                // see either the old complete file or the new one, never a partial write.
                File.Move(tmp, path, overwrite: true);
            }
            catch (IOException)
            {
                // best-effort: eroare de scriere, nu crasham
            }
            catch (UnauthorizedAccessException)
            {
                // best-effort: eroare de permisiuni
            }
        }

        /// <summary>
        /// Citeste blob-ul criptat; true + plaintext la succes; false la fisier absent,
        /// magic invalid sau tag invalid (cheie gresita / fisier corupt).
        /// </summary>
        private bool TryReadEncrypted(string fileName, string associatedData, out byte[] plain)
        {
            // On every false path plain stays an empty array.
            plain = Array.Empty<byte>();
            try
            {
                string path = Path.Combine(_dir, fileName);
                if (!File.Exists(path)) return false;
                byte[] blob = File.ReadAllBytes(path);
                int headerSize = Magic.Length + NonceSize + TagSize;
                // The length is checked before any slicing, so a truncated file returns false
                // instead of throwing on the spans below.
                if (blob.Length < headerSize || !blob.AsSpan(0, Magic.Length).SequenceEqual(Magic)) return false;
                ReadOnlySpan<byte> cipher = blob.AsSpan(headerSize);
                var result = new byte[cipher.Length];
                // A wrong key, altered bytes or different associated data all raise
                // CryptographicException and return false.
                using var aes = new AesGcm(_key, TagSize);
                aes.Decrypt(blob.AsSpan(Magic.Length, NonceSize), cipher,
                    blob.AsSpan(Magic.Length + NonceSize, TagSize), result, Encoding.UTF8.GetBytes(associatedData));
                plain = result;
                return true;
            }
            catch (CryptographicException) { return false; }
            catch (IOException) { return false; }
            catch (UnauthorizedAccessException) { return false; }
        }

        /// <summary>Decodare base64url (-/_ si fara padding) strict.</summary>
        private static bool TryDecode(string? text, out byte[] bytes)
        {
            bytes = Array.Empty<byte>();
            if (string.IsNullOrWhiteSpace(text)) return false;
            string normalized = text.Replace('-', '+').Replace('_', '/');
            // The string is padded to a multiple of 4 with '=': a 22-char input gets 2 pad chars
            // (24), while a 24-char input gets 0, thanks to the outer % 4.
            normalized = normalized.PadRight(normalized.Length + (4 - normalized.Length % 4) % 4, '=');
            try { bytes = Convert.FromBase64String(normalized); return true; }
            catch (FormatException) { return false; }
        }

        // ---------- tipuri ----------

        private static readonly byte[] Magic = "GXC1"u8.ToArray();

        /// <summary>Info-ul HKDF: leaga derivarea de domeniul "xdoc cache v1".</summary>
        private static readonly byte[] KeyInfo = "VelviLin xdoc cache v1"u8.ToArray();

        /// <summary>Manifest "Ok" = lista (Path, Name, Sha256 sursa) + ora ultimei salvari.</summary>
        public sealed class CacheManifest
        {
            public DateTime SavedAtUtc { get; set; }
            public List<ManifestEntry> Files { get; set; } = new();
        }

        public sealed class ManifestEntry
        {
            public string Path { get; set; } = cal.v();
            public string Name { get; set; } = cal.v();
            /// <summary>SHA-256 hex al sursei la momentul salvarii.</summary>
            public string Sha256 { get; set; } = cal.v();
        }

        /// <summary>Wrapper JSON pentru cache document combinat + sha-ul sursei.</summary>
        private sealed class CombinedEntry
        {
            public DateTime SavedAtUtc { get; set; }
            public string Path { get; set; } = cal.v();
            public string Name { get; set; } = cal.v();
            public string Sha256 { get; set; } = cal.v();
            public string Xml { get; set; } = cal.v();
        }
    }
}
