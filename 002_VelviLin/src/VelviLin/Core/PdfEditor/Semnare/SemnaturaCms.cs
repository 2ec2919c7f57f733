using System;
using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;

namespace VelviLin.Core.PdfEditor.Semnare;

/// <summary>
/// Semnătură CMS detașată (PKCS#7) pentru câmpurile de semnătură PDF, fără dependențe criptografice
/// externe (BouncyCastle).
/// </summary>
public static class SemnaturaCms
{
    /// <summary>
    /// Servere publice de marcă temporală RFC 3161 (TSA), încercate pe rând până la primul răspuns valid.
    /// </summary>
    public static readonly IReadOnlyList<Uri> ServereMarcaTemporala = new[]
    {
        new Uri("http://timestamp.globalsign.com/tsa/r6advanced1"),
        new Uri("http://timestamp.digicert.com"),
        new Uri("https://timestamp.sectigo.com/rfc3161"),
        new Uri("https://freetsa.org/tsr"),
    };

    private static readonly Oid OidMarcaTemporala = new("1.2.840.113549.1.9.16.2.14");

    public static byte[] Semneaza(byte[] date, X509Certificate2 certificat)
    {
        var cms = new SignedCms(new ContentInfo(date), detached: true);
        var semnatar = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, certificat)
        {
            DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"),
            // Lanțul complet al certificatelor.
            IncludeOption = X509IncludeOption.WholeChain,
        };
        // Timpul semnării, ca atribut semnat.
        semnatar.SignedAttributes.Add(new Pkcs9SigningTime());
        // With silent false, Windows may show a PIN or consent prompt for the private key.
        cms.ComputeSignature(semnatar, silent: false);
        return cms.Encode();
    }

    /// <summary>
    /// Cere o marcă temporală RFC 3161 pentru semnătură și o adaugă ca atribut NESEMNAT
    /// (1.2.840.113549.1.9.16.2.14), fără a modifica semnătura. Serverele se încearcă pe rând;
    /// dacă niciunul nu reușește, se întoarce ultima eroare.
    /// </summary>
    public static async System.Threading.Tasks.Task<(byte[]? Cms, Uri? Tsa, string? Eroare)> AdaugaMarcaTemporala(
        byte[] cms, IEnumerable<Uri> servere, TimeSpan asteptare, System.Threading.CancellationToken anulare = default)
    {
        var semnat = new SignedCms();
        semnat.Decode(cms);
        // Only the first signer gets a timestamp.
        var info = semnat.SignerInfos[0];
        var cerere = Rfc3161TimestampRequest.CreateFromSignerInfo(
            info, HashAlgorithmName.SHA256, nonce: RandomNumberGenerator.GetBytes(8), requestSignerCertificates: true);
        string? eroare = null;
        // The timeout applies to each request, so the total wait can reach the timeout times the
        // number of servers.
        using var client = new System.Net.Http.HttpClient { Timeout = asteptare };
        foreach (var tsa in servere)
        {
            try
            {
                // The request is encoded for each server and always sends the same nonce.
                using var mesaj = new System.Net.Http.ByteArrayContent(cerere.Encode());
                mesaj.Headers.ContentType = new MediaTypeHeaderValue("application/timestamp-query");
                using var raspuns = await client.PostAsync(tsa, mesaj, anulare).ConfigureAwait(false);
                if (!raspuns.IsSuccessStatusCode) { eroare = $"{tsa.Host} → {(int)raspuns.StatusCode}"; continue; }
                var corp = await raspuns.Content.ReadAsByteArrayAsync(anulare).ConfigureAwait(false);
                // A mismatched nonce, hash or malformed token throws CryptographicException, so
                // that server counts as failed and the next one is tried.
                var jeton = cerere.ProcessResponse(corp, out _);
                // The token goes in as an unsigned attribute, so the signature value and signed
                // attributes stay as they are.
                info.AddUnsignedAttribute(new AsnEncodedData(OidMarcaTemporala, jeton.AsSignedCms().Encode()));
                return (semnat.Encode(), tsa, null);
            }
            catch (Exception ex) when (ex is System.Net.Http.HttpRequestException or
                System.Threading.Tasks.TaskCanceledException or CryptographicException)
            {
                // A cancellation asked for by the caller is rethrown; a TaskCanceledException
                // without it comes from the client timeout and only moves on to the next server.
                if (anulare.IsCancellationRequested) throw;
                eroare = $"{tsa.Host} → {ex.Message}";
            }
        }
        // An empty server list leaves no error, so the fixed message is returned.
        return (null, null, eroare ?? "nu sunt TSA-uri configurate");
    }

    /// <summary>
    /// Păstrează doar SEQUENCE-ul exterior (cu lungime definită), tăind octeții de după el, de exemplu
    /// umplutura cu zerouri. Dacă lungimea nu poate fi citită sau depășește conținutul, acesta se
    /// întoarce neschimbat.
    /// </summary>
    public static byte[] FaraZerouri(byte[] continut)
    {
        if (continut.Length < 2 || continut[0] != 0x30) return continut;
        int lungime, cursor;
        if (continut[1] < 0x80) { lungime = continut[1]; cursor = 2; }
        else
        {
            int octeti = continut[1] & 0x7F;
            // Only 1 to 4 length octets are accepted, so the length fits an int; an indefinite
            // length (0x80) or a header longer than the content leaves the input unchanged.
            if (octeti == 0 || octeti > 4 || continut.Length < 2 + octeti) return continut;
            lungime = 0;
            // Big-endian length: for 30 82 01 F4, two octets give 0x01F4 = 500 and the SEQUENCE
            // ends at 4 + 500 = 504.
            for (int i = 0; i < octeti; i++) lungime = (lungime << 8) | continut[2 + i];
            cursor = 2 + octeti;
        }
        int sfarsit = cursor + lungime;
        // A four-octet length above int.MaxValue turns negative and makes the end fall outside the
        // content, so nothing is cut.
        return sfarsit > 0 && sfarsit <= continut.Length ? continut[..sfarsit] : continut;
    }
}
