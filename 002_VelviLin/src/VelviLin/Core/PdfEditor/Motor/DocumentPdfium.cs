using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using VelviLin.CitireActe.Documente.Pdf;
using A;
using static A.PdfiumNative;

namespace VelviLin.Core.PdfEditor.Motor
{
	/// Document PDFium deschis direct în memoria procesului — niciun proces extern.
	///
	/// Biblioteca nativă şi regimul init/destroy sunt partajate cu restul
	/// aplicaţiei (<see cref="VelviLin.CitireActe.Documente.Pdf.PdfiumPartajat"/>):
	/// codul e interop nemanaged sincron şi nu e thread-safe — iar acest document
	/// randează în background, deci toate accesele la regimul partajat merg
	/// pe aceeaşi poartă.
	public sealed class DocumentPdfium : IDisposable
	{
		/// <summary>
		/// Every PDFium call in this class runs under this shared lock, including the property
		/// getters, because the native library is not thread-safe and pages are rendered in the
		/// background.
		/// </summary>
		private static object Poarta => PdfiumPartajat.Poarta;
		private nint _buffer;
		private nint _document;
		private nint _formInfo;
		private nint _form;

		private DocumentPdfium(nint buffer, nint document)
		{
			this._buffer = buffer;
			this._document = document;
		}

		/// Manerul FPDF_DOCUMENT; folosit de editor pentru a modifica paginile.
		internal nint Maner
		{
			get
			{
				if (this._document == nint.Zero)
				{
					throw new ObjectDisposedException(baa.cal.afJ());
				}
				return this._document;
			}
		}

		/// Deschide un PDF din memorie.
		/// @param continut bytes-ul PDF; se copiază într-un tampon nemanaged păstrat pe durata documentului — PDFium citeşte din el la cerere.
		/// @param parola parola utilizator sau null pentru documente necriptate.
		/// @param cuFormulare încarcă subsistemul de formulare — necesar pentru randarea câmpurilor.
		public static DocumentPdfium Deschide(byte[] continut, string? parola = null, bool cuFormulare = true)
		{
			lock (Poarta)
			{
				PdfiumPartajat.AsiguraInitializarea();
				// PDFium citeşte tot documentul la cerere — bufferul unmanaged trebuie
				// să supravieţuiască documentului şi să fie stabil (fără mutări GC).
				nint buffer = Marshal.AllocHGlobal(Math.Max(1, continut.Length));
				Marshal.Copy(continut, 0, buffer, continut.Length);
				nint doc = FPDF_LoadMemDocument64(buffer, (nuint)continut.Length,
					Parola(parola, System.Text.Encoding.UTF8));
				// A second attempt is made only when the load failed with error 4, a password was
				// given, and it has non-ASCII characters. For an ASCII-only password both
				// encodings give the same bytes.
				if (doc == nint.Zero && FPDF_GetLastError() == 4 && parola != null && parola.Any(c=>c > 127))
				{// latin-1 pentru parolele cu caractere peste ASCII, când UTF-8 a fost respinsă
					doc = FPDF_LoadMemDocument64(buffer, (nuint)continut.Length, Parola(parola, System.Text.Encoding.Latin1));
				}
				if (doc == nint.Zero)
				{
					var cod = FPDF_GetLastError();
					// On failure no document owns the buffer, so it is freed here. On success it
					// belongs to the instance until Dispose.
					Marshal.FreeHGlobal(buffer);
					if (cod == 4)
					{
						throw new PdfParolaNecesaraException(parola != null);
					}
					throw new PdfInvalidException(
						cod == 3 ? baa.cal.afj()
						: cod == 5 ? baa.cal.afK()
						: $"{baa.cal.afk()}{cod}{baa.cal.Kz()}");
				}
				var rezultat = new DocumentPdfium(buffer, doc);
				if (cuFormulare)
				{
					// FPDF_FORMFILLINFO: doar Version=1, restul null — suficient pentru
					// randare/salvat; interacţiunea cu formulare necesită callback-urile.
					rezultat._formInfo = Marshal.AllocHGlobal(1024);
					Marshal.Copy(new byte[1024], 0, rezultat._formInfo, 1024);
					Marshal.WriteInt32(rezultat._formInfo, 1);
					rezultat._form = FPDFDOC_InitFormFillEnvironment(doc, rezultat._formInfo);
				}
				return rezultat;
			}
		}

