/*
 * Reads the given images with the shared IDReader instance and prints one result per path, plus a
 * count. Failures are reported through the ProcessingCompleted event.
 */
using EasyOcr_IDReader;

// Usage: dotnet run --project examples/IdReader -- image1.png [image2.jpg ...]
if (args.Length == 0)
{
    Console.Error.WriteLine("Usage: IdReader <image> [<image> ...]");
    return 1;
}

var reader = IDReader.Instance;
reader.ProcessingCompleted += (_, e) =>
{
    if (e.Error != null)
        Console.WriteLine($"{e.ImagePath}: error: {e.Error.Message}");
};

// Paths are made absolute first, so results and errors show full paths.
int count = await reader.ProcessImagesAsync(args.Select(Path.GetFullPath));
foreach (var (path, result) in reader.Results)
    Console.WriteLine($"{path}:{Environment.NewLine}{result}");
Console.WriteLine($"{count} of {args.Length} image(s) read.");
reader.Dispose();
// 0 only when every image was read.
return count == args.Length ? 0 : 1;
