using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace VelviLin.Core.PdfEditor.Motor
{
	/// Construcţie PDF din imagini scanate — câte o pagină PDF per cadru de imagine, cu PdfSharp; JPEG-urile fără rotaţie se încorporează nemodificate.
	public static class PaginiDinImagini
	{
		public const string FiltruDialog = "Imagini (*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.tif;*.tiff;*.bmp;*.gif";

		/// Extensiile de imagine acceptate.
		private static readonly string[] Extensii = { baa.cal.WD(), baa.cal.Wd(), baa.cal.vW(), baa.cal.vx(), baa.cal.vX(), baa.cal.vw(), baa.cal.vY() };

		/// <summary>
		/// A4 in PDF points (1/72 inch), in portrait orientation.
		/// </summary>
		private static readonly System.Windows.Size A4 = new(595.28, 841.89);

		public static bool EImagine(string cale) => Extensii.Contains(Path.GetExtension(cale), StringComparer.OrdinalIgnoreCase);

		/// PDF cu câte o pagină per cadru: mărimea paginii după DPI (100–1200), altfel imaginea centrată pe A4 orientat după ea.
		public static byte[] Construieste(IEnumerable<byte[]> imagini)
		{
			using var doc = new PdfDocument();
			foreach (var b in imagini)
			{
				// OnLoad decodes everything immediately, so the stream is not needed after
				// creation.
				var decoder = BitmapDecoder.Create(new MemoryStream(b), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
				var esteJpeg = decoder is JpegBitmapDecoder;
				foreach (var cadru in decoder.Frames)
				{
					int orientare = Orientare(cadru);
					var pixeli = ConformeazaOrientarea(cadru, orientare);
					// JPEG fără rotaţie — octeţii originali

					byte[] date = esteJpeg && orientare == 1 ? b : CaPng(pixeli, esteJpeg);
					double dpiX = cadru.DpiX, dpiY = cadru.DpiY;
					// Orientations 6 and 8 turn the image by 90°, which swaps width and height.
					bool rotatie = orientare is 6 or 8;
					if (rotatie)
					{// rotire cu 90° — DPI-urile îşi schimbă axele
						(dpiX, dpiY) = (dpiY, dpiX);
					}

					System.Windows.Size format;
					System.Windows.Rect placare;
					// Only DPI values between 100 and 1200 on both axes are used for sizing. For
					// example, 2480 px at 300 DPI gives 595.2 pt.
					if (dpiX is >= 100 and <= 1200 && dpiY is >= 100 and <= 1200)
					{
						// pagina are mărimea imaginii la DPI-ul ei
						format = new System.Windows.Size((pixeli.PixelWidth / dpiX) * 72, (pixeli.PixelHeight / dpiY) * 72);
						placare = new System.Windows.Rect(format);

					}
					else
					{
						// A landscape A4 page is used when the image is wider than it is tall.
						format = pixeli.PixelWidth > pixeli.PixelHeight ? new System.Windows.Size(A4.Height, A4.Width) : A4;
						// The image is fitted without distortion. A 1000×2000 px image on portrait
						// A4 gets scale 0.421 and is centred horizontally.
						double scala = Math.Min(format.Width / pixeli.PixelWidth, format.Height / pixeli.PixelHeight);
						double w = pixeli.PixelWidth * scala, ponturi = pixeli.PixelHeight * scala;
						placare = new System.Windows.Rect((format.Width - w) / 2, (format.Height - ponturi) / 2, w, ponturi);
					}
					var pagina = doc.AddPage();
					pagina.Width = XUnit.FromPoint(format.Width);
					pagina.Height = XUnit.FromPoint(format.Height);
					using (var gfx = XGraphics.FromPdfPage(pagina))
					using (var img = XImage.FromStream(new MemoryStream(date)))
					{
						gfx.DrawImage(img, placare.X, placare.Y, placare.Width, placare.Height);
					}
				}
			}
			// If no frame was decoded from any input, an exception is thrown instead of saving an
			// empty document.
			if (doc.PageCount == 0)
			{
				throw new InvalidOperationException(baa.cal.afN());
			}
			using var iesire = new MemoryStream();
			doc.Save(iesire, false);
			return iesire.ToArray();
		}

		/// Imaginea codată PNG.
		public static byte[] CaPng(BitmapSource imagine)
		{
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(imagine));
			using var ms = new MemoryStream();
			encoder.Save(ms);
			return ms.ToArray();
		}

		/// Reencodare: JPEG (calitate 92) pentru surse JPEG, altfel PNG.
		private static byte[] CaPng(BitmapSource imagine, bool caJpeg)
		{
			BitmapEncoder encoder = caJpeg ? new JpegBitmapEncoder { QualityLevel = 92 } : new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(imagine));
			using var ms = new MemoryStream();
			encoder.Save(ms);
			return ms.ToArray();
		}

		/// Orientarea EXIF [1..8] a scanării; 1 când lipseşte.
		private static int Orientare(BitmapFrame cadru)

		{
			try
			{
				object meta = cadru.Metadata is BitmapMetadata m ? m.GetQuery(baa.cal.afn()) : null;
				if (meta is ushort o)
				{
					return o;
				}
			}
			catch (NotSupportedException)
			{
			}
			catch (InvalidOperationException)
			{ }
			return 1;
		}

		/// Pixelii rotiţi în orientarea normală (orientările 3, 6, 8); acelaşi bitmap în rest.
		private static BitmapSource ConformeazaOrientarea(BitmapSource pixeli, int orientare)
		{
			// Only orientations 3, 6 and 8 are rotated. Any other value, including the mirrored
			// ones, is left unchanged.
			var grade = orientare switch { 3 => 180, 6 => 90, 8 => 270, _ => 0 };
			if (grade == 0)
			{
				return pixeli;
			}
			var rotit = new TransformedBitmap(pixeli, new RotateTransform(grade));

			// Freezing makes the rotated bitmap read-only, so it can be encoded from any thread.
			rotit.Freeze();
			return rotit;
		}
	}
}