		// Parola ca octeţi în codarea dată, cu terminator null; null rămâne null.
		private static byte[] Parola(string parola, Encoding codare) => parola == null ? null : codare.GetBytes(parola + baa.cal.afl());

		/// Deschide un PDF de pe disk — echivalent cu Deschide(File.ReadAllBytes).
		public static DocumentPdfium Deschide(string cale, string? parola = null, bool cuFormulare = true) =>
			Deschide(File.ReadAllBytes(cale), parola, cuFormulare);

		/// Document nou, fără pagini, pentru construcţie; fără subsistemul de formulare.
		public static DocumentPdfium CreeazaGol()
		{
			lock (Poarta)
			{
				PdfiumPartajat.AsiguraInitializarea();
				var doc = FPDF_CreateNewDocument();
				if (doc == nint.Zero)
				{
					throw new InvalidOperationException(baa.cal.afL());
				}
				// A new document has no source buffer, so _buffer stays zero and Dispose skips it.
				return new DocumentPdfium(nint.Zero, doc);
			}
		}

		/// Numărul de pagini.
		public int NumarPagini
		{
			get
			{
				lock (Poarta)
				{
					return this._document == nint.Zero ? 0 : FPDF_GetPageCount(this._document);
				}
			}
		}

		/// Numărul de semnături din document.
		public int NumarSemnaturi
		{
			get
			{
				lock (Poarta)
				{
					// A negative native count is reported as 0 signatures.
					return Math.Max(0, FPDF_GetSignatureCount(this.Maner));
				}
			}
		}

		/// Documentul are un handler de securitate (e criptat).
		public bool EsteCriptat
		{
			get
			{
				lock (Poarta)
				{
					// PDFium returns -1 when there is no security handler, so any revision of 0 or
					// more means the document is encrypted.
					return FPDF_GetSecurityHandlerRevision(this.Maner) >= 0;
				}
			}
		}

		/// Metadată din dicţionarul Info ("Title", "Author", "Subject"...).
		public string Metadate(string cheie)
		{
			lock (Poarta)
			{
				byte[] cheieNecoda = System.Text.Encoding.ASCII.GetBytes(cheie + baa.cal.afl()); // cheia se trimite cu terminator null
				// The first call passes no buffer and only returns the required byte length, which
				// includes the terminator.
				var len = FPDF_GetMetaText(this.Maner, cheieNecoda, null, 0);
				// The text is UTF-16LE with a 2-byte terminator counted in len. For example, a
				// title "Ab" gives len 6, and 4 bytes are decoded.
				if (len <= 2) // 2 octeti = doar terminatorul
				{
					return baa.cal.v();
				}
				var tamponNecodat = new byte[(int)len];
				FPDF_GetMetaText(this.Maner, cheieNecoda, tamponNecodat, len);
				return Encoding.Unicode.GetString(tamponNecodat, 0, (int)len - 2);
			}
		}

		/// Versiunea PDF efectivă, ex. "1.7".
		public string VersiunePdf
		{
			get
			{
				lock (Poarta)
				{
					// The version is reported as a two-digit integer: 17 becomes "1.7". A failed
					// call or 0 gives the empty result.
					return FPDF_GetFileVersion(this.Maner, out var v) != 0 && v > 0 ? $"{v / 10}{baa.cal.az()}{v % 10}" : baa.cal.v();
				}
			}
		}

		/// Mărimea paginii în puncte logice PDF (1/72 inch) — sistemul în care sunt dreptunghiurile editorului.
		public System.Windows.Size MarimePagina(int index)
		{
			lock (Poarta)
			{
				if (FPDF_GetPageSizeByIndexF(this.Maner, index, out FS_SIZEF f) == 0)
				{
					throw new ArgumentOutOfRangeException(baa.cal.afM());
				}
				return new System.Windows.Size(f.Width, f.Height);
			}
		}

		/// Randează pagina scalată la lățimea × înălțimea date (px); null la document/pagină invalidă.
		public System.Windows.Media.Imaging.BitmapSource Randeaza(int index, int latimePx, int inaltimePx) =>
			RandeazaRegiune(index, latimePx, inaltimePx, new System.Windows.Int32Rect(0, 0, latimePx, inaltimePx));

