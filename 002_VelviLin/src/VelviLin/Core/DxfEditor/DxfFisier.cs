/*
 * Loads and saves DXF documents for the editor. Incarca rejects DXF text files whose tail lacks
 * the EOF marker, then hands reading to DxfCititorUniversal together with a lazily built error
 * description. Salveaza first prunes layer states through CurataStariLayer and writes to a side
 * file. It checks that file for the marker and by reloading it, then swaps it over the destination
 * and keeps the previous file at the CaleCopieSiguranta path. When the library reports a failure,
 * the private diagnostics rerun its internal reader or writer by reflection, and DescrieEroare
 * turns the inner exception into a short text.
 */
using System.IO;
using netDxf;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>Eroare legată de citirea, validarea sau scrierea unui DXF.</summary>
    public sealed class DxfFisierException(string mesaj, Exception? cauza = null) : Exception(mesaj, cauza)
    {
    }

    /// <summary>
    /// Rezultatul unei scrieri sigure: câte intrări din stările de layer au fost curățate
    /// și unde e copia de siguranță a fișierului înlocuit.
    /// </summary>
    public sealed class RezultatSalvareDxf
    {
        /// <summary>
        /// Sum returned by CurataStariLayer: removed state entries plus replaced linetype names.
        /// </summary>
        public int IntrariStariLayerCuratate { get; init; }
        /// <summary>
        /// Null when the destination did not exist before the save, since nothing was replaced
        /// then.
        /// </summary>
        public string? CopieSiguranta { get; init; }
    }

    /// <summary>
    /// Deschidere / salvare DXF pentru editor. La scriere, stările de layer sunt curățate
    /// înainte de serializare, iar documentul e scris într-un fișier temporar, verificat
    /// și abia apoi mutat peste destinație.
    /// </summary>
    public static class DxfFisier
    {
        /// <summary>
        /// Incarca and Salveaza both use this path, so the truncation message names the same backup
        /// file that a save produces; it is the full path with a fixed suffix appended.
        /// </summary>
        public static string CaleCopieSiguranta(string cale)
        {
            return cale + ".velvilin-last-mention.bak";
        }

        public static DxfDocument Incarca(string cale)
        {
            if (!File.Exists(cale))
            {
                throw new DxfFisierException($"Fișierul {cale} nu există.");
            }

            DxfDocument doc;
            // The DWG branch skips the EOF check and passes no diagnostic delegate.
            if (DxfCititorUniversal.EsteDwg(cale))
            {
                doc = DxfCititorUniversal.Citeste(cale, null);
            }
            else
            {
                // A file whose tail lacks EOF is rejected before parsing; if a backup from an
                // earlier save sits beside it, the message points the user to it.
                if (!AreMarcajEof(cale))
                {
                    var backup = CaleCopieSiguranta(cale);
                    throw new DxfFisierException($"Fișierul {Path.GetFileName(cale)} pare trunchiat (lipsește marcajul „EOF\" de la sfârșit)." +
                        (File.Exists(backup) ? $" Copia de siguranță {Path.GetFileName(backup)} e păstrată pe disc." : ""));
                }
                // The delegate defers the diagnostic reread, so it runs only if Citeste invokes
                // it.
                doc = DxfCititorUniversal.Citeste(cale, () => DescrieEroare(() => DiagnosticheazaCitirea(cale)));
            }

            return doc;
        }

        /// <summary>
        /// Salvează atomic, printr-un fișier temporar verificat înainte de a înlocui destinația.
        /// </summary>
        public static RezultatSalvareDxf Salveaza(DxfDocument document, string cale)
        {
            // The document is pruned in place before serializing, so the caller's document stays
            // changed even if the save then fails.
            var curatate = CurataStariLayer(document);

            // A leftover file with this name is overwritten by FileMode.Create and removed in the
            // finally block.
            var tempPath = cale + ".tmp";
            try
            {
                bool salvat;
                using (var fs = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // The stream is closed before any check, so the verification below reads the
                    // complete file.
                    salvat = document.Save(fs);
                }

                if (!salvat)
                {
                    // Save reported failure without throwing; the diagnostic reruns the writer to
                    // recover the cause.
                    throw new DxfFisierException($"Salvarea a eșuat: {DescrieEroare(() => DiagnosticheazaSalvarea(document))}. Fișierul {Path.GetFileName(cale)} e invalid și nu a fost salvat.");
                }

                // The written file must end with EOF and must load again through the library
                // before the destination is touched.
                if (!AreMarcajEof(tempPath) || netDxf.DxfDocument.Load(tempPath) is null)
                {
                    throw new DxfFisierException($"Fișierul generat pentru {Path.GetFileName(cale)} e invalid și nu a fost salvat.");
                }

                string? copie = null;
                try
                {
                    // File.Replace needs an existing destination and moves the old file to the
                    // backup path; a first save just renames the temp file.
                    if (File.Exists(cale))
                    {
                        copie = CaleCopieSiguranta(cale);
                        File.Replace(tempPath, cale, copie, ignoreMetadataErrors: true);
                    }
                    else
                    {
                        File.Move(tempPath, cale);
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // Only disk and permission errors are wrapped; other exceptions pass through
                    // unchanged.
                    throw new DxfFisierException($"Salvarea a eșuat la scriere pe disc pentru {Path.GetFileName(cale)}: {ex.Message}", ex);
                }

                return new RezultatSalvareDxf { IntrariStariLayerCuratate = curatate, CopieSiguranta = copie };
            }
            finally
            {
                // After a successful replace or move the temp file no longer exists; it lingers
                // only on failure, and a failed delete is ignored so it cannot mask the exception
                // already propagating.
                try { if (File.Exists(tempPath)) File.Delete(tempPath); } catch { }
            }
        }

        /// <summary>
        /// Elimină din stările de layer intrările pentru layerele care nu mai există,
        /// înlocuiește tipurile de linie inexistente cu cel al layerului și resetează
        /// layerul curent dacă acesta nu mai există.
        /// </summary>
        public static int CurataStariLayer(DxfDocument document)
        {
            // Counts removed entries and replaced linetypes; resetting the current layer is not
            // counted.
            int curatate = 0;
            foreach (var stare in document.Layers.StateManager)
            {
                // Keys are copied with ToList so the dictionary is not modified while its keys are
                // being enumerated.
                foreach (var cheie in stare.Properties.Keys.Where(n => !document.Layers.Contains(n)).ToList())
                {
                    if (stare.Properties.Remove(cheie)) curatate++;
                }
                foreach (var stripe in stare.Properties.Values)
                {
                    if (!string.IsNullOrEmpty(stripe.LinetypeName) && !document.Linetypes.Contains(stripe.LinetypeName))
                    {
                        // The stripe falls back to the linetype of the document layer named by
                        // stripe.Name.
                        stripe.LinetypeName = document.Layers[stripe.Name].Linetype.Name;
                        curatate++;
                    }
                }
                if (!string.IsNullOrEmpty(stare.CurrentLayer) && !document.Layers.Contains(stare.CurrentLayer))
                {
                    // A current layer that no longer exists falls back to layer "0".
                    stare.CurrentLayer = "0";
                }
            }
            return curatate;
        }

        /// <summary>Verifică dacă fișierul se termină cu marcajul EOF; un fișier
        /// trunchiat nu îl are.</summary>
        private static bool AreMarcajEof(string cale)
        {
            // FileShare.ReadWrite lets the check open the file while another handle is open on it.
            using var fs = new FileStream(cale, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // Only the last 64 bytes are read, and a file under 3 bytes cannot hold EOF. Example:
            // a tail of 0, CR LF, EOF, CR LF is trimmed to text ending in EOF, so the method
            // returns true.
            int lungime = (int)Math.Min(fs.Length, 64);
            if (lungime < 3) return false;
            var sfarsit = new byte[lungime];
            fs.Seek(-lungime, SeekOrigin.End);
            fs.ReadExactly(sfarsit, 0, lungime);
            return System.Text.Encoding.ASCII
                .GetString(sfarsit)
                .TrimEnd(' ', '\t', '\r', '\n', '\0')
                .EndsWith("EOF", StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns an empty string when the action completes or fails in any way other than a
        /// wrapped exception, so callers can embed the result directly in a message.
        /// </summary>
        private static string DescrieEroare(Action actiune)
        {
            try
            {
                actiune();
                return "";
            }
            catch (System.Reflection.TargetInvocationException tie) when (tie.InnerException is not null)
            {
                var inner = tie.InnerException;
                var site = inner.TargetSite?.Name is { Length: > 0 } n ? $" in {n}" : "";
                return $"{inner.GetType().Name}{site}: {inner.Message}";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Rulează din nou scrierea documentului prin scriitorul intern al bibliotecii,
        /// pentru a obține excepția care a împiedicat salvarea.
        /// </summary>
        private static void DiagnosticheazaSalvarea(DxfDocument document)
        {
            // A missing type or Write overload throws here, and DescrieEroare turns that into an
            // empty description.
            var tip = typeof(DxfDocument).Assembly.GetType("netDxf.IO.DxfWriter")
                      ?? throw new System.MissingMemberException();
            var metoda = tip.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                .First(m => m.Name == "Write" && m.GetParameters().Length == 3);
            // Writing to Stream.Null discards the output, since only the exception matters; the
            // third argument is passed as false.
            metoda.Invoke(System.Activator.CreateInstance(tip, true), [Stream.Null, document, false]);
        }

        private static void DiagnosticheazaCitirea(string cale)
        {
            // A missing type or ReadText overload throws here, which also yields an empty
            // description.
            var tip = typeof(DxfDocument).Assembly.GetType("netDxf.IO.ReaderStreamIn`1")
                      ?? throw new System.MissingMemberException();
            var metoda = tip.GetMethods(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                .First(m => m.Name == "ReadText" && m.GetParameters().Length == 2);
            using var fs = File.OpenRead(cale);
            // The second ReadText argument is created from its declared parameter type through its
            // parameterless constructor, public or not.
            var argument = System.Activator.CreateInstance(metoda.GetParameters()[1].ParameterType, true);
            metoda.Invoke(System.Activator.CreateInstance(tip, true), [fs, argument]);
        }
    }
}
