/*
 * Checks every signature field of a PDF held in a byte array. The document is parsed once. Each
 * signature dictionary is collected with its ByteRange, along with where each signed span ends,
 * and the file's revision boundaries are found after each %%EOF. Each signature is then checked on
 * its own: ByteRange sanity, extraction of the signed bytes, coverage against later revisions, CMS
 * or RFC 3161 cryptographic checks, and certificate chain building at the signing moment. Failures
 * raised as CryptographicException, and structural problems, come back in Eroare rather than being
 * thrown.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Windows;

namespace VelviLin.Core.PdfEditor.Semnare;

/// <summary>Identifică semnăturile unui PDF și le verifică criptografic (PKCS#7 și marcă temporală RFC 3161).</summary>
public static class VerificatorSemnaturi
{
    /// <summary>
    /// Object identifier matched against the signer's unsigned attributes to find embedded RFC 3161
    /// timestamp tokens.
    /// </summary>
    private const string OidMarcaTemporala = "1.2.840.113549.1.9.16.2.14";

    /// <summary>
    /// Fields whose Valoare is null are skipped entirely, so unsigned signature fields produce no
    /// result.
    /// </summary>
    public static List<StareSemnatura> Verifica(byte[] continut)
    {
        var structura = StructuraPdf.Citeste(continut);
        var campuri = structura.CampuriSemnatura()
            .Where(c => c.Valoare != null)
            .ToList();

        // Sfârșitul porțiunii acoperite de fiecare semnătură.
        var sfarsituri = new List<long>();
        // Entries are kept even when their ByteRange is malformed, so they still yield a result
        // carrying an error. Elements that don't resolve to a number become -1, which the
        // per-signature check rejects. Only four-element ranges add their end (start2 + length2)
        // to sfarsituri.
        var campuriBrute = new List<(CampSemnatura camp, ObDictionar sig, long[] br)>();
        foreach (var camp in campuri)
        {
            var sig = structura.Dictionar(camp.Valoare!);
            if (sig == null) continue;
            var brTablou = structura.Rezolva(sig["ByteRange"]) as ObTablou;
            var br = brTablou != null ? brTablou.Elemente.Select(e => (structura.Rezolva(e) as ObNumar)?.Intreg ?? -1L).ToArray() : Array.Empty<long>();
            campuriBrute.Add((camp, sig, br));
            if (br.Length == 4)
                sfarsituri.Add(br[2] + br[3]);
        }

        var revizii = CereriDeRevizie(continut);
        var stari = new List<StareSemnatura>();
        foreach (var (camp, sig, br) in campuriBrute)
            stari.Add(Verifica(continut, structura, camp, sig, br, revizii, sfarsituri));

        // Signatures without any date sort last because DateTime.MaxValue stands in for them.
        return stari.OrderBy(s => s.Data ?? DateTime.MaxValue).ToList();
    }

    private static StareSemnatura Verifica(
        byte[] d, StructuraPdf s, CampSemnatura camp, ObDictionar sig, long[] br, List<long> revizii, List<long> sfarsituri)
    {
        // A missing or non-string entry yields an empty string rather than null.
        string Text(string cheie) => (s.Rezolva(sig[cheie]) as ObSir)?.Text ?? "";
        var stare = new StareSemnatura
        {
            Camp = camp.Nume,
            Motiv = Text("Reason"),
            Locatie = Text("Location"),
            Semnatar = Text("Name"),
            Format = sig.Nume("SubFilter") ?? "",
            Pagina = camp.Pagina,
            Dreptunghi = camp.Dreptunghi,
        };

        // The M date is only a provisional value; a verified timestamp or a CMS signing time
        // replaces it later.
        var m = ProprietatiPdf.DataPdf(Text("M"));
        if (m is not null)
            stare = stare with { Data = m.Value.LocalDateTime };

        // The first segment must start at 0, no value may be negative, the gap may not run
        // backwards, and the second segment must fit in the file. Example: br = [0, 1000, 9000,
        // 500] with a 9500-byte file passes: 9000 + 500 = 9500 ≤ 9500 and 1000 ≤ 9000, giving 1500
        // signed bytes.
        if (br.Length != 4 || br[0] != 0 || br.Any(v => v < 0)
            || br[2] + br[3] > d.Length || br[1] > br[2])
            return stare with { Eroare = "ByteRange invalid" };

        if (s.Rezolva(sig["Contents"]) is not ObSir continutBrut)
            return stare with { Eroare = "Câmpul Contents lipsește" };
        // Octeții semnați: cele două segmente din jurul câmpului Contents.
        var semnat = new byte[br[1] + br[3]];
        // The gap from br[1] to br[2] holds the Contents value itself and is left out of the
        // signed buffer.
        Buffer.BlockCopy(d, 0, semnat, 0, (int)br[1]);
        Buffer.BlockCopy(d, (int)br[2], semnat, (int)br[1], (int)br[3]);
        var octeti = SemnaturaCms.FaraZerouri(continutBrut.Octeti);
        var sfarsit = br[2] + br[3];
        var format = sig.Nume("SubFilter");

        // Acoperire: ce revizii au urmat semnăturii
        var acoperire = AcoperireSemnatura.TotDocumentul;
        // Only revision ends more than 2 bytes past this signature's end count as later. With
        // sfarsit = 9500, a revision ending at 9502 is ignored and one at 9503 counts.
        var dupa = revizii.Where(r => r > sfarsit + 2).ToList();
        if (dupa.Count > 0 || AreContinutDupa(d, sfarsit))
        {
            // Later changes are accepted as UrmataDeAlteSemnaturi only when each later revision
            // ends within 2 bytes of some signature's signed end and only whitespace follows the
            // last revision. Anything else, including trailing bytes with no later %%EOF, becomes
            // ModificatDupa, which makes Valida false.
            acoperire = dupa.Count > 0 && dupa.All(r => CoincideCuUnSfarsit(r, sfarsituri))
                        && !AreContinutDupa(d, revizii.Max())
                ? AcoperireSemnatura.UrmataDeAlteSemnaturi
                : AcoperireSemnatura.ModificatDupa;
        }
        stare = stare with { Acoperire = acoperire };

        // True when any non-whitespace byte follows offset pozitie, meaning content was appended past
        // that point.
        static bool AreContinutDupa(byte[] d, long pozitie)
        {
            for (var i = pozitie; i < d.Length; i++)
                if (!CititorObiecte.EsteSpatiu(d[i])) return true;
            return false;
        }

        X509Certificate2? certificat;
        X509Certificate2Collection certificateIncluse;
        DateTime? timpSemnare = null;
        bool areMarcaTemporala = false;
        bool integra;

        try
        {
            // A document timestamp signs the byte range directly, so the token is verified against
            // semnat.
            if (format == "ETSI.RFC3161")
            {
                // Marcă temporală de document: certificatul este al TSA-ului, nu al unui semnatar.
                if (!Rfc3161TimestampToken.TryDecode(octeti, out var token, out _))
                    return stare with { Eroare = "Token de marcă temporală invalid" };
                // The out certificate may be null, and the certificat == null check below catches
                // that.
                var ok = token.VerifySignatureForData(semnat, out var certTsa);
                certificat = certTsa;
                certificateIncluse = token.AsSignedCms().Certificates;
                timpSemnare = token.TokenInfo.Timestamp.LocalDateTime;
                areMarcaTemporala = true;
                integra = ok;
            }
            else if (format == "adbe.pkcs7.detached" || format == "adbe.pkcs7.sha1" || format == "adbe.x509.rsa_sha1")
            {
                // For adbe.pkcs7.sha1 the CMS carries its content, so integrity is checked by
                // comparing that content with the SHA-1 of the signed bytes instead of a detached
                // verification.
                var detasata = format != "adbe.pkcs7.sha1";
                // Detached formats wrap semnat as external content, so CheckSignature also checks
                // the message digest over it. The sha1 form decodes with its embedded content.
                var cms = detasata ? new SignedCms(new ContentInfo(semnat), detached: true) : new SignedCms();
                cms.Decode(octeti);
                bool hashValid;
                try
                {
                    // verifySignatureOnly skips chain validation here; trust is assessed
                    // separately by VerificaLantul.
                    cms.CheckSignature(verifySignatureOnly: true);
                    hashValid = detasata || cms.ContentInfo.Content.AsSpan().SequenceEqual(SHA1.HashData(semnat));
                }
                catch (CryptographicException)
                {
                    // A failed check only marks the signature as not intact; certificate and time
                    // details are still extracted below.
                    hashValid = false;
                }
                // Only the first SignerInfo is examined.
                var signer = cms.SignerInfos[0];
                certificat = signer.Certificate;
                certificateIncluse = cms.Certificates;

                // - 2.1. Verify TimeStampToken
                var atribute = signer.UnsignedAttributes;
                // A token counts only if it verifies against this signer's signature. If several
                // do, the last one's time wins.
                foreach (var atribut in atribute)
                {
                    if (atribut.Oid.Value == OidMarcaTemporala)
                    {
                        foreach (var valoare in atribut.Values)
                        {
                            if (Rfc3161TimestampToken.TryDecode(valoare.RawData, out var token, out _)
                                && token.VerifySignatureForSignerInfo(signer, out _))
                            {
                                timpSemnare = token.TokenInfo.Timestamp.LocalDateTime;
                                areMarcaTemporala = true;
                            }
                        }
                    }
                }

                // - 2.1.1. No timestamp found, but signature SigningTime
                if (timpSemnare == null)
                {
                    // Used only when no verified timestamp was found. The last Pkcs9SigningTime
                    // seen wins, and it is not cryptographically anchored like a timestamp.
                    var semnatura = signer.SignedAttributes;
                    foreach (var atribut in semnatura)
                    {
                        foreach (var text in atribut.Values)
                        {
                            if (text is Pkcs9SigningTime pst)
                                timpSemnare = pst.SigningTime.ToLocalTime();
                        }
                    }
                }

                integra = hashValid;
            }
            else
            {
                return stare with { Eroare = $"Format de semnătură {format} nesuportat" };
            }

            // Without a certificate the result is reported as not intact even if the signature
            // itself checked out.
            if (certificat == null)
                return stare with
                {
                    Integra = false,
                    Eroare = "Semnătura nu include certificatul semnatarului",
                };

            // - 2.2. Validate certificate status up to its CA - here just using standard validation
            var (deIncredere, problema) = VerificaLantul(
                certificat,
                certificateIncluse,
                timpSemnare ?? stare.Data ?? DateTime.Now);

            // A certificate name that is empty falls back to the dictionary's Name value.
            return stare with
            {
                // Identitatea vine din certificat; /Name din dicționar rămâne doar ca rezervă.
                Semnatar = certificat.GetNameInfo(X509NameType.SimpleName, forIssuer: false)
                           is { Length: > 0 } nume ? nume : stare.Semnatar,
                Emitent = certificat.GetNameInfo(X509NameType.SimpleName, forIssuer: true) ?? "",
                ValabilPana = certificat.NotAfter,
                Data = timpSemnare ?? stare.Data,
                AreMarcaTemporala = areMarcaTemporala,
                CertificatDeIncredere = deIncredere,
                ProblemaCertificat = problema,
                Integra = integra
            };
        }
        catch (CryptographicException ex)
        {
            // Raised, for example, by Decode on malformed CMS bytes or by CheckSignature on the
            // sha1 path outside the inner catch.
            return stare with { Integra = false, Eroare = $"Verificare eșuată: {ex.Message}" };
        }
    }

    private static (bool DeIncredere, string? Problema) VerificaLantul(
        X509Certificate2 certificat, X509Certificate2Collection certificateIncluse, DateTime moment)
    {
        using var lant = new X509Chain();
        // Revocation is not consulted, so a revoked certificate can still build a chain here.
        lant.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        lant.ChainPolicy.VerificationTime = moment;
        // Certificates carried inside the signature help complete intermediates that are missing
        // from the system stores.
        lant.ChainPolicy.ExtraStore.AddRange(certificateIncluse);
        if (lant.Build(certificat))
            return (true, null);

        // Empty descriptions are dropped and duplicates collapsed. If nothing remains, a generic
        // message is returned.
        var probleme = lant.ChainStatus
            .Select(DescrieStatus)
            .Where(t => t.Length > 0)
            .Distinct()
            .ToList();
        return (false, probleme.Count > 0 ? string.Join("; ", probleme) : "Lanțul de certificate nu a putut fi validat");
    }

    /// <summary>
    /// Flags without a dedicated message fall back to the platform's StatusInformation text.
    /// </summary>
    private static string DescrieStatus(X509ChainStatus status) => status.Status switch
    {
        X509ChainStatusFlags.UntrustedRoot => "Autoritatea rădăcină nu este de încredere",
        X509ChainStatusFlags.PartialChain => "Lanțul de certificate este incomplet",
        X509ChainStatusFlags.NotTimeValid => "Certificatul nu era valabil la data semnării",
        X509ChainStatusFlags.NotSignatureValid => "Semnătura certificatului nu este validă",
        X509ChainStatusFlags.NotValidForUsage => "Certificatul nu este valabil pentru această utilizare",
        X509ChainStatusFlags.Revoked => "Certificatul a fost revocat",
        _ => status.StatusInformation.Trim(),
    };

    /// <summary>Revizii ale fișierului: octetul de după fiecare %%EOF, ignorând EOL-urile finale — o
    /// semnătură „acoperă: tot documentul” când niciuna nu vine după sfârșitul ei.</summary>
    private static List<long> CereriDeRevizie(byte[] d)
    {
        var ancora = "%%EOF"u8.ToArray();
        var sfarsituri = new List<long>();
        var from = 0;
        while (true)
        {
            // Searching from the position after the previous match keeps each %%EOF from being
            // counted twice.
            var i = d.AsSpan(from).IndexOf(ancora);
            if (i < 0) break;
            // Example: %%EOF at index 100 followed by "\r\n" gives sf = 105, then the EOL loop
            // moves it to 107, the first byte of the next revision.
            var sf = from + i + ancora.Length;
            while (sf < d.Length && (d[sf] == '\r' || d[sf] == '\n')) sf++;
            sfarsituri.Add(sf);
            from = sf;
        }
        return sfarsituri;
    }

    /// <summary>
    /// The 2-byte tolerance absorbs line-ending differences between a signature's signed end and
    /// the %%EOF boundary.
    /// </summary>
    private static bool CoincideCuUnSfarsit(long r, List<long> sfarsituri)
        => sfarsituri.Any(sf => Math.Abs(r - sf) <= 2);
}