		/// Randează doar o regiune a paginii randate la dimensiunea întreagă (latimeTotala × inaltimeTotala) — pentru zoom mare, fără alocarea bitmapului întreg.
		public System.Windows.Media.Imaging.BitmapSource RandeazaRegiune(int index, int latimeTotala, int inaltimeTotala, System.Windows.Int32Rect regiune)
		{
			// Sizes that are not positive are rejected before the lock is taken, and null is
			// returned instead of allocating an empty bitmap.
			if (latimeTotala <= 0 || inaltimeTotala <= 0 || regiune.Width <= 0 || regiune.Height <= 0)
			{
				return null;
			}
			lock (Poarta)
			{
				if (this._document == nint.Zero)
				{
					return null; // document închis între timp
				}
				nint p = FPDF_LoadPage(this._document, index);
				if (p == nint.Zero)
				{
					return null;
				}
				nint bitmap = nint.Zero;
				try
				{
					if (this._form != nint.Zero)
					{
						// The form environment must be told about the page before drawing, and
						// told again before closing it in the finally block.
						FORM_OnAfterLoadPage(p, this._form);
					}
					// The bitmap is only the size of the region, not the full page, so zoomed
					// views do not allocate the whole rendered page.
					bitmap = FPDFBitmap_Create(regiune.Width, regiune.Height, 1); // 1 = alpha ON
					if (bitmap == nint.Zero)
					{
						return null;
					}
					// Opaque white is filled first, so parts of the page with no content come out
					// white rather than transparent.
					FPDFBitmap_FillRect(bitmap, 0, 0, regiune.Width, regiune.Height, 0xFFFFFFFF);
					// Shifting the start by -X,-Y puts the region's top-left corner at the bitmap
					// origin. For example, region X=500 at total width 2000 draws the page 500 px
					// to the left, with the page still scaled to 2000 px.
					FPDF_RenderPageBitmap(bitmap, p, -regiune.X, -regiune.Y, latimeTotala, inaltimeTotala, 0,
						1 /*FPDF_ANNOT*/); // anotările cu aparenţă (ştampile, note) se randează şi ele
					if (this._form != nint.Zero)
					{
						FPDF_FFLDraw(this._form, bitmap, p, -regiune.X, -regiune.Y, latimeTotala, inaltimeTotala, 0,
							1 /*FPDF_ANNOT*/); // câmpurile formularelor, peste conţinutul paginii
					}
					int stride = FPDFBitmap_GetStride(bitmap);
					// BitmapSource.Create copies the pixel data, so the native bitmap can be
					// destroyed in finally. Freeze lets the result be used on the UI thread.
					var src = System.Windows.Media.Imaging.BitmapSource.Create(regiune.Width, regiune.Height, 96,96,
						System.Windows.Media.PixelFormats.Bgra32, null, FPDFBitmap_GetBuffer(bitmap), stride * regiune.Height, stride);
					src.Freeze();
					return src;
				}
				finally
				{
					if (bitmap != nint.Zero)
					{
						FPDFBitmap_Destroy(bitmap);
					}
					if (this._form != nint.Zero)
					{
						FORM_OnBeforeClosePage(p, this._form);
					}

					// The page closes last, after the bitmap and the form notification that still
					// use it.
					FPDF_ClosePage(p);
				}
			}
		}

		/// Geometria paginii: originea şi axele X/Y ale paginii, în coordonate de dispozitiv.
		public GeometriePagina Geometrie(int index)
		{
			lock (Poarta)
			{
				nint pagina = FPDF_LoadPage(this.Maner, index);
				if (pagina == nint.Zero)
				{
					throw new ArgumentOutOfRangeException(baa.cal.afM());
				}
				try
				{
					// Three page points are mapped onto a 10000×10000 device area: the origin,
					// (10000,0) and (0,10000). The differences from the origin give the X and Y
					// axis vectors, which carry any page rotation or flip. The large size keeps
					// precision.
					FPDF_PageToDevice(pagina, 0, 0, 10000, 10000, 0, 0, 0, out int x0, out int y0);
					FPDF_PageToDevice(pagina, 0, 0, 10000, 10000, 0, 10000, 0, out int x1, out int y1);
					FPDF_PageToDevice(pagina, 0, 0, 10000, 10000, 0, 0, 10000, out int wx, out int wy);
					return new GeometriePagina(new System.Windows.Point(x0, y0),
						new System.Windows.Vector(x1 - x0, y1 - y0),
						new System.Windows.Vector(wx - x0, wy - y0));
				}
				finally
				{
					FPDF_ClosePage(pagina);
				}
			}
		}

