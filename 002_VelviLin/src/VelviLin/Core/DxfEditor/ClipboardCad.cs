/*
 * Reads CAD geometry from the Windows clipboard and turns it into netDxf entities. Citeste gets
 * the data object (retrying while the clipboard is busy) and lists the formats as they were
 * placed. It then gathers candidates in priority order: dropped .dxf/.dwg paths, then formats
 * whose names look like CAD, then at most one plain-text format. Candidates are converted in that
 * order, and the first that yields at least one supported entity wins. If none succeeds and some
 * candidate was not plain text, a diagnostic file is written and the result reports CAD data in an
 * unaccepted format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using netDxf;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>
    /// Cadru de citire CAD din Windows Clipboard.
    ///
    /// Important:
    /// - Nu face Clipboard.Clear(). O operatie de Ctrl+C/Ctrl+X nu are voie
    ///   sa distruga date pe care Windows le declaseaza, dar nu le-a oferit inca.
    /// - Collectioneaza toate reprezentarile deodata din GetDataObject().
    /// - Prioritizeaza cai reale de fisier, apoi formatele CAD ale aplicatiilor,
    ///   apoi textul simplu.
    /// </summary>
    public static class ClipboardCad
    {
        /// <summary>
        /// An empty instance means the clipboard held nothing CAD-like. AreDateCad true with
        /// Entitati null means CAD data was present but could not be read. Mesaj then points to the
        /// diagnostic file; on success it names the format and source.
        /// </summary>
        public sealed class Rezultat
        {
            public List<EntityObject>? Entitati { get; init; }
            public bool AreDateCad { get; init; }
            public string Mesaj { get; init; } = string.Empty;
        }

        /// <summary>
        /// Windows changes this counter whenever the clipboard contents change, and reading it does
        /// not open the clipboard.
        /// </summary>
        public static uint Secventa => GetClipboardSequenceNumber();

        /// <summary>
        /// Fixed name in the temp directory, so each diagnostic overwrites the previous one.
        /// </summary>
        public static string CaleDiagnostic => Path.Combine(Path.GetTempPath(), "velvilin-clipboard-diagnostic.txt");

        public static Rezultat Citeste()
        {
            // Null means the clipboard could not be opened after every retry, which is reported
            // the same way as an empty clipboard.
            IDataObject? date = ObtineDataObject();
            return date is null ? new Rezultat() : Citeste(date);
        }

        public static Rezultat Citeste(IDataObject date)
        {
            string[] formate;
            try
            {
                // With autoConvert false, only formats actually offered by the source are listed,
                // not ones Windows would synthesize. Failure to list them counts as no data.
                formate = date.GetFormats(autoConvert: false);
            }
            catch
            {
                return new Rezultat();
            }

            List<(string Format, BlobCad Candidat)> candidates = ColecteazaCandidates(date, formate);
            if (candidates.Count == 0)
                return new Rezultat();

            StringBuilder incercari = new();
            // Each conversion error is logged and the loop moves on, so one broken representation
            // does not hide a later valid one.
            foreach ((string format, BlobCad candidat) in candidates)
            {
                try
                {
                    List<EntityObject>? entitati = ConverteazaCandidat(candidat, out string sursa);
                    if (entitati != null)
                    {
                        // A file that parses but holds only unsupported entity types does not end
                        // the search.
                        if (entitati.Count == 0)
                        {
                            _ = incercari.AppendLine($"{format}: {sursa}: 0 entitati DXF suportate");
                            continue;
                        }

                        return new Rezultat
                        {
                            AreDateCad = true,
                            Entitati = entitati,
                            Mesaj = $"{format}, {sursa}"
                        };
                    }

                    // A null result means the candidate was skipped, and sursa carries the reason
                    // for the log.
                    _ = incercari.AppendLine($"{format}: {sursa}");
                }
                catch (Exception ex)
                {
                    _ = incercari.AppendLine($"{format}: {ex.GetType().Name}: {ex.Message}");
                }
            }

            // Ordinary copied text must not raise a CAD error, so when only text candidates
            // existed the result stays empty.
            if (candidates.All(c => c.Candidat is BlobText))
            {
                return new Rezultat();
            }

            string detalii = ScrieDiagnostic(formate, candidates, incercari.ToString());
            return new Rezultat
            {
                AreDateCad = true,
                Mesaj = $"Clipboard-ul contine date CAD in format neacceptat. Diagnostic: {detalii}"
            };
        }

        private static IDataObject? ObtineDataObject()
        {
            // Six attempts with a 40 ms sleep after each failure, so at most about 240 ms of
            // waiting before giving up. GetDataObject throws COMException when the clipboard is
            // held open elsewhere.
            const int incercari = 6;
            for (int i = 0; i < incercari; i++)
            {
                try
                {
                    return Clipboard.GetDataObject();
                }
                catch (COMException)
                {
                    System.Threading.Thread.Sleep(40);
                }
            }

            return null;
        }

        private static List<(string Format, BlobCad Candidat)> ColecteazaCandidates(IDataObject date, string[] formate)
        {
            List<(string, BlobCad)> candidates = new();

            if (formate.Contains(DataFormats.FileDrop))
            {
                if (CitesteDate(date, DataFormats.FileDrop) is string[] cai)
                {
                    // Only .dxf and .dwg paths become candidates, one per file, labelled with the
                    // file name.
                    foreach (string cale in cai.Where(EsteCaleCad))
                    {
                        candidates.Add(($"{DataFormats.FileDrop}:{Path.GetFileName(cale)}", new AdresaFisier(cale)));
                    }
                }
            }

            // Descending case-insensitive sort, so for example "DXF" is tried before "AutoCAD X"
            // because 'D' sorts after 'A'.
            string[] preferate = formate
                .Where(EsteFormatCad)
                .OrderByDescending(f => f, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            foreach (string format in preferate)
            {
                object? brut = CitesteDate(date, format);
                // The MemoryStream case must stay before Stream because it is a subclass. Its
                // ToArray takes the whole buffer, while CopyTo reads only from the current
                // position. Other object types are skipped silently.
                switch (brut)
                {
                    case MemoryStream ms:
                        candidates.Add((format, new BlobBinar(ms.ToArray())));
                        break;
                    case byte[] bytes:
                        candidates.Add((format, new BlobBinar(bytes)));
                        break;
                    case Stream stream:
                    {
                        using MemoryStream copy = new();
                        stream.CopyTo(copy);
                        candidates.Add((format, new BlobBinar(copy.ToArray())));
                        break;
                    }
                    case string text:
                        candidates.Add((format, new BlobText(text)));
                        break;
                }
            }

            // UnicodeText is preferred, and the loop breaks after the first non-empty string, so
            // at most one text candidate is added.
            foreach (string format in new[] { DataFormats.UnicodeText, DataFormats.Text })
            {
                if (!formate.Contains(format)) continue;
                if (CitesteDate(date, format) is string text && text.Length > 0)
                {
                    candidates.Add(($"Text [{format}]", new BlobText(text)));
                    break;
                }
            }

            return candidates;
        }

        private static object? CitesteDate(IDataObject date, string format)
        {
            // Read errors become null, which every caller treats as nothing to add.
            try { return date.GetData(format, autoConvert: false); }
            catch { return null; }
        }

        private static bool EsteFormatCad(string format)
        {
            // Case-insensitive substring match, so any format name containing for example "dxf" or
            // "dwg" counts.
            return format.Contains("AutoCAD", StringComparison.OrdinalIgnoreCase) ||
                   format.Contains("DxfClip", StringComparison.OrdinalIgnoreCase) ||
                   format.Contains("DWG", StringComparison.OrdinalIgnoreCase) ||
                   format.Contains("DXF", StringComparison.OrdinalIgnoreCase) ||
                   format.Contains("application/acad", StringComparison.OrdinalIgnoreCase);
        }

        private static bool EsteCaleCad(string cale)
        {
            return cale.EndsWith(".dxf", StringComparison.OrdinalIgnoreCase) ||
                   cale.EndsWith(".dwg", StringComparison.OrdinalIgnoreCase);
        }

        private static List<EntityObject>? ConverteazaCandidat(BlobCad candidat, out string sursa)
        {
            switch (candidat)
            {
                case AdresaFisier adresa:
                    return CitesteDinCale(adresa.Cale, out sursa);
                case BlobText text:
                {
                    // Trimming quotes, nulls and whitespace lets a copied quoted path be
                    // recognized. The 1024-character limit keeps long text from being probed as a
                    // path.
                    string valoare = text.Valoare.Trim('\0', ' ', '\r', '\n', '\t', '"');
                    if (valoare.Length < 1024 && EsteCaleCad(valoare) && File.Exists(valoare))
                        return CitesteDinCale(valoare, out sursa);

                    // Incercam decodarea directa, dar numai pentru continut care
                    // are marker-ii unui document DXF; nu convertim text generic.
                    if (valoare.Contains("SECTION", StringComparison.Ordinal) &&
                        valoare.Contains("EOF", StringComparison.Ordinal))
                    {
                        // The untrimmed original text is encoded as UTF-8 and parsed, not the
                        // trimmed value.
                        return CitesteAsciiDxf(Encoding.UTF8.GetBytes(text.Valoare), out sursa);
                    }

                    sursa = "candidat text ignorat: nu este cale CAD, DXF ASCII sau DWG";
                    return null;
                }
                case BlobBinar binar:
                    return CitesteDinBinar(binar.Valoare, out sursa);
                default:
                    sursa = "candidat CAD nerecunoscut";
                    return null;
            }
        }

        private static List<EntityObject>? CitesteDinCale(string cale, out string sursa)
        {
            if (!File.Exists(cale))
            {
                sursa = "calea \"" + cale + "\" nu exista";
                return null;
            }

            // Exceptions from loading propagate to Citeste, which logs them per candidate.
            DxfDocument doc = DxfFisier.Incarca(cale);
            sursa = "fisier extern " + Path.GetFileName(cale);
            return ClipboardDxfHelper.ExtractSupportedEntities(doc);
        }

        private static List<EntityObject>? CitesteDinBinar(byte[] date, out string sursa)
        {
            // Scans offsets 0 through 512 for a 6-byte DWG signature. For 100 bytes that is
            // offsets 0 through 94; for fewer than 6 bytes the bound is negative and the loop
            // never runs.
            int maxOffset = Math.Min(date.Length - 6, 512);
            for (int offset = 0; offset <= maxOffset; offset++)
            {
                if (DxfCititorUniversal.EsteSemnaturaDwg(date.AsSpan(offset, 6)))
                {
                    using MemoryStream ms = new(date, offset, date.Length - offset, writable: false);
                    DxfDocument doc = DxfCititorUniversal.DinFluxCad(ms, dwg: true);
                    sursa = $"binar DWG {System.Text.Encoding.ASCII.GetString(date, offset, 6)}, {date.Length} octeti";
                    return ClipboardDxfHelper.ExtractSupportedEntities(doc);
                }
            }

            // Without a DWG signature, the first 4096 bytes are decoded as ASCII. The data counts
            // as text DXF if "SECTION" appears anywhere or the text starts with "AutoCAD".
            string prefix = Encoding.ASCII.GetString(date, 0, Math.Min(date.Length, 4096));
            if (prefix.IndexOf("SECTION", StringComparison.Ordinal) >= 0 ||
                prefix.StartsWith("AutoCAD", StringComparison.Ordinal))
            {
                return CitesteAsciiDxf(date, out sursa);
            }

            // Logs the first 16 bytes in hex so the unknown format can be identified from the
            // diagnostic.
            sursa = $"{date.Length} octeti, candidat binar ignorat [{FormatPrefix(date, 16)}]";
            return null;
        }

        private static List<EntityObject>? CitesteAsciiDxf(byte[] date, out string sursa)
        {
            using MemoryStream ms = new(date, writable: false);
            DxfDocument doc = DxfCititorUniversal.DinFluxCad(ms, dwg: false);
            sursa = $"DXF ASCII binar, {date.Length} octeti";
            return ClipboardDxfHelper.ExtractSupportedEntities(doc);
        }

        private static string FormatPrefix(byte[] date, int maxim)
        {
            // Each byte becomes two uppercase hex digits joined by spaces, so 0x41, 0x0A gives "41
            // 0A".
            IEnumerable<string> hex = date.Take(maxim).Select(b => b.ToString("X2"));
            return string.Join(' ', hex);
        }

        /// <summary>
        /// Lists every format present and every candidate with its size or path, then the
        /// per-candidate log. Write errors are swallowed and the path is returned either way, so
        /// the message may name a file that was not written.
        /// </summary>
        private static string ScrieDiagnostic(string[] formate, List<(string Format, BlobCad Candidat)> candidati, string log)
        {
            try
            {
                StringBuilder sb = new();
                _ = sb.AppendLine($"Geo-CAD clipboard diagnostic {DateTime.Now:u}");
                _ = sb.AppendLine("Formate prezente ale IDataObject: " + string.Join(", ", formate));
                foreach ((string format, BlobCad candidat) in candidati)
                {
                    string descrieri = candidat switch
                    {
                        BlobBinar bin => $"  - {format}: {bin.Valoare.Length} octeti, prefix {FormatPrefix(bin.Valoare, 32)}",
                        BlobText text => $"  - {format}: text, {text.Valoare.Length} caractere",
                        AdresaFisier fis => "  - " + format + ": " + fis.Cale,
                        _ => "  - " + format
                    };
                    _ = sb.AppendLine(descrieri);
                }
                _ = sb.AppendLine();
                _ = sb.Append(log);
                File.WriteAllText(CaleDiagnostic, sb.ToString());
            }
            catch
            {
                // Diagnosticul nu trebuie sa ascunda eroarea utila pentru utilizator.
            }

            return CaleDiagnostic;
        }

        #region Candidat CAD

        /// <summary>
        /// Closed set of candidate kinds; ConverteazaCandidat and ScrieDiagnostic switch on the
        /// concrete type.
        /// </summary>
        private abstract record BlobCad;
        private sealed record BlobBinar(byte[] Valoare) : BlobCad;
        private sealed record BlobText(string Valoare) : BlobCad;
        private sealed record AdresaFisier(string Cale) : BlobCad;

        #endregion

        /// <summary>
        /// Native user32 call behind Secventa.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern uint GetClipboardSequenceNumber();
    }
}
