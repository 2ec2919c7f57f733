using System.Collections.Concurrent;
using EasyOcrSharp.Services;
using Microsoft.Extensions.Logging;
using Ookii.Dialogs.Wpf;
using OpenCvSharp;

namespace EasyOcr_IDReader;

/// <summary>
/// Singleton-friendly entry point for reading Romanian ID images.
/// Orchestrates preprocessing + OCR + parsing with file/folder picker and parallel batching support.
/// </summary>
public sealed class IDReader : IDisposable
{
    /// <summary>
    /// Singleton instance (lazy-initialized and thread-safe).
    /// </summary>
    private static readonly Lazy<IDReader> _instance = new(() => new IDReader(),
        LazyThreadSafetyMode.ExecutionAndPublication);

    public static IDReader Instance => _instance.Value;

    /// <summary>
    /// Extensions are compared without regard to case, so ".JPG" matches.
    /// </summary>
    private static readonly HashSet<string> SupportedImageExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".png", ".jpg", ".jpeg", ".bmp", ".tiff", ".tif", ".gif", ".webp"
    };

    private readonly string _savingPath;
    private readonly TextCleanup _textCleanup;
    private readonly IdImagePreprocessor _preprocessor;
    private readonly RomanianIdParser _idParser;

    private EasyOcrService? _ocrService;
    private readonly SemaphoreSlim _ocrServiceLock = new(1, 1);
    private bool _disposed;

    private IDReader()
    {
        // The output folder depends on the working directory at the moment the singleton is first
        // created.
        _savingPath = Path.Combine(Directory.GetCurrentDirectory(), "preprocessed");
        _textCleanup = new TextCleanup();
        _preprocessor = new IdImagePreprocessor(_savingPath);
        _idParser = new RomanianIdParser();
        Results = new ConcurrentDictionary<string, IdFieldResult>();
    }

    /// <summary>
    /// Thread-safe dictionary for collecting OCR results from parallel processing.
    /// </summary>
    public ConcurrentDictionary<string, IdFieldResult> Results { get; }

    /// <summary>
    /// Fires for each image when OCR processing starts.
    /// </summary>
    public event EventHandler<string>? ProcessingStarted;

    /// <summary>
    /// Fires for each image when OCR processing completes (successfully or with error).
    /// </summary>
    public event EventHandler<(string ImagePath, IdFieldResult? Result, Exception? Error)>? ProcessingCompleted;

    /// <summary>
    /// Fires when all images have been processed (with count processed).
    /// </summary>
    public event EventHandler<int>? AllProcessingCompleted;

    /// <summary>
    /// Starts OCR processing by prompting the user to select image(s) or a folder.
    /// Processes images in parallel with a configurable degree of parallelism.
    /// </summary>
    /// <param name="maxDegreeOfParallelism">Maximum number of parallel workers (default: ProcessorCount)</param>
    /// <returns>Number of images processed</returns>
    public async Task<int> StartOcrAsync(int maxDegreeOfParallelism = 0)
    {
        // The dialog is WPF, so this call must be made from a UI (STA) thread.
        List<string>? selectedPaths = ShowFileOrFolderDialog();
        if (selectedPaths == null || selectedPaths.Count == 0)
        {
            return 0;
        }

        return await ProcessImagesAsync(selectedPaths, maxDegreeOfParallelism);
    }

    /// <summary>
    /// Processes multiple image paths in parallel.
    /// </summary>
    public async Task<int> ProcessImagesAsync(IEnumerable<string> imagePaths, int maxDegreeOfParallelism = 0)
    {
        List<string> paths = imagePaths.ToList();
        if (paths.Count == 0)
        {
            return 0;
        }

        if (maxDegreeOfParallelism <= 0)
        {
            // A value of zero or below means one worker per logical processor.
            maxDegreeOfParallelism = Environment.ProcessorCount;
        }

        // The service is created once before the workers start, so they never wait on the
        // initialisation lock.
        await EnsureOcrServiceInitializedAsync();

        ParallelOptions options = new() { MaxDegreeOfParallelism = maxDegreeOfParallelism };
        int processedCount = 0;

        await Parallel.ForEachAsync(paths, options, async (imagePath, cancellationToken) =>
        {
            try
            {
                // Events fire on worker threads, so UI handlers must marshal back themselves.
                ProcessingStarted?.Invoke(this, imagePath);

                IdFieldResult? result = await ProcessSingleImageAsync(imagePath);
                // A null result (missing file) fires no completion event and is not counted.
                if (result != null)
                {
                    // The path is the key, so running the same image again overwrites its earlier
                    // result.
                    Results[imagePath] = result;
                    Interlocked.Increment(ref processedCount);
                    ProcessingCompleted?.Invoke(this, (imagePath, result, null));
                }
            }
            catch (Exception ex)
            {
                // Failures are reported only through this event and are not rethrown, so the
                // returned count leaves them out.
                ProcessingCompleted?.Invoke(this, (imagePath, null, ex));
            }
        });

        AllProcessingCompleted?.Invoke(this, processedCount);
        return processedCount;
    }

    public async Task<IdFieldResult?> ProcessSingleImageAsync(string imagePath)
    {
        if (string.IsNullOrEmpty(imagePath) || !File.Exists(imagePath))
        {
            return null;
        }

        await EnsureOcrServiceInitializedAsync();

            // Step 1: Preprocess the image for OCR — must acquire lock on _preprocessor (not thread-safe)
            string preprocessedPath;
            // Preprocessing is serialised across workers, so only the OCR step itself runs in
            // parallel.
            lock (_preprocessor)
            {
                preprocessedPath = _preprocessor.PreprocessForOcr(imagePath);
            }

        // Step 2: Extract text via EasyOCR
        var ocrLines = await _ocrService!.ExtractTextFromImage(
            preprocessedPath,
            languages: new[] { "ro", "en" });

        // Step 3: Convert OcrLine to OcrEntry for the parser
        // NOTE: EasyOcrSharp OcrLine doesn't expose real bounding boxes in current implementation.
        // We generate placeholder bbox data based on line index so the RomanianIdParser's
        // layout-based grouping (which uses Y-coordinates) still works.
        List<OcrEntry> entries = new List<OcrEntry>();
        // Positions are synthetic: line n spans Y = 25n to 25n+20. The third line, for example,
        // covers Y 50 to 70, leaving a 5 px gap to the next.
        float currentY = 0.0f;

        foreach (var ocrLine in ocrLines.Lines)
        {
            string cleanedText;
            lock (_textCleanup)
            {
                cleanedText = _textCleanup.CleanupText(ocrLine.Text);
            }

                // Simulate a bbox at increasing Y position (each line gets 20px height)
                var bbox = new OpenCvSharp.Point2f[]
                {
                    new(0f, currentY),
                    new(100f, currentY),
                    new(100f, currentY + 20f),
                    new(0f, currentY + 20f)
                };

                // Confidence is narrowed to float for the parser.
                entries.Add(new OcrEntry(cleanedText, bbox, (float)ocrLine.Confidence));

                // Space lines apart slightly more than bbox height so they group into different line-numbers
                currentY += 25f;
           
        }

        IdFieldResult result;
        // Parser calls are serialised, because one parser instance is shared by all workers.
        lock (_idParser)
        {
            result = _idParser.Parse(entries);
        }
        // Store raw text for debugging/logging
        result.Raw = string.Join(" ", entries.Select(e => e.Text));

        return result;
    }

    /// <summary>
    /// Clears thread-safe results dictionary.
    /// </summary>
    public void ClearResults()
    {
        Results.Clear();
    }

    /// <summary>
    /// Gets the OCR result for a specific image path (if it has been processed).
    /// </summary>
    public IdFieldResult? GetResult(string imagePath)
    {
        return Results.TryGetValue(imagePath, out var result) ? result : null;
    }

    /// <summary>
    /// Parses address text via the RomanianIdParser.
    /// </summary>
    public IdFieldResult ParseAddress(string addressText)
    {
        return _idParser.ParseAddressString(addressText);
    }

    private async Task EnsureOcrServiceInitializedAsync()
    {
        // This fast path runs without the lock. The second check below keeps just one instance
        // from ever being created.
        if (_ocrService != null)
        {
            return;
        }

        await _ocrServiceLock.WaitAsync();
        try
        {
            if (_ocrService == null)
            {
                _ocrService = new EasyOcrService();
            }
        }
        finally
        {
            _ocrServiceLock.Release();
        }
    }

    private List<string>? ShowFileOrFolderDialog()
    {
        // Paths the user types are not checked against existing files, so a folder name can be
        // entered and is expanded below.
        var fileDialog = new VistaOpenFileDialog
        {
            Title = "Selectează imagine(i) sau folder cu imagini",
            Filter = "Imagini (*.png;*.jpg;*.jpeg;*.bmp;*.tiff;*.tif;*.gif;*.webp)|*.png;*.jpg;*.jpeg;*.bmp;*.tiff;*.tif;*.gif;*.webp|Toate fișierele (*.*)|*.*",
            Multiselect = true,
            CheckFileExists = false,
            CheckPathExists = true,
            ValidateNames = false
        };

        if (fileDialog.ShowDialog() == true)
        {
            string[]? fileNames = fileDialog.FileNames;
            if (fileNames == null || fileNames.Length == 0)
            {
                return null;
            }

            var paths = new List<string>();

            foreach (var fileName in fileNames)
            {
                if (Directory.Exists(fileName))
                {
                    // Folder contents are read one level deep only, with no subfolders.
                    paths.AddRange(GetImagesFromFolder(fileName));
                }
                else if (File.Exists(fileName) && IsImageFile(fileName))
                {
                    paths.Add(fileName);
                }
            }

            return paths;
        }

        // Cancelling the file dialog leads on to the folder picker, and the user gets null only
        // after cancelling both.
        var folderDialog = new VistaFolderBrowserDialog
        {
            Description = "Selectează un folder cu imagini de procesat",
            UseDescriptionForTitle = true,
            ShowNewFolderButton = false
        };

        if (folderDialog.ShowDialog() == true && !string.IsNullOrEmpty(folderDialog.SelectedPath))
        {
            return GetImagesFromFolder(folderDialog.SelectedPath);
        }

        return null;
    }

    private List<string> GetImagesFromFolder(string folderPath)
    {
        var images = new List<string>();
        if (!Directory.Exists(folderPath))
        {
            return images;
        }

        // Files are enumerated in file-system order, with no sorting.
        foreach (string file in Directory.EnumerateFiles(folderPath))
        {
            if (IsImageFile(file))
            {
                images.Add(file);
            }
        }

        return images;
    }

    private static bool IsImageFile(string filePath)
    {
        string? ext = Path.GetExtension(filePath);
        return !string.IsNullOrEmpty(ext) && SupportedImageExtensions.Contains(ext);
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        
        // Disposing the singleton leaves Instance pointing at a disposed object, because Lazy
        // never rebuilds it.
        _ocrService?.Dispose();
        _ocrServiceLock.Dispose();
    }
}