		/// Textul paginii, caracter cu caracter; cu cuCutii şi caseta fiecărui caracter (coordonate PDF).
		public TextPagina CitesteText(int index, bool cuCutii = false)
		{
			lock (Poarta)
			{
				nint p = FPDF_LoadPage(this.Maner, index);
				if (p == nint.Zero)
				{
					return TextPagina.Gol;
				}
				nint tp = nint.Zero;
				try
				{
					tp = FPDFText_LoadPage(p);
					if (tp == nint.Zero)
					{
						return TextPagina.Gol;
					}
					// A negative character count is treated as an empty page.
					int n = Math.Max(0, FPDFText_CountChars(tp));
					var sb = new char[n];
					var casete = cuCutii ? new System.Windows.Rect[n] : Array.Empty<System.Windows.Rect>();
					for (int i = 0; i < n; i++)
					{
						uint cod = FPDFText_GetUnicode(tp, i);
						// Each PDFium character fills exactly one string slot. Code points above
						// the BMP therefore become U+FFFD instead of surrogate pairs, so string
						// index i always matches box i.
						sb[i] = cod is > 0 and <= 0xFFFF ? (char)cod : '\uFFFD'; // în afara BMP sau lipsă — caracter de înlocuire
						// A character whose box cannot be read keeps a default empty Rect in its
						// slot.
						if (cuCutii && FPDFText_GetLooseCharBox(tp, i, out FS_RECTF caseta) != 0)
						{
							// coordonate PDF (origine jos-stânga)
							casete[i] = Rect(caseta.Left, caseta.Top, caseta.Right, caseta.Bottom);
						}
					}
					return new TextPagina(new string(sb), casete);
				}
				finally
				{
					if (tp != nint.Zero)
					{
						FPDFText_ClosePage(tp);
					}
					FPDF_ClosePage(p);
				}
			}
		}

		/// Dreptunghiurile text pentru intervale de caractere (offset, lungime) din textul paginii — o listă per interval, în ordine.
		/// Pagina de text se încarcă o singură dată pentru toate intervalele.
		public List<List<System.Windows.Rect>> DreptunghiuriText(int index, IReadOnlyList<(int offset, int lungime)> intervale)
		{
			var rezultat = new List<List<System.Windows.Rect>>(intervale.Count);
			lock (Poarta)
			{
				nint p = FPDF_LoadPage(this.Maner, index);
				if (p == nint.Zero)
				{
					// One empty list is returned per interval, so the result always has the same
					// count and order as the input.
					return intervale.Select(_ => new List<System.Windows.Rect>()).ToList();
				}
				nint tp = nint.Zero;
				try
				{
					tp = FPDFText_LoadPage(p);
					foreach (var (offset, lungime) in intervale)
					{
						var dreptunghiuri = new List<System.Windows.Rect>();
						// If the text page fails to load, every interval gets an empty list.
						int cnt = tp == nint.Zero ? 0 : FPDFText_CountRects(tp, offset, lungime);
						for (int j = 0; j < cnt; j++)
						{
							if (FPDFText_GetRect(tp, j, out double l, out double t, out double r, out double top) != 0)
							{
								// coordonate PDF (origine jos-stânga)
								dreptunghiuri.Add(Rect(l, t, r, top));
							}
						}
						rezultat.Add(dreptunghiuri);
					}
					return rezultat;
				}
				finally
				{
					if (tp != nint.Zero)
					{
						FPDFText_ClosePage(tp);
					}
					FPDF_ClosePage(p);
				}
			}
		}

