/*
 * Loads a DXF or DWG file into a netDxf document. A file without the DWG signature whose DXF
 * version is 13 or later goes straight to netDxf. Anything else, and any direct load that fails,
 * is read by ACadSharp from a file stream, rewritten in memory as DXF at one fixed version, and
 * then loaded by netDxf. Reasons gathered during the direct attempt are added to the exception
 * message if that fallback also fails.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using ACadSharp;
using ACadSharp.Header;
using ACadSharp.IO;
using netDxf;
using netDxf.Header;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>
    /// Centralizează citirea fișierelor DXF/DWG.
    /// DXF: netDxf pentru versiunile 13+, altfel ACadSharp. DWG: ACadSharp → DXF → netDxf.
    /// </summary>
    public static class DxfCititorUniversal
    {
        /// <summary>
        /// Header version stamped on every ACadSharp document before it is rewritten as DXF,
        /// whatever version the source file had.
        /// </summary>
        private const ACadVersion VersiuneIntermediara = ACadVersion.AC1027;

        /// <summary>
        /// A static constructor runs once before the class is first used, so the provider is in
        /// place before any reader runs.
        /// </summary>
        static DxfCititorUniversal()
        {
            // ACadSharp: codificări non-Unicode (code page-uri ANSI).
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// Verifică semnătura ACAD de la începutul fișierului.
        /// </summary>
        public static bool EsteDwg(string cale)
        {
            // Any I/O failure, such as a missing or locked file, yields false; Citeste then treats
            // the path as DXF, and its later FileStream open raises the real error inside the
            // wrapped exception.
            try
            {
                using var f = new FileStream(cale, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var cap = new byte[6];
                // A file shorter than six bytes is never DWG, since the signature is only checked
                // after a full six-byte read.
                return f.Read(cap, 0, 6) == 6 && EsteSemnaturaDwg(cap);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Potrivește antetul binar DWG: «AC10nn».</summary>
        public static bool EsteSemnaturaDwg(ReadOnlySpan<byte> octeti)
        {
            if (octeti.Length < 6) return false;
            // For example "AC1032" matches, while "AC2000" fails on its third byte.
            return octeti[0] == (byte)'A' && octeti[1] == (byte)'C'
                && octeti[2] == (byte)'1' && octeti[3] == (byte)'0'
                && octeti[4] is >= (byte)'0' and <= (byte)'9'
                && octeti[5] is >= (byte)'0' and <= (byte)'9';
        }

        /// <summary>
        /// <paramref name="explicaEsecDirect"/> — detalii suplimentare adăugate mesajului când încărcarea directă DXF nu întoarce document.
        /// </summary>
        public static DxfDocument Citeste(string cale, Func<string>? explicaEsecDirect = null)
        {
            string numeScurt = Path.GetFileName(cale);
            string detaliiEsec = baa.cal.v();

            if (!EsteDwg(cale))
            {
                DxfVersion versiuneDxf = DxfVersion.Unknown;
                // If the version check throws, the value stays Unknown and the else branch records
                // why.
                try { versiuneDxf = DxfDocument.CheckDxfFileVersion(cale); } catch { }

                // Relies on the DxfVersion enum being ordered by release, so R10 to R12 compare
                // below AutoCad13.
                if (versiuneDxf >= DxfVersion.AutoCad13)
                {
                    try
                    {
                        var doc = DxfDocument.Load(cale);
                        // A null result falls through to the ACadSharp path with extra detail from
                        // the optional callback.
                        if (doc != null) return doc;
                        detaliiEsec = string.Concat(
                            baa.cal.aIb(),
                            explicaEsecDirect?.Invoke() ?? "");
                    }
                    catch (Exception ex)
                    {
                        // The exception is kept only as text; the fallback is still attempted.
                        detaliiEsec = baa.cal.aIC() + ex.Message;
                    }
                }
                else
                {
                    detaliiEsec =
                        versiuneDxf == DxfVersion.Unknown
                            ? baa.cal.aId()
                            : baa.cal.aIc() + VersiuneAfisata(versiuneDxf) + baa.cal.aID();
                }
            }

            try
            {
                using var fs = new FileStream(cale, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                // EsteDwg opens the same file a second time while fs is open, which works because
                // both streams allow shared read/write access.
                return DinFluxCad(fs, EsteDwg(cale));
            }
            catch (Exception ex)
            {
                // When detaliiEsec is null or empty, only the fallback exception message is used;
                // otherwise both parts are joined.
                string info = string.IsNullOrEmpty(detaliiEsec)
                    ? ex.Message
                    : detaliiEsec + baa.cal.aIE() + ex.Message;
                throw new DxfFisierException(
                    baa.cal.aIe() + numeScurt + baa.cal.aIF() + info + baa.cal.Kz(), ex);
            }
        }

        public static DxfDocument DinFluxCad(Stream flux, bool dwg)
        {
            CadDocument doc;

            if (dwg)
            {
                using var rd = new DwgReader(flux);
                doc = rd.Read();
            }
            else
            {
                using var rd = new DxfReader(flux);
                doc = rd.Read();
            }

            return ConvertesteCad(doc);
        }

        private static DxfDocument ConvertesteCad(CadDocument doc)
        {
            // Changes the caller's document header in place.
            doc.Header.Version = VersiuneIntermediara;

            byte[] octeti;
            var tampon = new MemoryStream();
            using (var dxfWriter = new DxfWriter(tampon, doc, false))
            {
                dxfWriter.Write();
                // The buffer is copied into a new MemoryStream that starts at position zero, so
                // tampon never needs rewinding.
                octeti = tampon.ToArray();
            }
            return DxfDocument.Load(new MemoryStream(octeti))
                ?? throw new InvalidDataException(baa.cal.aIf());
        }

        /// <summary>
        /// R10 to R12 get fixed labels; every other version falls back to its enum name.
        /// </summary>
        private static string VersiuneAfisata(DxfVersion v) => v switch
        {
            DxfVersion.AutoCad10 => baa.cal.aIG(),
            DxfVersion.AutoCad11 => baa.cal.aIg(),
            DxfVersion.AutoCad12 => baa.cal.aIH(),
            _ => v.ToString()
        };
    }
}