/// <summary>
/// Represents a single OCR entry used by the RomanianIdParser layout logic.
/// Since EasyOcrSharp's OcrLine doesn't currently expose bbox coordinates,
/// we generate placeholder positions (stacking by line index) so layout sorting works.
/// </summary>
public class OcrEntry
{
    /// <summary>Recognized text content</summary>
    public string Text { get; set; }

    /// <summary>Bounding box coordinates (4 points: top-left, top-right, bottom-right, bottom-left)</summary>
    public OpenCvSharp.Point2f[] BBox { get; set; }

    /// <summary>OCR confidence score (0-1)</summary>
    public float Confidence { get; set; }

    public OcrEntry()
    {
        BBox = new OpenCvSharp.Point2f[4];
    }

    public OcrEntry(string text, OpenCvSharp.Point2f[] bbox, float confidence = 1.0f)
    {
        Text = text;
        BBox = bbox ?? new OpenCvSharp.Point2f[4];
        Confidence = confidence;
    }

    /// <summary>
    /// The four corners are taken in order. Any that are missing or shorter than two values stay at
    /// (0,0).
    /// </summary>
    public static OcrEntry FromEasyOcrLine(float[][] bbox, string text, float confidence)
    {
        var points = new OpenCvSharp.Point2f[4];
        if (bbox != null && bbox.Length >= 4)
        {
            for (int i = 0; i < 4; i++)
            {
                if (bbox[i] != null && bbox[i].Length >= 2)
                {
                    points[i] = new OpenCvSharp.Point2f(bbox[i][0], bbox[i][1]);
                }
            }
        }

        return new OcrEntry(text, points, confidence);
    }
}