		/// Link-urile paginii: dreptunghiul clicabil (puncte logice PDF, origine jos-stânga) şi destinaţia — indexul paginii (link intern, prin dest sau acţiune GoTo) sau URI; plus adresele web recunoscute în textul paginii.
		public List<LinkPagina> Linkuri(int index)
		{
			var lista = new List<LinkPagina>();
			lock (Poarta)
			{
				var doc = this.Maner;
				nint p = FPDF_LoadPage(doc, index);
				if (p == nint.Zero)
				{
					return lista;
				}
				nint tp = nint.Zero;
				try
				{
					int pozitie = 0;
					// pozitie is advanced by PDFium between calls. Links with no readable
					// rectangle are skipped.
					while (FPDFLink_Enumerate(p, ref pozitie, out nint link) != 0)
					{
						if (link == nint.Zero || FPDFLink_GetAnnotRect(link, out FS_RECTF r) == 0)
						{
							continue;
						}
						nint dest = FPDFLink_GetDest(doc, link);
						string uri = null;
						// A direct destination takes priority. The action is only consulted when
						// there is none.
						if (dest == nint.Zero)
						{
							nint act = FPDFLink_GetAction(link);
							if (act != nint.Zero)
							{
								uint tipAct = FPDFAction_GetType(act);
								if (tipAct == 1 /*PDFACTION_GOTO*/)
								{
									dest = FPDFAction_GetDest(doc, act);
								}
								else if (tipAct == 3 /*PDFACTION_URI*/)
								{
									uri = UriAct(doc, act);
								}
							}
						}
						// -1 marks a link with no resolvable page. Such a link is kept only if it
						// has a non-blank URI.
						int dp = dest == nint.Zero ? -1 : FPDFDest_GetDestPageIndex(doc, dest);
						if (dp >= 0 || !string.IsNullOrWhiteSpace(uri))
						{
							lista.Add(new LinkPagina(Rect(r.Left, r.Top, r.Right, r.Bottom), dp >= 0 ? dp : null, uri));
						}
					}
					// adresele web recunoscute în textul paginii
					tp = FPDFText_LoadPage(p);
					if (tp != nint.Zero)
					{
						nint web = FPDFLink_LoadWebLinks(tp);
						if (web != nint.Zero)
						{
							try
							{
								int numarLinkuri = FPDFLink_CountWebLinks(web);
								for (int i = 0; i < numarLinkuri; i++)
								{
									// lungimeUrl counts UTF-16 units including the terminator, so 1 or
									// less means an empty URL.
									int lungimeUrl = FPDFLink_GetURL(web, i, null, 0);
									if (lungimeUrl <= 1)
									{
										continue;
									}
									var tampon = new ushort[lungimeUrl];
									FPDFLink_GetURL(web, i, tampon, lungimeUrl);
									var s = new string(tampon.Take(lungimeUrl - 1).Select(c => (char)c).ToArray()); // lungimeUrl include terminatorul final
									int nr = FPDFLink_CountRects(web, i);
									for (int j = 0; j < nr; j++)
									{
										if (FPDFLink_GetRect(web, i, j, out double l, out double t, out double rr, out double b) != 0)
										{
											lista.Add(new LinkPagina(Rect(l, t, rr, b), null, s)); // un URL rupt pe mai multe rânduri are mai multe dreptunghiuri
										}
									}
								}
							}
							finally
							{
								FPDFLink_CloseWebLinks(web);
							}
						}
					}
				}
				finally
				{
					if (tp != nint.Zero)
					{
						FPDFText_ClosePage(tp);
					}
					FPDF_ClosePage(p);
				}
			}
			return lista;
		}

		/// URI-ul dintr-o acţiune /URI; null dacă lipseşte.
		private static string UriAct(nint document, nint actiune)
		{
			// len includes the terminating byte.
			var len = FPDFAction_GetURIPath(document, actiune, null, 0);
			if (len <= 1)
			{
				return null; // doar terminatorul
			}
			var octeti = new byte[(int)len];
			FPDFAction_GetURIPath(document, actiune, octeti, len);
			// Latin-1 maps each byte to exactly one char, so the raw URI bytes are kept one to
			// one.
			return Encoding.Latin1.GetString(octeti, 0, (int)len - 1); // terminatorul final exclus — latin-1: octeţii bruţi
		}

