/*
 * Reads each PDF or image file named on the command line with a single MotorCitireActe and prints,
 * for each card found, its type, variant, face and fields. Address fields are expanded into their
 * components. A failure on one file is printed and the next file is read. The exit code is 0 only
 * when every file was read.
 */
using System.Runtime.InteropServices;
using OpenCvSharp;
using VelviLin.CitireActe.Configurare;
using VelviLin.CitireActe.Contracte.ModA;
using VelviLin.CitireActe.Documente;
using VelviLin.CitireActe.Modele;
using VelviLin.CitireActe.Motor;

// Usage: dotnet run --project examples/CitireActe -- act.pdf [card.png ...]
if (args.Length == 0)
{
    Console.Error.WriteLine("Usage: CitireActe <pdf or image> [<pdf or image> ...]");
    return 1;
}

// The configuration is loaded once and used both to find the data directory and to build the
// engine.
var configurare = IncarcatorConfigurare.Incarca();
string date = DirectorDate.Cale(configurare);
MotorCitireActe motor;
try
{
    // With no packages found, <data>/pachete is tried, so that the library says which one is missing.
    motor = MotorCitireActe.DinPachete(MotorCitireActe.CautaPachete(date) ?? Path.Combine(date, "pachete"), configurare: configurare);
}
catch (PachetModelInvalidException ex)
{
    Console.Error.WriteLine(ex.Message);
    return 1;
}

int citite = 0;
// The engine is disposed asynchronously only after every file has been processed.
await using (motor)
{
    foreach (var cale in args)
    {
        try
        {
            RezultatModA rez;
            // The extension alone decides between the PDF path and the image path, ignoring case.
            if (Path.GetExtension(cale).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                rez = await motor.ProceseazaAsync(new IntrarePdf(File.ReadAllBytes(cale)));
            else
                using (var imagine = Imagine(cale))
                    rez = await motor.ProceseazaImagineAsync(imagine, esteDecupaj: false);
            // The crops are disposed at the end of each file's iteration.
            using var decupaje = rez.Decupaje;

            Console.WriteLine($"{cale}: {rez.Stare}, {rez.Documente.Count} card(s)");
            foreach (var doc in rez.Documente)
            {
                // Pages are stored from 0, so one is added for display.
                Console.WriteLine($"  {doc.Id}, page {doc.Pagina + 1}: {doc.Tip.Valoare} {doc.Varianta?.Valoare} {doc.Fata?.Valoare}{(doc.Respins ? " (rejected)" : "")}");
                // Reflection walks every property of the fields object: a Camp prints its value
                // and state, while an Adresa prints its state and then each component that is a
                // Camp.
                foreach (var p in typeof(CampuriDocument).GetProperties())
                {
                    if (p.GetValue(doc.Campuri) is Camp camp)
                        Console.WriteLine($"    {p.Name}: {camp.Valoare} [{camp.Stare}]");
                    else if (p.GetValue(doc.Campuri) is Adresa adresa)
                    {
                        Console.WriteLine($"    {p.Name}: [{adresa.Stare}]");
                        foreach (var q in typeof(ComponenteAdresa).GetProperties())
                            if (q.GetValue(adresa.Componente) is Camp c)
                                Console.WriteLine($"      {q.Name}: {c.Valoare} [{c.Stare}]");
                    }
                }
            }
            foreach (var m in rez.Avertismente)
                Console.WriteLine($"  {m.Cod}: {m.Mesaj}");
            // A file counts as read only when nothing above threw.
            citite++;
        }
        catch (Exception ex)
        {
            // Errors go to standard output, and the loop moves on to the next file.
            Console.WriteLine($"{cale}: error: {ex.Message}");
        }
    }
}
Console.WriteLine($"{citite} of {args.Length} file(s) read.");
return citite == args.Length ? 0 : 1;

// The image's pixels as RGB, with no DPI (as 002 reads an image file).
static Raster Imagine(string cale)
{
    // OpenCV loads colour images in BGR order and returns an empty Mat when the file cannot be
    // decoded.
    using var bgr = Cv2.ImRead(cale, ImreadModes.Color);
    if (bgr.Empty()) throw new InvalidDataException("not an image that can be read");
    using var rgb = bgr.CvtColor(ColorConversionCodes.BGR2RGB);
    var pixeli = new byte[rgb.Width * rgb.Height * 3];
    // Width × height × 3 bytes are copied from the Mat's data pointer into a managed buffer.
    Marshal.Copy(rgb.Data, pixeli, 0, pixeli.Length);
    return new Raster(rgb.Width, rgb.Height, 3, 0, pixeli);
}