		/// Semnele de carte ale documentului, ca arbore: titlu, pagina destinaţie (dacă există) şi copiii.
		public List<SemnDeCarte> SemneDeCarte()
		{
			lock (Poarta)
			{
				// The visited set is shared across the whole recursion, so it catches cycles
				// between branches as well as within one.
				var stare = new ContextParcurgere { vazute = new HashSet<nint>() };
				return FaCopii(nint.Zero, 0, ref stare);
			}
		}

		/// Titlul unui semn de carte (UTF-16LE, cu terminator).
		private static string Sir(nint semn)
		{
			var len = FPDFBookmark_GetTitle(semn, null, 0);
			if (len <= 2)
			{
				return baa.cal.v();
			}
			var octeti = new byte[(int)len];
			FPDFBookmark_GetTitle(semn, octeti, len);
			return Encoding.Unicode.GetString(octeti, 0, (int)len - 2);
		}

		/// Aplatizează câmpurile şi adnotările în conţinutul paginilor, pentru tipărire (FLAT_PRINT).
		public void AplatizeazaPentruTiparire()
		{
			lock (Poarta)
			{
				// Pages that fail to load are skipped without an error, and the remaining pages
				// are still flattened.
				var n = FPDF_GetPageCount(this.Maner);
				for (int i = 0; i < n; i++)
				{
					nint p = FPDF_LoadPage(this.Maner, i);
					if (p != nint.Zero)
					{
						FPDFPage_Flatten(p, 1 /*FLAT_PRINT*/);
						FPDF_ClosePage(p);
					}
				}
			}
		}

		/// Desenează pagina într-un HDC (metafişier, imprimantă).
		public bool DeseneazaPeContext(int index, nint hdc, int x, int y, int latime, int inaltime)
		{
			lock (Poarta)
			{
				nint p = FPDF_LoadPage(this.Maner, index);
				if (p == nint.Zero)
				{
					return false;
				}
				try
				{
					// 0x801 draws annotations with print appearance. The result is true only when
					// PDFium reports success.
					return FPDF_RenderPage(hdc, p, x, y, latime, inaltime, 0, 0x801 /*FPDF_ANNOT | FPDF_PRINTING*/) != 0;
				}
				finally
				{
					FPDF_ClosePage(p);
				}
			}
		}

		/// Dreptunghi PDF (colțuri în orice ordine) → Rect normalizat.
		private static System.Windows.Rect Rect(double x1, double y1, double x2, double y2)
		{
			// Corners may arrive in any order, for example top above bottom in PDF space. Min/max
			// gives a Rect with non-negative size.
			return new System.Windows.Rect(new System.Windows.Point(Math.Min(x1, x2), Math.Min(y1, y2)),
				new System.Windows.Point(Math.Max(x1, x2), Math.Max(y1, y2)));
		}

		/// Randează pagina la latimePx lățime; înălțimea derivă din raportul formatului paginii.
		public System.Windows.Media.Imaging.BitmapSource RandeazaLaLatime(int index, int latimePx)
		{
			var marime = MarimePagina(index);
			// Height follows the page aspect ratio: a 595×842 pt page at 1000 px wide gives 1415
			// px. Math.Max keeps at least 1 px for very wide pages.
			int inaltimePx = Math.Max(1, (int)((latimePx * marime.Height) / marime.Width));
			return Randeaza(index, latimePx, inaltimePx);
		}

		/// Salvează documentul (cu modificările aplicate) ca copie şi întoarce bytes-urile; flaguri implicite: 2 (FPDF_NO_INCREMENTAL).
		public byte[] Salveaza(uint flaguri = 2)
		{
			lock (Poarta)
			{
				var sink = new CaptorFisier();
				sink.iesire = new MemoryStream();
				try
				{
					sink.tampon = new byte[65536];
					sink.esec = false;
					var scriitor = new PdfiumFileWriter(sink.Scrie);
					var pdfFileWrite = new FPDF_FILEWRITE
					{
						Version = 1,
						WriteBlock = Marshal.GetFunctionPointerForDelegate(scriitor),
					};
					// Passing 2 as flags writes a full copy rather than an incremental update.
					int okClient = FPDF_SaveAsCopy(this.Maner, ref pdfFileWrite, flaguri);
					// The delegate must stay reachable until FPDF_SaveAsCopy returns. Otherwise
					// the GC could collect it while native code still calls the function pointer.
					GC.KeepAlive(scriitor);
					// An exception inside the callback only sets esec, so failure is checked both
					// here and through the return code.
					if (okClient == 0 || sink.esec)
					{
						throw new InvalidOperationException(baa.cal.afm());
					}
					return sink.iesire.ToArray();
				}
				finally
				{
					sink.iesire?.Dispose();
				}
			}
		}

		/// Eliberează subsistemul de formulare (înainte de document), documentul şi tampoanele nemanaged.
		public void Dispose()
		{
			lock (Poarta)
			{
				// The form environment is exited before the document is closed. The source buffer
				// is freed last because PDFium may read from it until the document closes.
				if (this._form != nint.Zero)
				{
					FPDFDOC_ExitFormFillEnvironment(this._form);
					// Each handle is zeroed after release, so repeated Dispose calls do nothing,
					// and Maner throws afterwards.
					this._form = nint.Zero;
				}
				if (this._document != nint.Zero)
				{
					FPDF_CloseDocument(this._document);
					this._document = nint.Zero;
				}
				if (this._formInfo != nint.Zero)
				{
					Marshal.FreeHGlobal(this._formInfo);
					this._formInfo = nint.Zero;
				}
				if (this._buffer != nint.Zero)
				{
					Marshal.FreeHGlobal(this._buffer);
					this._buffer = nint.Zero;
				}
			}
		}

		/// Copiii unui semn de carte (zero = rădăcina); adâncime şi număr limitate, cu protecţie la cicluri.
		private List<SemnDeCarte> FaCopii(nint parinte, int adancime, ref ContextParcurgere context)
		{
			var copii = new List<SemnDeCarte>();
			// The depth is capped at 32 levels, so deeply nested outlines cannot exhaust the
			// stack.
			if (adancime > 32)
			{
				return copii;
			}
			for (nint semn = FPDFBookmark_GetFirstChild(this.Maner, parinte); semn != nint.Zero; semn = FPDFBookmark_GetNextSibling(this.Maner, semn))
			{
				// Traversal stops at the first handle already seen, which breaks cycles, or once
				// 20000 bookmarks have been visited. Later siblings in that list are dropped.
				if (!context.vazute.Add(semn) || context.vazute.Count >= 20000)
				{
					break;
				}
				nint dest = FPDFBookmark_GetDest(this.Maner, semn);
				if (dest == nint.Zero)
				{
					// fără destinaţie directă: destinaţia acţiunii GoTo
					var actiune = FPDFBookmark_GetAction(semn);
					if (actiune != nint.Zero && FPDFAction_GetType(actiune) == 1 /*PDFACTION_GOTO*/)
					{
						dest = FPDFAction_GetDest(this.Maner, actiune);
					}
				}
				int pagina = dest == nint.Zero ? -1 : FPDFDest_GetDestPageIndex(this.Maner, dest);
				copii.Add(new SemnDeCarte(Sir(semn), pagina < 0 ? null : pagina, FaCopii(semn, adancime + 1, ref context)));
			}
			return copii;
		}

		private struct ContextParcurgere
		{
			public HashSet<nint> vazute;
		}

		/// Destinaţia scrierii pentru FPDF_SaveAsCopy — tamponul, ieşirea şi starea de eroare trăiesc pe durata apelului nativ.
		private sealed class CaptorFisier
		{
			public byte[] tampon;
			public MemoryStream iesire;
			public bool esec;

			/// <summary>
			/// PDFium calls this from native code, so exceptions must not escape. It returns 1 for
			/// success and 0 for failure.
			/// </summary>
			public int Scrie(nint client, nint date, uint marime)
			{
				try
				{
					int len = (int)marime;
					int i = 0;
					while (len > 0)
					{
						// Data is copied through the fixed 64 KB buffer in chunks. A 150000-byte
						// block takes three passes: 65536, 65536, 18928.
						int n = Math.Min(len, tampon.Length);
						Marshal.Copy(date + i, tampon, 0, n);
						iesire.Write(tampon, 0, n);
						i += n;
						len -= n;
					}
					return 1;
				}
				catch
				{
					esec = true;
					return 0;
				}
			}
		}
	}
}
