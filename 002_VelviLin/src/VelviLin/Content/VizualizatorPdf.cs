using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;using System.Windows.Media;
using System.Windows.Media.Imaging;using System.Windows.Media.Effects;using System.Windows.Threading;
using VelviLin.Core;
using VelviLin.Core.PdfEditor;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.Core.PdfEditor.Motor;using System.Windows.Shapes;
using VelviLin.Helpers;
using System.Collections.Generic; using System.Linq; using System.Threading.Tasks;using System.Diagnostics;
using StratAdnotari = A.PdfPageVisual;

namespace VelviLin.Content;public sealed class VizualizatorPdf:UserControl
{public event Action<PdfCommand>? AdnotariSchimbate; public event Action? SelectieAdnotariSchimbata; public event Action? UneltaFolosita;
public event Action? PaginaCurentaSchimbata; public event Action? ZoomSchimbat; public event Action<PdfPageItem>? CerereEditare;

static readonly Pen CreionSelectie=Ingheata(new Pen(new SolidColorBrush(Color.FromRgb(30,144,255)),1){DashStyle=new DashStyle(new[]{4d,3d},0)});
static readonly Pen CreionManer=Ingheata(new Pen(new SolidColorBrush(Color.FromRgb(30,144,255)),1));
static readonly Pen CreionZona=Ingheata(new Pen(new SolidColorBrush(Color.FromRgb(30,144,255)),1){DashStyle=DashStyles.Dash});
static readonly Brush FundalCampGol=Ingheata(new SolidColorBrush(Color.FromArgb(48,30,144,255)));
static readonly Brush FundalVizualizator=Ingheata(new SolidColorBrush(Color.FromRgb(82,86,89)));
static readonly Brush CuloareRezultat=Ingheata(new SolidColorBrush(Color.FromArgb(112,255,224,0)));
static readonly Brush CuloareRezultatCurent=Ingheata(new SolidColorBrush(Color.FromArgb(144,255,128,0)));
static readonly Brush CuloareSelectie=Ingheata(new SolidColorBrush(Color.FromArgb(96,51,153,255)));
/// <summary>Peste atâția pixeli, pagina se randează redusă și zona vizibilă se completează cu o dală la rezoluție plină.</summary>
const double PixeliMaximiPagina=1.2e7;

readonly List<(PdfPageItem Pagina,Adnotare Adnotare)>_selectie=[];
private UneltaAdnotare _unealta;
Adnotare? _sablon;
Gest _gest;
Vedere? _vedereGest;
Point _startPdf,_curentPdf,_startLocal,_ultimLocal;
bool _aMiscat;
List<Point>? _puncte;
List<(PdfPageItem Pagina,Adnotare Adnotare,Adnotare Initiala)>? _initiale;
int _maner=-1;
TextBox? _editor;
Popup? _popupNotita;
Adnotare? _adnotareEditata;
Adnotare? _inainteEditare;
PdfPageItem? _paginaEditata;
bool _adnotareNoua;
bool _schimbaUnealta;
Action<ZonaSemnaturii?>? _laZonaSemnaturii;
UneltaAdnotare _uneltaInainteDeSemnare;
List<(PdfPageItem Pagina,Rect Locatie,int Cheie)>_campuriGoale=new();
(PdfPageItem Pagina,Rect Locatie,int Cheie)? _campApasat;

readonly ScrollViewer _scroll;
readonly Canvas _suprafata;
readonly DispatcherTimer _temporizatorDale;
PdfEditorViewModel? _vm;
AsezarePagini? _asezare;
List<PdfPageItem>_pagini=new();
readonly Dictionary<PdfPageItem,Vedere>_vizibile=new();
double _zoom=1;
ModZoom _mod=ModZoom.Latime;
int _paginaCurenta=-1;
readonly object _lacatCoada=new();
readonly List<CerereRandare>_coada=new();
bool _lucreaza;
IReadOnlyList<(PdfPageItem Pagina,int Start,int Lungime)>_rezultate=Array.Empty<(PdfPageItem,int,int)>();
int _rezultatCurent=-1;
PdfPageItem? _selPagina;
int _selAncora=-1,_selCapat=-1;
TragMod _tragere;
Point _startTragere;
Vector _offsetStart;
LinkPagina? _linkApasat;
Vedere? _vedereApasata;

public StilAdnotare Stil{get;set;}=new StilAdnotare();

public VizualizatorPdf()
{_suprafata=new Canvas();
_scroll=new ScrollViewer{HorizontalScrollBarVisibility=ScrollBarVisibility.Auto,VerticalScrollBarVisibility=ScrollBarVisibility.Auto,Background=FundalVizualizator,Content=_suprafata,Focusable=true};
Content=_scroll;
_scroll.ScrollChanged+=Scroll_Schimbat;
_scroll.PreviewMouseWheel+=Scroll_Rotita;
_temporizatorDale=new DispatcherTimer(DispatcherPriority.Background){Interval=TimeSpan.FromMilliseconds(120)};
_temporizatorDale.Tick+=TemporizatorDale_Tick;
ContextMenu=CreeazaMeniuContextual();}

static Pen Ingheata(Pen creion){creion.Freeze();return creion;}
static Brush Ingheata(Brush pensula){pensula.Freeze();return pensula;}
static Brush Pensula(Color culoare){var pensula=new SolidColorBrush(culoare);pensula.Freeze();return pensula;}

public IReadOnlyList<(PdfPageItem Pagina,Adnotare Adnotare)>SelectieAdnotari=>_selectie;
public bool EditeazaText=>_editor is not null;
public int PaginaCurenta=>_paginaCurenta;
/// <summary>
/// A page counts as fully rendered only when every visible view shows a bitmap exactly as wide as
/// its last requested render. The thumbnail does not count.
/// </summary>
internal bool RandareaCompleta=>_vizibile.Count>0&&_vizibile.Values.All(v=>v.Imagine.Source is BitmapSource b&&b.PixelWidth==v.MarimeRandata.Item1);
internal int Dale=>_vizibile.Values.Count(v=>v.RegiuneDala.HasValue);
public double Zoom=>_zoom;
public ModZoom ModZoom=>_mod;
public bool AreSelectie=>_selPagina!=null&&_selAncora>=0;
internal TextBox? EditorPentruTest=>_editor;

public UneltaAdnotare Unealta{get=>_unealta;
// The flag stops an editor closed by a tool change from raising UneltaFolosita. It is cleared in
// finally, so the flag never stays set.
set{_schimbaUnealta=true;try{InchideEditorul(salveaza:true);}finally{_schimbaUnealta=false;}
if(value!=UneltaAdnotare.Plasare)_sablon=null;
// Leaving signing mode drops the callback without invoking it. Callers that need a null report use
// AnuleazaZonaSemnaturii.
if(value!=UneltaAdnotare.ZonaSemnatura){_laZonaSemnaturii=null;_campuriGoale=new();}
_unealta=value;_gest=Gest.Nimic;
if(value==UneltaAdnotare.Niciuna&&_selectie.Count>0)SelecteazaAdnotari(Array.Empty<(PdfPageItem,Adnotare)>());
foreach(var vedere in _vizibile.Values)vedere.Adnotari.InvalidateVisual();}}

/// <summary>
/// Intră în modul „zonă de semnat": următorul dreptunghi desenat (sau click pe un câmp de semnătură, cu cheie)
/// e raportat prin <paramref name="rezultat"/> — null dacă modul e anulat.
/// </summary>
public void CereZonaSemnaturii(IEnumerable<(PdfPageItem Pagina,Rect Locatie,int Cheie)>campuriGoale,Action<ZonaSemnaturii?>rezultat)
{_uneltaInainteDeSemnare=_unealta==UneltaAdnotare.ZonaSemnatura?UneltaAdnotare.Niciuna:_unealta;
// The tool is set first. Only then are the fields and callback assigned, since the setter resets
// them for other tools.
Unealta=UneltaAdnotare.ZonaSemnatura;_campuriGoale=campuriGoale.ToList();_laZonaSemnaturii=rezultat;
foreach(var vedere in _vizibile.Values)vedere.Adnotari.InvalidateVisual();}

/// <summary>Anulează eventualul mod „zonă de semnat".</summary>
public void AnuleazaZonaSemnaturii()=>ARaportezZonaSemnaturii(null);

void ARaportezZonaSemnaturii(ZonaSemnaturii?zona)
{var rezultat=_laZonaSemnaturii;_laZonaSemnaturii=null;
Unealta=_uneltaInainteDeSemnare;
rezultat?.Invoke(zona);}

(PdfPageItem Pagina,Rect Locatie,int Cheie)?CampulGolLa(VizualizatorPdf.Vedere vedere,Point pdf)
{return _campuriGoale.Where(c=>c.Pagina==vedere.Pagina&&c.Locatie.Contains(pdf)).Cast<(PdfPageItem,Rect,int)?>().FirstOrDefault();}

/// <summary>Intră direct în modul „plasează" pentru un șablon (semnare, stampilă, casetă cu text prestabilit).</summary>
public void PregatestePlasarea(Adnotare sablon){Unealta=UneltaAdnotare.Plasare;_sablon=sablon;}

// ====================================================================================
// Coordonate: cadrul local al paginii (ca la râsterul randării — origine sus-stânga, vizual).
// ====================================================================================
Matrix LocalLaEcran(Vedere vedere)
{if(_vm?.Geometrie(vedere.Pagina)is not GeometriePagina g)return Matrix.Identity;
return DesenatorAdnotari.PdfLaLocal(g,vedere.Interior);}

/// <summary>Factorul de scalare al transformării (≈ zoom-ul efectiv al vizualizării).</summary>
static double Scara(Matrix m)=>Math.Sqrt(Math.Abs(m.Determinant));

/// <summary>Inversul scării vizualizării: o toleranță din ecran, adusă în unități PDF.</summary>
double FactorZoom(Vedere vedere)=>1d/Math.Max(1e-6,Scara(LocalLaEcran(vedere)));

/// <summary>Unghiul pagină-PDF-ului față de grila cadrului ei, normalizat — de la el pleacă unghiul adnotărilor noi.</summary>
int RotatiaRandariiFataDeGrila(Vedere vedere)
{if(_vm?.Geometrie(vedere.Pagina)is not GeometriePagina g)return 0;
// Adding the page rotation may go past 360, so the result is taken modulo 360.
return(DesenatorAdnotari.RotatiaRandarii(g)+vedere.Pagina.Rotation)%360;}

/// <summary>
/// All four corners are transformed, so the result still bounds the box under rotation.
/// </summary>
static Rect AduceInCadru(Matrix m,Rect r)
{var rezultat=new Rect(m.Transform(r.TopLeft),m.Transform(r.BottomRight));
rezultat.Union(m.Transform(r.TopRight));rezultat.Union(m.Transform(r.BottomLeft));return rezultat;}

/// <summary>Cutia în PDF a unei zone locale a cadrului randat (sau <see cref="Rect.Empty"/> dacă nu se poate inversa).</summary>
static Rect LocalPdf(Matrix m,Rect local)
{var invers=m;if(!invers.HasInverse)return Rect.Empty;invers.Invert();return AduceInCadru(invers,local);}

/// <summary>Adnotarea (cea mai de sus) sub cursor; <c>null</c> dacă nu e niciuna.</summary>
Adnotare?AdnotareLa(Vedere vedere,Point pdf)
{double toleranta=4.0*FactorZoom(vedere);
// Later annotations are drawn on top, so the search runs from the end. The hit tolerance is 4
// screen px.
for(int i=vedere.Pagina.Adnotari.Count-1;i>=0;i--)if(vedere.Pagina.Adnotari[i].Atinge(pdf,toleranta))return vedere.Pagina.Adnotari[i];
return null;}

/// <summary>
/// Reperele unei adnotări: pentru dreptunghiuri — colțurile și mijloacele laturilor (indexul maner se mapează direct pe ele);
/// pentru linii / săgeți — capetele traseului (<c>0</c> / <c>1</c>).
/// </summary>
static List<Point>PuncteManer(Adnotare a,Matrix laEcran)
{if(a.EsteLinie&&a.Trasee.Count>0&&a.Trasee[0].Length==2)return[laEcran.Transform(a.Trasee[0][0]),laEcran.Transform(a.Trasee[0][1])];
if(!a.SeRedimensioneaza)return[];
var r=AduceInCadru(laEcran,a.Dreptunghi);
double mx=r.X+r.Width/2,my=r.Y+r.Height/2;
return[r.TopLeft,new(mx,r.Top),r.TopRight,new(r.Right,my),r.BottomRight,new(mx,r.Bottom),r.BottomLeft,new(r.Left,my)];}

/// <summary>Indicele manerului selectat sub cursor (≤ 6 px); <c>-1</c> dacă nu e niciunul.</summary>
int ManerSub(Vedere vedere,Point ecran)
{if(_selectie.Count!=1||_selectie[0].Pagina!=vedere.Pagina)return-1;
var puncte=PuncteManer(_selectie[0].Adnotare,LocalLaEcran(vedere));
// A handle is hit within 6 px on either axis.
for(int i=0;i<puncte.Count;i++)if(Math.Abs(puncte[i].X-ecran.X)<=6&&Math.Abs(puncte[i].Y-ecran.Y)<=6)return i;
return-1;}

// ====================================================================================
// Selecția adnotărilor. Adnotările n-au evenimente de mouse proprii — interpretarea lor aparține vizualizatorului.
// ====================================================================================

public void SelecteazaAdnotari(IEnumerable<(PdfPageItem Pagina,Adnotare Adnotare)>noi)
{var lista=noi.ToList();
// Pages of both the old and the new selection are repainted, so outlines disappear from pages that
// lose their selection.
var de=_selectie.Select(x=>x.Pagina).Concat(lista.Select(x=>x.Pagina)).Distinct().ToList();
_selectie.Clear();_selectie.AddRange(lista);
foreach(var p in de)if(_vizibile.TryGetValue(p,out var v))v.Adnotari.InvalidateVisual();
SelectieAdnotariSchimbata?.Invoke();}

bool EstePeListaUnora(Adnotare a)=>_selectie.Any(s=>s.Adnotare==a);

void EliminaSelectiileMoarte()
{int nr=_selectie.Count;_selectie.RemoveAll(s=>!_vm!.Pages.Contains(s.Pagina)||!s.Pagina.Adnotari.Contains(s.Adnotare));
if(_selectie.Count!=nr)SelectieAdnotariSchimbata?.Invoke();}

/// <summary>După o undo/redo: scoate din selecție adnotările care au dispărut și redesenează tot vizibilul.</summary>
public void ReimprospateazaAdnotarile()
{if(_vm==null)return;
EliminaSelectiileMoarte();
foreach(var v in _vizibile.Values)v.Adnotari.InvalidateVisual();}

/// <summary>Merge la adnotare și o ține în selecție (căutarea / salturile din panoul de adnotări).</summary>
public void ArataAdnotarea(PdfPageItem pagina,Adnotare?adnotare,Rect?dreptunghiPdf=null)
{if(_vm==null)return;
int index=_pagini.IndexOf(pagina);if(index<0)return;
var cutie=adnotare?.Dreptunghi??dreptunghiPdf;
if(cutie is{IsEmpty:false}c&&_vm.Geometrie(pagina)is GeometriePagina g)
{var cadru=g.InFractie(c);
MergiLaPunct(index,new Point(cadru.X+cadru.Width/2,cadru.Y+cadru.Height/2));}
else MergiLaPagina(index);
if(adnotare!=null&&_unealta!=UneltaAdnotare.Niciuna)SelecteazaAdnotari(new[]{(pagina,adnotare)});}

// ====================================================================================
// Editarea adnotărilor — TOATE prin comenzile de undo/redo ale documentului.
// ====================================================================================

/// <summary>Execută o comandă a documentului și redesenează paginile atinse.</summary>
void ExecutaComanda(PdfCommand comanda)
{if(_vm==null)return;
_vm.CommandManager.Execute(comanda);
foreach(var p in comanda.PaginiDesenate)
if(_vizibile.TryGetValue(p,out var v))v.Adnotari.InvalidateVisual();
AdnotariSchimbate?.Invoke(comanda);}

Adnotare AdnotareNoua(TipAdnotare tip,Vedere vedere)
{var a=new Adnotare{Tip=tip,Rotatie=RotatiaRandariiFataDeGrila(vedere),Autor=Environment.UserName,Creata=DateTime.Now,Modificata=DateTime.Now};
Stil.Aplica(a);
return a;}

void ExecutaAdaugare(PdfPageItem pagina,Adnotare adnotare,bool selecteaza)
{ExecutaComanda(new AdaugaAdnotareCommand(pagina,adnotare));
if(selecteaza)SelecteazaAdnotari(new[]{(pagina,adnotare)});}

/// <summary>Șterge adnotările selectate — printr-o comandă de ștergere (un singur undo pentru toate).</summary>
public void StergeAdnotarileSelectate()
{if(_selectie.Count==0)return;
var lista=_selectie.ToList();
// The selection is cleared before deleting, so observers never see deleted annotations as
// selected.
SelecteazaAdnotari(Array.Empty<(PdfPageItem,Adnotare)>());
ExecutaComanda(new StergeAdnotariCommand(lista));}

/// <summary>Aplică o modificare proprietății adnotării celor selectate — un singur pas de undo pentru toate.</summary>
public void ModificaSelectia(Func<Adnotare,bool>schimbare)
{var comenzi=new List<PdfCommand>();
foreach(var (pagina,a) in _selectie)
{var inainte=a.Cloneaza(false);
if(!schimbare(a))continue;
a.Modificata=DateTime.Now;
if(a.Tip==TipAdnotare.CasetaText)IncadreazaCaseta(a);
comenzi.Add(new ModificaAdnotareCommand(pagina,a,inainte,a));}
// Several changes are grouped into one composite command, so one undo reverts them all.
if(comenzi.Count>0)ExecutaComanda(comenzi.Count==1?comenzi[0]:new ComandaCompusa(comenzi.ToArray()));}

/// <summary>
/// Deplasează adnotările selectate cu un deplasament din ecran (săgeți); nu atinge marcajele de text sau
/// adnotările aflate pe pagini care nu sunt afișate.
/// </summary>
public void MutaSelectia(double dx,double dy)
{var comenzi=new List<PdfCommand>();
foreach(var (pagina,a) in _selectie)
{if(a.EsteMarcaj||!_vizibile.TryGetValue(pagina,out var vedere))continue;
var laEcran=LocalLaEcran(vedere);if(!laEcran.HasInverse)continue;
laEcran.Invert();
var ecran=new Vector(dx,dy);
// deplasarea din ecran e un vector relativ: rotim-o în sens invers față de adnotare, apoi o aducem în spațiul ei local
var vector=Matrix.Identity;vector.Rotate(-pagina.Rotation);
var deplasare=laEcran.Transform(vector.Transform(ecran));
var inainte=a.Cloneaza(false); // COPIE — nu o referință: `Muta` modifică chiar obiectul ăsta
a.Muta(deplasare);
comenzi.Add(new ModificaAdnotareCommand(pagina,a,inainte,a));}
if(comenzi.Count>0)ExecutaComanda(comenzi.Count==1?comenzi[0]:new ComandaCompusa(comenzi.ToArray()));}

/// <summary>
/// Comanda instrumentului „Plasează" (din tastatură): un șablon (semnare, stampilă, casetă) se pune în mijlocul
/// paginii curente, la dimensiunea lui proprie — fără să aștepte un click în spațiul randat.
/// </summary>
public void PuneInMijloculPaginii(Adnotare sablon)
{if(_vm==null||_paginaCurenta<0||_paginaCurenta>=_pagini.Count)return;
var pagina=_pagini[_paginaCurenta];
if(!_vizibile.TryGetValue(pagina,out var vedere)||_vm.Geometrie(pagina)is not GeometriePagina g)return;
var unde=g.DinFractie(0.5,0.5);
var adnotare=SablonPentru(sablon,vedere,unde,null);
ExecutaAdaugare(pagina,adnotare,selecteaza:true);}

/// <summary>Gesturile uneltelor de adnotare, pornite din evenimentele de mouse ale vederii.</summary>
bool ApasaAdnotare(Vedere vedere,MouseButtonEventArgs e)
=>ApasaInVedere(vedere,e.GetPosition(vedere.Continut),e.ClickCount,(Keyboard.Modifiers&(ModifierKeys.Shift|ModifierKeys.Control))!=0);

void MiscaAdnotare(Vedere vedere,MouseEventArgs e)
=>MiscaInVedere(vedere,e.GetPosition(vedere.Continut));

void EliberaAdnotare(Vedere vedere,MouseButtonEventArgs e)
=>EliberaInVedere(vedere);

/// <summary>Punctul din spațiul PDF al unui punct local, prin fracțiile lățimii/înălțimii randate ale paginii.</summary>
Point?PunctPdf(Vedere vedere,Point local)
{if(_vm?.Geometrie(vedere.Pagina)is not GeometriePagina g||vedere.Interior.Width<=0)return null;
// A zero-width view has no usable fractions, so it returns null instead of dividing by zero.
return g.DinFractie(local.X/vedere.Interior.Width,local.Y/vedere.Interior.Height);}

/// <summary>Punctul din spațiul PDF de sub cursor.</summary>
Point?PunctPdfMouse(Vedere vedere,MouseEventArgs e)
{if(_vm?.Geometrie(vedere.Pagina)is not GeometriePagina g)return null;
var local=e.GetPosition(vedere.Continut);
return g.DinFractie(local.X/vedere.Interior.Width,local.Y/vedere.Interior.Height);}

bool ApasaInVedere(Vedere vedere,Point local,int clickuri,bool adauga)
{if(_vm==null||PunctPdf(vedere,local)is not Point pdf)return false;
_vedereGest=vedere;
_startPdf=_curentPdf=pdf;
_startLocal=_ultimLocal=local;
_aMiscat=false;
switch(_unealta)
{case UneltaAdnotare.Selectare:
{int maner=ManerSub(vedere,local);
if(maner>=0)
{var (pagina,adnotare)=_selectie[0];
_initiale=[(pagina,adnotare,adnotare.Cloneaza(false))];
_maner=maner;_gest=Gest.Redimensionare;return true;}
var tinta=AdnotareLa(vedere,pdf);
if(tinta==null)return false;
if(adauga)
{var lista=_selectie.Where(x=>x.Pagina==vedere.Pagina).ToList();
if(EstePeListaUnora(tinta))lista.RemoveAll(x=>x.Adnotare==tinta);
else lista.Add((vedere.Pagina,tinta));
SelecteazaAdnotari(lista);return true;}
// Clicking an already selected item keeps a multi-selection on the same page, so the whole group
// can be dragged.
if(!EstePeListaUnora(tinta)||_selectie.Any(x=>x.Pagina!=vedere.Pagina))SelecteazaAdnotari(new[]{(vedere.Pagina,tinta)});
if(clickuri==2&&tinta.Tip is TipAdnotare.Notita or TipAdnotare.CasetaText or TipAdnotare.Stampila)
{DeschideEditorul(vedere,tinta,nou:false);return true;}
// Text markups follow the text and are never moved with the selection.
_initiale=_selectie.Where(x=>!x.Adnotare.EsteMarcaj).Select(x=>(x.Pagina,x.Adnotare,x.Adnotare.Cloneaza(false))).ToList();
_gest=_initiale.Count>0?Gest.Mutare:Gest.Nimic;
return true;}
case UneltaAdnotare.Text:
_gest=Gest.CasetaNoua;return true;
case UneltaAdnotare.Notita:
{var nota=AdnotareNoua(TipAdnotare.Notita,vedere);
nota.Culoare=Stil.Culoare;
const double latura=20;
var (axaX,axaY)=Adnotare.AxeCadru(nota.Rotatie);
// The note is a 20-unit square along the rotated frame axes, starting at the click point.
nota.Dreptunghi=new Rect(pdf,pdf+axaX*latura+axaY*latura);
DeschideEditorul(vedere,nota,nou:true);
return true;}
case UneltaAdnotare.Evidentiere:
case UneltaAdnotare.Subliniere:
case UneltaAdnotare.Taiere:
{int cuvant=CuvantLa(vedere.Pagina,pdf);
if(cuvant>=0)
{StergeSelectia();_selPagina=vedere.Pagina;_selAncora=_selCapat=cuvant;Refresh(vedere);
_gest=Gest.Marcaj;}
else _gest=Gest.MarcajZona;
return true;}
case UneltaAdnotare.Creion:
case UneltaAdnotare.Marker:
_puncte=[pdf];_gest=Gest.Desen;return true;
case UneltaAdnotare.Linie:
case UneltaAdnotare.Sageata:
case UneltaAdnotare.Dreptunghi:
case UneltaAdnotare.Elipsa:
case UneltaAdnotare.Acoperire:
_gest=Gest.Forma;return true;
case UneltaAdnotare.Plasare:
if(_sablon==null)return false;
_gest=Gest.Plasare;return true;
case UneltaAdnotare.ZonaSemnatura:
_campApasat=CampulGolLa(vedere,pdf);
_gest=Gest.ZonaSemnatura;return true;
default:
return false;}}

void MiscaInVedere(Vedere vedere,Point local)
{if(vedere!=_vedereGest||PunctPdf(vedere,local)is not Point pdf)return;
_curentPdf=pdf;
// Movement counts as a drag only after 3 px on screen. Shorter jitter leaves a click as a click.
if((local-_startLocal).Length>=3)_aMiscat=true;
switch(_gest)
{case Gest.Desen:
if((local-_ultimLocal).Length>=1.5){_puncte!.Add(pdf);_ultimLocal=local;}
break;
case Gest.Marcaj:
{int cuvant=CuvantLa(vedere.Pagina,pdf);
if(cuvant>=0&&cuvant!=_selCapat){_selCapat=cuvant;Refresh(vedere);}
return;}
case Gest.Mutare:
{if(!_aMiscat)return;
var deplasare=pdf-_startPdf;
// Every move restores the snapshot and then applies the total offset from the press point. Small
// steps never build up rounding error.
foreach(var (_,adnotare,initiala) in _initiale!){adnotare.CopiazaDin(initiala);adnotare.Muta(deplasare);}
break;}
case Gest.Redimensionare:
Redimensioneaza(vedere,local);
break;}
vedere.Adnotari.InvalidateVisual();}

void EliberaInVedere(Vedere vedere)
{var gest=_gest;_gest=Gest.Nimic;
var pagina=vedere.Pagina;
switch(gest)
{case Gest.Desen:
{var puncte=Simplifica(_puncte??new List<Point>(),0.4*FactorZoom(vedere));
_puncte=null;
if(puncte.Count!=0)
{var cerneala=AdnotareNoua(TipAdnotare.Cerneala,vedere);
cerneala.Trasee.Add(puncte.ToArray());
cerneala.RecalculeazaDreptunghiul();
ExecutaAdaugare(pagina,cerneala,selecteaza:false);}
break;}
case Gest.Forma:
if(_aMiscat&&FormaCurenta(vedere)is Adnotare forma)ExecutaAdaugare(pagina,forma,selecteaza:false);
break;
case Gest.Marcaj:
{int de=Math.Min(_selAncora,_selCapat),pana=Math.Max(_selAncora,_selCapat);
List<Rect>?zone=_vm?.SursaRandare(pagina)is{}sursa?sursa.Item1.DreptunghiuriText(sursa.Item2,new[]{(de,pana-de+1)}).FirstOrDefault():null;
StergeSelectia();
if(zone!=null&&zone.Count>0)AdaugaMarcaj(vedere,zone);
break;}
case Gest.MarcajZona:
if(_aMiscat)AdaugaMarcaj(vedere,new List<Rect>{new Rect(_startPdf,_curentPdf)});
break;
case Gest.CasetaNoua:
{var caseta=AdnotareNoua(TipAdnotare.CasetaText,vedere);
var (axaX,axaY)=Adnotare.AxeCadru(caseta.Rotatie);
Point origine;double latime;
if(_aMiscat)
{var zona=new Rect(_startPdf,_curentPdf);
// On a page turned 90° or 270°, the box's own width runs along the PDF height.
latime=caseta.Rotatie%180==0?zona.Width:zona.Height;
caseta.Dreptunghi=zona;
origine=caseta.CadruLaPdf().Transform(new Point(0,0));}
else{latime=200;origine=_startPdf;}
// A click without a drag gives a 200-unit-wide box. No box is ever narrower than 30 units. Its
// height follows the text.
latime=Math.Max(30,latime);
var marime=new Size(latime,AsezareText.InaltimeCaseta(caseta,latime));
caseta.Dreptunghi=new Rect(origine,origine+axaX*marime.Width+axaY*marime.Height);
DeschideEditorul(vedere,caseta,nou:true);
break;}
case Gest.Plasare:
if(_sablon!=null)
{Rect?zona=_aMiscat?new Rect(_startPdf,_curentPdf):null;
var adnotare=SablonPentru(_sablon,vedere,_startPdf,zona);
ExecutaAdaugare(pagina,adnotare,selecteaza:true);
_sablon=null;
UneltaFolosita?.Invoke();}
break;
case Gest.ZonaSemnatura:
{var camp=_campApasat;_campApasat=null;
var zona=new Rect(_startPdf,_curentPdf);
// A click without dragging on an empty signature field reports that field with its key. A drawn
// area must be at least 20×10 PDF units and has no key. Anything smaller reports nothing, and the
// mode stays active.
ZonaSemnaturii?rezultat=!_aMiscat&&camp is{}c?new ZonaSemnaturii(c.Pagina,c.Locatie,c.Cheie)
:_aMiscat&&zona.Width>=20&&zona.Height>=10?new ZonaSemnaturii(pagina,zona,null):null;
if(rezultat!=null)
{vedere.Adnotari.InvalidateVisual();_vedereGest=null;
ARaportezZonaSemnaturii(rezultat);return;}
break;}
case Gest.Mutare:
case Gest.Redimensionare:
{var initiale=_initiale??new();_initiale=null;
// A press without real movement restores the snapshots and records no undo step.
if(!_aMiscat)
{foreach(var (_,adnotare,initiala) in initiale)adnotare.CopiazaDin(initiala);}
else
{var comenzi=new List<PdfCommand>();
foreach(var (p,adnotare,initiala) in initiale)
{adnotare.Modificata=DateTime.Now;
comenzi.Add(new ModificaAdnotareCommand(p,adnotare,initiala,adnotare));}
if(comenzi.Count>0)ExecutaComanda(comenzi.Count==1?comenzi[0]:new ComandaCompusa(comenzi.ToArray()));}
break;}}
vedere.Adnotari.InvalidateVisual();
_vedereGest=null;}

void AdaugaMarcaj(Vedere vedere,List<Rect>zone)
{var tip=_unealta switch{UneltaAdnotare.Subliniere=>TipAdnotare.Subliniere,UneltaAdnotare.Taiere=>TipAdnotare.Taiere,_=>TipAdnotare.Evidentiere};
var marcaj=AdnotareNoua(tip,vedere);
marcaj.Zone=zone.Where(z=>z.Width>0&&z.Height>0).ToList();
if(marcaj.Zone.Count==0)return;
marcaj.RecalculeazaDreptunghiul();
ExecutaAdaugare(vedere.Pagina,marcaj,selecteaza:false);}

/// <summary>Forma trasată de gestul curent; <c>null</c> cât timp e prea mică.</summary>
Adnotare?FormaCurenta(Vedere vedere)
{var tip=_unealta switch{UneltaAdnotare.Linie=>TipAdnotare.Linie,UneltaAdnotare.Sageata=>TipAdnotare.Sageata,UneltaAdnotare.Elipsa=>TipAdnotare.Elipsa,UneltaAdnotare.Acoperire=>TipAdnotare.Acoperire,_=>TipAdnotare.Dreptunghi};
var forma=AdnotareNoua(tip,vedere);
if(forma.EsteLinie)
{if((_curentPdf-_startPdf).Length<2*FactorZoom(vedere))return null;
forma.Trasee.Add(new[]{_startPdf,_curentPdf});
forma.RecalculeazaDreptunghiul();}
else
{var r=new Rect(_startPdf,_curentPdf);
if(r.Width<2*FactorZoom(vedere)||r.Height<2*FactorZoom(vedere))return null;
forma.Dreptunghi=r;}
return forma;}

/// <summary>Copia unui șablon, centrată în punct (sau încadrată în zona trasă), cel mult 90% din latura mică a paginii.</summary>
Adnotare SablonPentru(Adnotare sablon,Vedere vedere,Point centru,Rect?zona)
{var copie=sablon.Cloneaza(true);
copie.Rotatie=RotatiaRandariiFataDeGrila(vedere);
copie.Autor=Environment.UserName;
copie.Creata=copie.Modificata=DateTime.Now;
var marime=new Size(sablon.Dreptunghi.Width,sablon.Dreptunghi.Height);
var pagina=vedere.Pagina.MarimePuncte;
// Templates are capped at 90% of the page's shorter side. For example, on 595×842 the cap is
// 535.5, so a 600×200 stamp becomes 535.5×178.5.
double maxim=Math.Min(pagina.Width,pagina.Height)*0.9;
if(maxim>0&&Math.Max(marime.Width,marime.Height)>maxim)
{double f=maxim/Math.Max(marime.Width,marime.Height);
marime=new Size(marime.Width*f,marime.Height*f);}
if(zona is Rect z)
{var cadru=copie.Rotatie%180==0?z.Size:new Size(z.Height,z.Width);
if(copie.PastreazaProportiile&&marime.Width>0&&marime.Height>0)
{double f=Math.Min(cadru.Width/marime.Width,cadru.Height/marime.Height);
marime=new Size(marime.Width*f,marime.Height*f);}
else marime=cadru;
centru=new Point(z.X+z.Width/2,z.Y+z.Height/2);}
copie.Dreptunghi=Adnotare.DreptunghiPentruCadru(centru,marime,copie.Rotatie);
return copie;}

void Redimensioneaza(Vedere vedere,Point local)
{var initiale=_initiale;
if(initiale==null||initiale.Count!=1)return;
var (_,adnotare,initiala)=initiale[0];
var laEcran=LocalLaEcran(vedere);
if(!laEcran.HasInverse)return;
var invers=laEcran;invers.Invert();
adnotare.CopiazaDin(initiala);
if(adnotare.EsteLinie)
{var capete=(Point[])adnotare.Trasee[0].Clone();
// Line ends have only handles 0 and 1. The clamp keeps the index inside the two-point path.
capete[Math.Clamp(_maner,0,1)]=invers.Transform(local);
adnotare.Trasee[0]=capete;
adnotare.RecalculeazaDreptunghiul();
return;}
// The resize works on screen-space bounds of the original box and maps the result back to PDF at
// the end.
var r=AduceInCadru(laEcran,initiala.Dreptunghi);
double stanga=r.Left,sus=r.Top,dreapta=r.Right,jos=r.Bottom;
switch(_maner)
{case 0:stanga=local.X;sus=local.Y;break;
case 1:sus=local.Y;break;
case 2:dreapta=local.X;sus=local.Y;break;
case 3:dreapta=local.X;break;
case 4:dreapta=local.X;jos=local.Y;break;
case 5:jos=local.Y;break;
case 6:stanga=local.X;jos=local.Y;break;
case 7:stanga=local.X;break;}
// colțurile păstrează proporțiile: colțul opus rămâne fix
if(adnotare.PastreazaProportiile&&_maner%2==0&&r.Width>0&&r.Height>0)
{var fix=_maner switch{0=>r.BottomRight,2=>r.BottomLeft,4=>r.TopLeft,_=>r.TopRight};
double f=Math.Max(Math.Abs(local.X-fix.X)/r.Width,Math.Abs(local.Y-fix.Y)/r.Height);
// The factor never shrinks the shorter side below 8 px. For example, a 100×50 box gets f ≥ 0.16.
f=Math.Max(f,8/Math.Min(r.Width,r.Height));
double latime=r.Width*f,inaltime=r.Height*f;
double x=_maner is 0 or 6?fix.X-latime:fix.X;
double y=_maner is 0 or 2?fix.Y-inaltime:fix.Y;
stanga=x;sus=y;dreapta=x+latime;jos=y+inaltime;}
var noua=new Rect(new Point(stanga,sus),new Point(dreapta,jos));
// The box never collapses below 6×6 px on screen, whatever the drag.
if(noua.Width<6)noua.Width=6;
if(noua.Height<6)noua.Height=6;
adnotare.Redimensioneaza(LocalPdf(laEcran,noua));}

/// <summary>Simplifică traseul (Douglas–Peucker) — păstrează doar punctele care se abat peste toleranță.</summary>
static List<Point>Simplifica(List<Point>puncte,double toleranta)
{if(puncte.Count<=2)return puncte.ToList();
var pastreaza=new bool[puncte.Count];
pastreaza[0]=pastreaza[^1]=true;
var stiva=new Stack<(int,int)>();
stiva.Push((0,puncte.Count-1));
while(stiva.Count>0)
{var (de,pana)=stiva.Pop();
double maxim=0;int index=-1;
for(int i=de+1;i<pana;i++)
{double d=DistantaLaSegment(puncte[i],puncte[de],puncte[pana]);
if(d>maxim){maxim=d;index=i;}}
if(index>=0&&maxim>toleranta)
{pastreaza[index]=true;
stiva.Push((de,index));stiva.Push((index,pana));}}
return puncte.Where((_,i)=>pastreaza[i]).ToList();}

static double DistantaLaSegment(Point p,Point a,Point b)
{var ab=b-a;
double lungime2=ab.LengthSquared;
if(lungime2<1e-12)return(p-a).Length;
double t=Math.Clamp(Vector.Multiply(p-a,ab)/lungime2,0,1);
return(p-(a+t*ab)).Length;}

/// <summary>Cursorul uneltei de adnotare sub mouse; <c>null</c> dacă rămâne cel obișnuit.</summary>
Cursor?IndicatoareAdnotari(Vedere vedere,MouseEventArgs e)
{var local=e.GetPosition(vedere.Continut);
switch(_unealta)
{case UneltaAdnotare.Selectare:
{int maner=ManerSub(vedere,local);
if(maner>=0)
{if(_selectie[0].Adnotare.EsteLinie)return Cursors.Cross;
// Each 45° step moves the cursor one handle position. For example, handle 1 (top middle) on a page
// turned 90° gives (1+2)%8%4 = 3, which is the horizontal resize cursor.
return((maner+vedere.Pagina.Rotation/45)%8%4)switch{0=>Cursors.SizeNWSE,1=>Cursors.SizeNS,2=>Cursors.SizeNESW,_=>Cursors.SizeWE};}
if(PunctPdfMouse(vedere,e)is Point pdf&&AdnotareLa(vedere,pdf)is Adnotare tinta)return tinta.EsteMarcaj?Cursors.Arrow:Cursors.SizeAll;
return null;}
case UneltaAdnotare.Text:
return Cursors.IBeam;
case UneltaAdnotare.Creion:
case UneltaAdnotare.Marker:
return Cursors.Pen;
case UneltaAdnotare.Evidentiere:
case UneltaAdnotare.Subliniere:
case UneltaAdnotare.Taiere:
{return PunctPdfMouse(vedere,e)is Point pdf&&CuvantLa(vedere.Pagina,pdf)>=0?Cursors.IBeam:Cursors.Cross;}
case UneltaAdnotare.Niciuna:
return null;
case UneltaAdnotare.ZonaSemnatura:
{return PunctPdfMouse(vedere,e)is Point pdf&&CampulGolLa(vedere,pdf)!=null?Cursors.Hand:Cursors.Cross;}
default:
return Cursors.Cross;}}

// ===================== Gesturi simulate (teste) =====================

Vedere VedereaPaginii(PdfPageItem pagina)
{if(!_vizibile.TryGetValue(pagina,out var vedere))throw new InvalidOperationException("Pagina nu este afișată în vizualizator.");
return vedere;}

Point LocalDinPdf(Vedere vedere,Point pdf)=>LocalLaEcran(vedere).Transform(pdf);

internal bool ApasaPentruTest(PdfPageItem pagina,Point pdf,int clickuri=1,bool adauga=false)
{var vedere=VedereaPaginii(pagina);
if(_editor!=null)InchideEditorul(salveaza:true);
return ApasaInVedere(vedere,LocalDinPdf(vedere,pdf),clickuri,adauga);}

internal void MiscaPentruTest(PdfPageItem pagina,Point pdf)
{var vedere=VedereaPaginii(pagina);
if(_gest!=Gest.Nimic)MiscaInVedere(vedere,LocalDinPdf(vedere,pdf));}

internal void ElibereazaPentruTest(PdfPageItem pagina)
{var vedere=VedereaPaginii(pagina);
if(_gest!=Gest.Nimic)EliberaInVedere(vedere);}

internal Point ManerPentruTest(int index)
{var (pagina,adnotare)=_selectie.Single();
var laEcran=LocalLaEcran(VedereaPaginii(pagina));
var punct=PuncteManer(adnotare,laEcran)[index];
laEcran.Invert();
return laEcran.Transform(punct);}

// ===================== Editorul de text al casetelor și notițelor =====================

/// <summary>Mărește caseta pe verticală cât să încapă textul (lățimea rămâne).</summary>
static void IncadreazaCaseta(Adnotare caseta)
{var cadru=caseta.MarimeCadru;
double inaltime=AsezareText.InaltimeCaseta(caseta,cadru.Width);
if(inaltime<=cadru.Height+0.01)return;
var origine=caseta.CadruLaPdf().Transform(new Point(0,0));
var (axaX,axaY)=Adnotare.AxeCadru(caseta.Rotatie);
caseta.Dreptunghi=new Rect(origine,origine+axaX*cadru.Width+axaY*inaltime);}

void DeschideEditorul(Vedere vedere,Adnotare adnotare,bool nou)
{InchideEditorul(salveaza:true);
_adnotareEditata=adnotare;
_inainteEditare=nou?null:adnotare.Cloneaza(false);
_paginaEditata=vedere.Pagina;
_adnotareNoua=nou;
var editor=new TextBox{Style=null,Text=adnotare.Text,AcceptsReturn=true,AcceptsTab=false};
_editor=editor;
if(adnotare.Tip==TipAdnotare.Notita)
{editor.Width=240;editor.Height=130;editor.FontSize=12;
editor.TextWrapping=TextWrapping.Wrap;
editor.VerticalScrollBarVisibility=ScrollBarVisibility.Auto;
editor.Background=Pensula(Color.FromRgb(255,251,214));
editor.Foreground=Brushes.Black;
editor.BorderBrush=Pensula(Color.FromRgb(144,128,48));
var laEcran=LocalLaEcran(vedere);
_popupNotita=new Popup{Child=editor,PlacementTarget=vedere.Continut,Placement=PlacementMode.Right,PlacementRectangle=AduceInCadru(laEcran,adnotare.Dreptunghi),StaysOpen=true,AllowsTransparency=false,IsOpen=true};}
else
{var laEcran=LocalLaEcran(vedere);
var cadru=adnotare.MarimeCadru;
editor.RenderTransform=new MatrixTransform(adnotare.CadruLaPdf()*laEcran);
editor.FontFamily=new FontFamily(adnotare.Font);
editor.FontWeight=adnotare.Aldin?FontWeights.Bold:FontWeights.Normal;
editor.FontStyle=adnotare.Cursiv?FontStyles.Italic:FontStyles.Normal;
editor.Foreground=Pensula(adnotare.Culoare);
editor.Background=Pensula(adnotare.Umplere??Color.FromArgb(232,255,255,255));
editor.BorderBrush=Pensula(Color.FromRgb(30,144,255));
editor.BorderThickness=new Thickness(Math.Max(0.4,1/Math.Max(0.1,Scara(laEcran))));
editor.Width=cadru.Width;
if(adnotare.Tip==TipAdnotare.Stampila)
{editor.FontSize=AsezareText.Stampila(adnotare,cadru).Item2;
editor.Height=cadru.Height;
editor.TextAlignment=TextAlignment.Center;
editor.VerticalContentAlignment=VerticalAlignment.Center;
editor.TextWrapping=TextWrapping.NoWrap;}
else
{editor.FontSize=adnotare.MarimeFont;
editor.MinHeight=cadru.Height;
editor.TextWrapping=TextWrapping.Wrap;
editor.Padding=new Thickness(1,2,1,2);
editor.TextAlignment=adnotare.Aliniere switch{AliniereText.Centru=>TextAlignment.Center,AliniereText.Dreapta=>TextAlignment.Right,_=>TextAlignment.Left};}
vedere.StratEditare.Children.Add(editor);}
editor.PreviewKeyDown+=(_,e)=>
{if(e.Key==Key.Escape||e.Key==Key.Enter&&Keyboard.Modifiers==ModifierKeys.Control)
{InchideEditorul(salveaza:true);e.Handled=true;}};
// The check is deferred because focus may move within the editor itself. The close happens only if
// the same editor is still open and has really lost focus.
editor.LostKeyboardFocus+=(_,_)=>Dispatcher.BeginInvoke(DispatcherPriority.Input,new Action(()=>
{if(_editor==editor&&!editor.IsKeyboardFocusWithin)InchideEditorul(salveaza:true);}));
vedere.Adnotari.InvalidateVisual();
// Focus is deferred until the editor is in the visual tree. The caret is placed after the last
// character.
Dispatcher.BeginInvoke(DispatcherPriority.Input,new Action(()=>
{editor.Focus();Keyboard.Focus(editor);editor.CaretIndex=editor.Text.Length;}));}

/// <summary>Editorul deschis are text care nu a fost încă salvat în adnotare.</summary>
public bool AreTextNescris
{get{if(_editor==null||_adnotareEditata==null||_paginaEditata==null)return false;
// Line endings and trailing whitespace are normalised the same way as when saving. Otherwise an
// untouched editor would count as changed.
var text=_editor.Text.Replace("\r\n","\n").TrimEnd();
if(!_adnotareNoua)return _inainteEditare!=null&&text!=_inainteEditare.Text;
return text.Length>0;}}

public void InchideEditorul(bool salveaza)
{if(_editor==null||_adnotareEditata==null||_paginaEditata==null)return;
var editor=_editor;
var adnotare=_adnotareEditata;
var pagina=_paginaEditata;
var inainte=_inainteEditare;
bool noua=_adnotareNoua;
bool aveaFocus=editor.IsKeyboardFocusWithin;
// The fields are cleared before the editor is removed. Removing it can raise LostKeyboardFocus,
// and the deferred handler then sees a different _editor and does nothing. Reentrant calls return
// at the guard.
_editor=null;_adnotareEditata=null;_inainteEditare=null;_paginaEditata=null;
if(_popupNotita!=null){_popupNotita.IsOpen=false;_popupNotita.Child=null;_popupNotita=null;}
else if(editor.Parent is Panel parinte)parinte.Children.Remove(editor);
if(salveaza)
{var text=editor.Text.Replace("\r\n","\n").TrimEnd();
if(noua)
{if(text.Length>0)
{adnotare.Text=text;
if(adnotare.Tip==TipAdnotare.CasetaText)IncadreazaCaseta(adnotare);
// A new note is added without being selected, while boxes and stamps are selected.
ExecutaAdaugare(pagina,adnotare,selecteaza:adnotare.Tip!=TipAdnotare.Notita);}}
else if(inainte!=null&&text!=inainte.Text)
{// o casetă golită dispare; notița rămâne, chiar fără text
if(text.Length==0&&adnotare.Tip!=TipAdnotare.Notita)
{SelecteazaAdnotari(_selectie.Where(x=>x.Adnotare!=adnotare).ToList());
ExecutaComanda(new StergeAdnotariCommand(new[]{(pagina,adnotare)}));}
else
{adnotare.Text=text;
adnotare.Modificata=DateTime.Now;
if(adnotare.Tip==TipAdnotare.CasetaText)IncadreazaCaseta(adnotare);
ExecutaComanda(new ModificaAdnotareCommand(pagina,adnotare,inainte,adnotare));}}}
if(_vizibile.TryGetValue(pagina,out var vedere))vedere.Adnotari.InvalidateVisual();
if(aveaFocus)_scroll.Focus();
if(noua&&!_schimbaUnealta)UneltaFolosita?.Invoke();}

// ===================== Desenarea stratului de adnotări =====================

internal void DeseneazaAdnotari(DrawingContext dc,PdfPageItem pagina,Size marime)
{if(_vm?.Geometrie(pagina)is not GeometriePagina g)return;
var laEcran=DesenatorAdnotari.PdfLaLocal(g,marime);
// textul în curs de editare e desenat de editor, nu de strat
foreach(var a in pagina.Adnotari)
if(!(a==_adnotareEditata&&a.Tip is TipAdnotare.CasetaText or TipAdnotare.Stampila))DesenatorAdnotari.Deseneaza(dc,a,laEcran);
if(_unealta==UneltaAdnotare.ZonaSemnatura)
foreach(var camp in _campuriGoale.Where(c=>c.Pagina==pagina))dc.DrawRectangle(FundalCampGol,CreionZona,AduceInCadru(laEcran,camp.Locatie));
if(_vedereGest?.Pagina==pagina&&_gest!=Gest.Nimic)DeseneazaGestul(dc,laEcran);
if(_unealta==UneltaAdnotare.Niciuna)return;
var selectate=_selectie.Where(x=>x.Pagina==pagina).Select(x=>x.Adnotare).ToList();
// The outline is 2 px larger on every side than the annotation's screen bounds.
foreach(var a in selectate)
{var r=AduceInCadru(laEcran,a.Dreptunghi);r.Inflate(2,2);
dc.DrawRectangle(null,CreionSelectie,r);}
// Handles appear only for a single selection, matching ManerSub.
if(_selectie.Count==1&&selectate.Count==1)
foreach(var p in PuncteManer(selectate[0],laEcran))dc.DrawRectangle(Brushes.White,CreionManer,new Rect(p.X-4,p.Y-4,8,8));}

void DeseneazaGestul(DrawingContext dc,Matrix laEcran)
{switch(_gest)
{case Gest.Desen:
if(_puncte is{Count:>0})
{var cerneala=new Adnotare{Tip=TipAdnotare.Cerneala};
Stil.Aplica(cerneala);
cerneala.Trasee.Add(_puncte.ToArray());
DesenatorAdnotari.Deseneaza(dc,cerneala,laEcran);}
return;
case Gest.Forma:
if(_aMiscat&&_vedereGest!=null&&FormaCurenta(_vedereGest)is Adnotare forma)DesenatorAdnotari.Deseneaza(dc,forma,laEcran);
return;
case Gest.MarcajZona or Gest.CasetaNoua or Gest.Plasare or Gest.ZonaSemnatura:
if(_aMiscat)dc.DrawRectangle(null,CreionZona,new Rect(laEcran.Transform(_startPdf),laEcran.Transform(_curentPdf)));
return;}}

// ===================== Încărcarea documentului și așezarea paginilor =====================

public void Ataseaza(PdfEditorViewModel vm){_vm=vm;Reincarca();}

public void Reincarca()
{if(_vm==null)return;
// The current page is remembered as an object, not an index, so the position survives pages being
// inserted or removed.
var anterioara=_paginaCurenta>=0&&_paginaCurenta<_pagini.Count?_pagini[_paginaCurenta]:null;
_pagini=_vm.Pages.ToList();
EliminaSelectiileMoarte();
foreach(var (pagina,vedere) in _vizibile.ToList())
{if(!_pagini.Contains(pagina))ScoateVederea(pagina);
else{vedere.Adnotari.InvalidateVisual();vedere.Versiune++;vedere.MarimeRandata=default;}}
if(_selPagina!=null&&!_pagini.Contains(_selPagina))StergeSelectia();
int index=anterioara!=null?_pagini.IndexOf(anterioara):0;
Reaseaza(null);
// If the previous page is gone, IndexOf returns -1 and the view goes back to the first page.
MergiLaPagina(Math.Max(0,index));}

public void Goleste()
{foreach(var pagina in _vizibile.Keys.ToList())ScoateVederea(pagina);}

List<Size>MarimiPagini()=>_pagini.Select(MarimeRotita).ToList();

/// <summary>Mărimea paginii în puncte, cu rotația aplicată (A4 dacă lipsește).</summary>
static Size MarimeRotita(PdfPageItem pagina)
{var marime=pagina.MarimePuncte.Width>0?pagina.MarimePuncte:new Size(595,842);
return pagina.Rotation%180==0?marime:new Size(marime.Height,marime.Width);}

/// <summary>
/// The scrollbar width is always subtracted, so fitting to width does not change when the vertical
/// scrollbar appears or disappears.
/// </summary>
double LatimeVizibila=>Math.Max(100,_scroll.ActualWidth-SystemParameters.VerticalScrollBarWidth);
double InaltimeVizibila=>Math.Max(100,_scroll.ViewportHeight>0?_scroll.ViewportHeight:_scroll.ActualHeight);

/// <summary>Punctul din document de sub un punct al ecranului — rămâne pe loc după schimbarea zoom-ului.</summary>
AncoraZoom?AncoraLa(Point ecran)
{if(_asezare==null||_asezare.Pagini.Count==0)return null;
var punct=new Point(_scroll.HorizontalOffset+ecran.X,_scroll.VerticalOffset+ecran.Y);
int index=_asezare.PaginaLa(punct.Y);
var r=_asezare.Pagini[index];
return new AncoraZoom(index,(punct.X-r.X)/r.Width,(punct.Y-r.Y)/r.Height,ecran);}

void Reaseaza(AncoraZoom?ancora)
{if(_vm==null)return;
var marimi=MarimiPagini();
if(_mod==ModZoom.Latime)_zoom=AsezarePagini.ZoomLatime(marimi,LatimeVizibila);
else if(_mod==ModZoom.Pagina&&marimi.Count>0)_zoom=AsezarePagini.ZoomPagina(marimi[Math.Clamp(_paginaCurenta,0,marimi.Count-1)],LatimeVizibila,InaltimeVizibila);
_asezare=new AsezarePagini(marimi,_zoom,LatimeVizibila);
_suprafata.Width=_asezare.LatimeTotala;
_suprafata.Height=_asezare.InaltimeTotala;
foreach(var v in _vizibile.Values)Pozitioneaza(v);
if(ancora is AncoraZoom a&&a.Pagina<_asezare.Pagini.Count)
{var r=_asezare.Pagini[a.Pagina];
_scroll.UpdateLayout();
_scroll.ScrollToHorizontalOffset(r.X+a.FractieX*r.Width-a.Ecran.X);
_scroll.ScrollToVerticalOffset(r.Y+a.FractieY*r.Height-a.Ecran.Y);}
ActualizeazaVizibilele();
ZoomSchimbat?.Invoke();}

public void SeteazaZoom(double zoom,Point?ecran=null)
{var ancora=AncoraLa(ecran??new Point(_scroll.ViewportWidth/2,_scroll.ViewportHeight/2));
_mod=ModZoom.Procent;
_zoom=AsezarePagini.Limiteaza(zoom);
Reaseaza(ancora);}

public void SeteazaModZoom(ModZoom mod)
{_mod=mod;
var ancora=AncoraLa(new Point(0,0));
Reaseaza(mod!=ModZoom.Pagina?ancora:null);
if(mod==ModZoom.Pagina)MergiLaPagina(Math.Max(0,_paginaCurenta));}

public void ZoomInainte()=>SeteazaZoom(AsezarePagini.TreaptaUrmatoare(_zoom));
public void ZoomInapoi()=>SeteazaZoom(AsezarePagini.TreaptaAnterioara(_zoom));

void Scroll_Rotita(object sender,MouseWheelEventArgs e)
{if(Keyboard.Modifiers!=ModifierKeys.Control)return;
e.Handled=true;
double factor=e.Delta>0?1.15:1/1.15;
SeteazaZoom(_zoom*factor,e.GetPosition(_scroll));}

void Scroll_Schimbat(object sender,ScrollChangedEventArgs e)
{if(e.ViewportWidthChange!=0&&_mod!=ModZoom.Procent&&Math.Abs(e.ViewportWidthChange)>1)
{Reaseaza(AncoraLa(new Point(0,0)));return;}
ActualizeazaVizibilele();}

public void MergiLaPagina(int index,double fractieY=0)
{if(_asezare==null||index<0||index>=_asezare.Pagini.Count)return;
var r=_asezare.Pagini[index];
// With no fraction, the page top sits 6 px below the viewport top. With a fraction, the target
// point is placed a third of the way down.
_scroll.ScrollToVerticalOffset(fractieY<=0?r.Top-6:r.Top+fractieY*r.Height-InaltimeVizibila/3);
if(_paginaCurenta!=index){_paginaCurenta=index;PaginaCurentaSchimbata?.Invoke();}}

public void PaginaUrmatoare()=>MergiLaPagina(Math.Min(_pagini.Count-1,_paginaCurenta+1));
public void PaginaAnterioara()=>MergiLaPagina(Math.Max(0,_paginaCurenta-1));

/// <summary>Aduce în vedere un punct al paginii, dat ca fracții ale paginii nerotite.</summary>
void MergiLaPunct(int index,Point fractie)
{if(_asezare==null||index<0||index>=_pagini.Count)return;
var pagina=_pagini[index];
var punct=RotesteFractia(fractie,pagina.Rotation);
var r=_asezare.Pagini[index];
double x=r.X+punct.X*r.Width,y=r.Y+punct.Y*r.Height;
// Vertical scrolling happens only when the point is within 40 px of the viewport edge or outside
// it.
if(y<_scroll.VerticalOffset+40||y>_scroll.VerticalOffset+InaltimeVizibila-40)_scroll.ScrollToVerticalOffset(y-InaltimeVizibila/3);
if(x<_scroll.HorizontalOffset||x>_scroll.HorizontalOffset+_scroll.ViewportWidth)_scroll.ScrollToHorizontalOffset(x-_scroll.ViewportWidth/2);}

static Point RotesteFractia(Point p,int rotatie)
{switch(rotatie%360)
{case 90:return new Point(1-p.Y,p.X);
case 180:return new Point(1-p.X,1-p.Y);
case 270:return new Point(p.Y,1-p.X);
default:return p;}}

/// <summary>Creează vederile paginilor din jurul zonei vizibile și le scoate pe celelalte.</summary>
void ActualizeazaVizibilele()
{if(_asezare==null||_vm==null)return;
// Pages up to 400 px above and below the viewport also get views, so they are ready before
// scrolling reaches them.
double sus=_scroll.VerticalOffset-400,jos=_scroll.VerticalOffset+InaltimeVizibila+400;
var indici=_asezare.Vizibile(sus,jos).ToList();
var paginiNecesare=indici.Select(i=>_pagini[i]).ToHashSet();
foreach(var deScos in _vizibile.Keys.Where(k=>!paginiNecesare.Contains(k)).ToList())ScoateVederea(deScos);
foreach(int i in indici)
{var pagina=_pagini[i];
if(!_vizibile.TryGetValue(pagina,out var vedere))
{vedere=new Vedere(this,pagina);
vedere.MouseLeftButtonDown+=Vedere_ButonApasat;
vedere.MouseMove+=Vedere_MouseMiscat;
vedere.MouseLeftButtonUp+=Vedere_ButonEliberat;
_vizibile[pagina]=vedere;
_suprafata.Children.Add(vedere);
Pozitioneaza(vedere);}
CereRandarea(vedere);}
// The current page is the one at 30% of the viewport height.
int curenta=_asezare.PaginaLa(_scroll.VerticalOffset+InaltimeVizibila*0.3);
if(curenta!=_paginaCurenta){_paginaCurenta=curenta;PaginaCurentaSchimbata?.Invoke();}
// Restarting the timer delays tile requests until scrolling has paused for 120 ms.
_temporizatorDale.Stop();
_temporizatorDale.Start();}

void Pozitioneaza(Vedere vedere)
{if(_asezare==null)return;
int index=_pagini.IndexOf(vedere.Pagina);
if(index<0)return;
var r=_asezare.Pagini[index];
Canvas.SetLeft(vedere,r.X);
Canvas.SetTop(vedere,r.Y);
var marime=vedere.Pagina.MarimePuncte.Width>0?vedere.Pagina.MarimePuncte:new Size(595,842);
double scara=AsezarePagini.Scara(_zoom);
vedere.SeteazaMarimea(new Size(marime.Width*scara,marime.Height*scara),vedere.Pagina.Rotation);
if(vedere.Imagine.Source==null)vedere.Imagine.Source=vedere.Pagina.Thumbnail;
Refresh(vedere);}

void ScoateVederea(PdfPageItem pagina)
{if(_editor!=null&&_paginaEditata==pagina)InchideEditorul(salveaza:true);
if(!_vizibile.Remove(pagina,out var vedere))return;
// Both counters are incremented so that renders queued or running for a removed view are dropped.
vedere.Versiune++;
vedere.VersiuneDala++;
_suprafata.Children.Remove(vedere);}

double PixeliPeUnitate=>VisualTreeHelper.GetDpi(this).PixelsPerDip;

(int Latime,int Inaltime)MarimePixeli(Vedere vedere)
{double f=PixeliPeUnitate;
return(Math.Max(1,(int)Math.Round(vedere.Interior.Width*f)),Math.Max(1,(int)Math.Round(vedere.Interior.Height*f)));}

// ===================== Randarea paginilor (coadă pe un fir de fundal) =====================

void CereRandarea(Vedere vedere)
{var (latime,inaltime)=MarimePixeli(vedere);
double pixeli=(double)latime*inaltime;
var tinta=(latime,inaltime);
// Above the pixel cap the page is scaled down while keeping its aspect ratio. For example,
// 5000×4000 = 2e7 px gives f = √(1.2e7/2e7) ≈ 0.7746 and a target of 3872×3098.
if(pixeli>PixeliMaximiPagina)
{double f=Math.Sqrt(PixeliMaximiPagina/pixeli);
tinta=(Math.Max(1,(int)(latime*f)),Math.Max(1,(int)(inaltime*f)));}
// Only downscaled pages get a full-resolution tile, and a blank page never does.
vedere.NecesitaDala=pixeli>PixeliMaximiPagina&&vedere.Pagina.Source!=PdfPageSource.Blank;
if(!vedere.NecesitaDala)vedere.AscundeDala();
// A new render is queued only when the target size changes. Reincarca resets MarimeRandata to
// force one. Incrementing Versiune also invalidates any render still in flight for this view.
if(vedere.MarimeRandata!=tinta)
{vedere.MarimeRandata=tinta;
AdaugaInCoada(new CerereRandare(vedere,++vedere.Versiune,tinta.Item1,tinta.Item2,null));}}

/// <summary>Pentru paginile prea mari, randează la rezoluție plină doar zona vizibilă (plus o margine).</summary>
void CereDalele()
{foreach(var vedere in _vizibile.Values.Where(v=>v.NecesitaDala))
{var (latime,inaltime)=MarimePixeli(vedere);
Rect vizibil;
// The transform throws if the view is not connected to the scroll viewer's visual tree yet. The
// view is then skipped until the next timer tick.
try{vizibil=_scroll.TransformToDescendant(vedere.Continut).TransformBounds(new Rect(0,0,_scroll.ViewportWidth,_scroll.ViewportHeight));}
catch(InvalidOperationException){continue;}
vizibil.Intersect(new Rect(vedere.Interior));
if(vizibil.IsEmpty)continue;
// A 15% margin is added on each side, so small scrolls stay inside the tile. For example, a
// 1000-unit-wide visible area grows by 150 on each side and is then clipped to the page again.
vizibil.Inflate(vizibil.Width*0.15,vizibil.Height*0.15);
vizibil.Intersect(new Rect(vedere.Interior));
double fx=latime/vedere.Interior.Width,fy=inaltime/vedere.Interior.Height;
var regiune=new Int32Rect((int)(vizibil.X*fx),(int)(vizibil.Y*fy),Math.Max(1,(int)Math.Ceiling(vizibil.Width*fx)),Math.Max(1,(int)Math.Ceiling(vizibil.Height*fy)));
// The existing tile is kept when it was rendered for the same full size and already covers the
// needed region.
if(vedere.DalaPentru==(latime,inaltime)&&vedere.RegiuneDala is Int32Rect existenta&&Contine(existenta,regiune))continue;
AdaugaInCoada(new CerereRandare(vedere,++vedere.VersiuneDala,latime,inaltime,regiune));}}

static bool Contine(Int32Rect exterior,Int32Rect interior)
=>interior.X>=exterior.X&&interior.Y>=exterior.Y&&interior.X+interior.Width<=exterior.X+exterior.Width&&interior.Y+interior.Height<=exterior.Y+exterior.Height;

void AdaugaInCoada(CerereRandare cerere)
{lock(_lacatCoada)
{_coada.RemoveAll(c=>c.Vedere==cerere.Vedere&&c.Regiune.HasValue==cerere.Regiune.HasValue);
_coada.Add(cerere);
// Only one worker loop runs at a time. The flag is set and cleared under the same lock as the
// queue. A request added after the loop has seen an empty queue therefore always starts a new
// worker.
if(_lucreaza)return;
_lucreaza=true;}
Task.Run(()=>ProceseazaCoada());}

async Task ProceseazaCoada()
{while(true)
{CerereRandare cerere;
lock(_lacatCoada)
{if(_coada.Count==0||_vm==null){_lucreaza=false;return;}
// Full-page requests are served before tiles. The whole page becomes readable first, and the
// detail tile follows.
int prima=_coada.FindIndex(c=>!c.Regiune.HasValue);// paginile întregi înaintea dalelor
cerere=_coada[prima>=0?prima:0];
_coada.Remove(cerere);}
var vedere=cerere.Vedere;
// A request whose version no longer matches the view's counter has been replaced by a newer one,
// or its view was removed. It is dropped before any rendering work is done. The check runs again
// on the UI thread, in AplicaRandarea.
if(cerere.Versiune!=(cerere.Regiune.HasValue?vedere.VersiuneDala:vedere.Versiune))continue;
BitmapSource?imagine=null;
try
{if(cerere.Regiune is Int32Rect regiune)
{if(_vm!.SursaRandare(vedere.Pagina)is{}sursa)imagine=sursa.Item1.RandeazaRegiune(sursa.Item2,cerere.Latime,cerere.Inaltime,regiune);}
else imagine=_vm!.RandeazaPagina(vedere.Pagina,cerere.Latime,cerere.Inaltime);}
catch{imagine=null;}
if(imagine==null)continue;
// The worker waits until the bitmap has been applied on the UI thread before it takes the next
// request. It runs at Background priority so input and layout go first.
await Dispatcher.InvokeAsync(()=>AplicaRandarea(cerere,imagine),DispatcherPriority.Background);}}

void AplicaRandarea(CerereRandare cerere,BitmapSource imagine)
{var vedere=cerere.Vedere;
// The view may have been removed while the render ran on the background thread. The version may
// also have moved on, so both are checked again here.
if(!_vizibile.ContainsKey(vedere.Pagina))return;
if(cerere.Regiune is Int32Rect regiune)
{if(cerere.Versiune!=vedere.VersiuneDala)return;
double fx=vedere.Interior.Width/cerere.Latime,fy=vedere.Interior.Height/cerere.Inaltime;
vedere.ArataDala(imagine,new Rect(regiune.X*fx,regiune.Y*fy,regiune.Width*fx,regiune.Height*fy));
vedere.RegiuneDala=regiune;
vedere.DalaPentru=(cerere.Latime,cerere.Inaltime);
return;}
if(cerere.Versiune!=vedere.Versiune)return;
vedere.Imagine.Source=imagine;}

void TemporizatorDale_Tick(object?sender,EventArgs e){_temporizatorDale.Stop();CereDalele();}

// ===================== Rezultatele căutării și evidențierile =====================

public void SeteazaRezultate(IReadOnlyList<(PdfPageItem Pagina,int Start,int Lungime)>rezultate,int curent)
{_rezultate=rezultate;
_rezultatCurent=curent;
foreach(var v in _vizibile.Values)Refresh(v);
if(curent<0||curent>=rezultate.Count)return;
var (pagina,start,lungime)=rezultate[curent];
int index=_pagini.IndexOf(pagina);
if(index<0)return;
var zone=DreptunghiuriText(pagina,new[]{(start,lungime)});
if(zone.Count>0&&zone[0].Count>0)
{var r=zone[0][0];
MergiLaPunct(index,new Point(r.X+r.Width/2,r.Y+r.Height/2));
return;}
MergiLaPagina(index);}

/// <summary>Dreptunghiurile intervalelor de caractere, ca fracții ale paginii.</summary>
List<List<Rect>>DreptunghiuriText(PdfPageItem pagina,IReadOnlyList<(int,int)>intervale)
{if(_vm==null||_vm.SursaRandare(pagina)is not{}sursa||_vm.Geometrie(pagina)is not GeometriePagina g)
return intervale.Select(_=>new List<Rect>()).ToList();
return sursa.Item1.DreptunghiuriText(sursa.Item2,intervale).Select(zone=>zone.Select(z=>g.InFractie(z)).ToList()).ToList();}

/// <summary>Redesenează evidențierile paginii: rezultatele căutării și selecția de text.</summary>
void Refresh(Vedere vedere)
{vedere.Evidentieri.Children.Clear();
var intervale=new List<(int,int)>();
var culori=new List<Brush>();
for(int i=0;i<_rezultate.Count;i++)
if(_rezultate[i].Pagina==vedere.Pagina)
{intervale.Add((_rezultate[i].Start,_rezultate[i].Lungime));
culori.Add(i==_rezultatCurent?CuloareRezultatCurent:CuloareRezultat);}
if(_selPagina==vedere.Pagina&&_selAncora>=0)
{intervale.Add((Math.Min(_selAncora,_selCapat),Math.Abs(_selCapat-_selAncora)+1));
culori.Add(CuloareSelectie);}
if(intervale.Count==0)return;
var zone=DreptunghiuriText(vedere.Pagina,intervale);
for(int i=0;i<zone.Count;i++)
foreach(var z in zone[i])
{var dreptunghi=new Rectangle{Width=Math.Max(1,z.Width*vedere.Interior.Width),Height=Math.Max(1,z.Height*vedere.Interior.Height),Fill=culori[i],IsHitTestVisible=false};
Canvas.SetLeft(dreptunghi,z.X*vedere.Interior.Width);
Canvas.SetTop(dreptunghi,z.Y*vedere.Interior.Height);
vedere.Evidentieri.Children.Add(dreptunghi);}}

/// <summary>Cuvântul (indicele de caracter) de sub un punct PDF — <c>-1</c> dacă nu e niciunul.</summary>
int CuvantLa(PdfPageItem pagina,Point pdf)
{if(_vm==null)return-1;
var cutii=_vm.TextulPaginii(pagina,true).Cutii;
// Words more than 4 PDF units away do not count. Otherwise the nearest box wins, and a box
// containing the point wins at once.
int idx=-1;double distanta=4;
for(int i=0;i<cutii.Length;i++)
{var r=cutii[i];if(r.IsEmpty||r.Width<=0)continue;
if(r.Contains(pdf))return i;
double sus=Math.Max(0,Math.Max(r.Top-pdf.Y,pdf.Y-r.Bottom));
double stanga=Math.Max(0,Math.Max(r.Left-pdf.X,pdf.X-r.Right));
double d=Math.Sqrt(sus*sus+stanga*stanga);
if(d<distanta){distanta=d;idx=i;}}
return idx;}

/// <summary>Linkul de sub un punct PDF, sau <c>null</c>.</summary>
LinkPagina?LinkLa(PdfPageItem pagina,Point punct)
=>_vm?.Linkuri(pagina).FirstOrDefault(l=>l.Dreptunghi.Contains(punct));

void Vedere_ButonApasat(object sender,MouseButtonEventArgs e)
{if(sender is not Vedere vedere)return;
// A click outside an open editor saves and closes it first. A click inside it is left to the
// editor.
if(_editor!=null&&!_editor.IsMouseOver)InchideEditorul(salveaza:true);
if(_editor!=null)return;// clicul e chiar în editor — îl lăsăm editorului
_scroll.Focus();
if(_unealta!=UneltaAdnotare.Niciuna&&ApasaAdnotare(vedere,e))
{vedere.CaptureMouse();e.Handled=true;return;}
if(_unealta!=UneltaAdnotare.Niciuna&&_selectie.Count>0)
SelecteazaAdnotari(Array.Empty<(PdfPageItem,Adnotare)>());// clic în afara adnotărilor — le deselectăm
_vedereApasata=vedere;
_startTragere=e.GetPosition(_scroll);
_offsetStart=new Vector(_scroll.HorizontalOffset,_scroll.VerticalOffset);
var punct=PunctPdfMouse(vedere,e);
_linkApasat=punct is Point pdf0?LinkLa(vedere.Pagina,pdf0):null;
int cuvant=punct is Point pdf&&_linkApasat==null?CuvantLa(vedere.Pagina,pdf):-1;
if(cuvant>=0&&e.ClickCount==2)
// dublu-click: selectează cuvântul întreg
{SelecteazaCuvantul(vedere.Pagina,cuvant);
_tragere=TragMod.Nimic;}
else if(cuvant>=0)
// click pe cuvânt: începutul selecției de text
{StergeSelectia();
_selPagina=vedere.Pagina;_selAncora=_selCapat=cuvant;
_tragere=TragMod.Selectie;
Refresh(vedere);}
else
// click în afara textului: deselectăm și lăsăm deplasarea manuală
{if(_linkApasat==null)StergeSelectia();// pe un link, selecția rămâne
_tragere=TragMod.Deplasare;}
vedere.CaptureMouse();
e.Handled=true;
}

void Vedere_MouseMiscat(object sender,MouseEventArgs e)
{if(sender is not Vedere vedere)return;
if(_gest!=Gest.Nimic){MiscaAdnotare(vedere,e);return;}
// Pe un link, deplasarea pornește abia peste un prag — altfel clicul deschide linkul.
if(_tragere==TragMod.Deplasare&&e.LeftButton==MouseButtonState.Pressed&&vedere.IsMouseCaptured)
{var deltaTotal=e.GetPosition(_scroll)-_startTragere;
// On a link, dragging starts only beyond 4 px, so a slightly shaky click still opens the link.
if(_linkApasat!=null&&deltaTotal.Length<4)return;// mișcare sub prag — rămânem în modul „pe un link", nu deplasăm
_linkApasat=null;// am depășit pragul — n-a mai fost un clic pe link
_scroll.ScrollToHorizontalOffset(_offsetStart.X-deltaTotal.X);
_scroll.ScrollToVerticalOffset(_offsetStart.Y-deltaTotal.Y);
vedere.Cursor=Cursors.ScrollAll;
return;}
var punctMouse=PunctPdfMouse(vedere,e);
if(_tragere==TragMod.Selectie&&e.LeftButton==MouseButtonState.Pressed&&punctMouse is Point pdfSelectie)
{int c=CuvantLa(vedere.Pagina,pdfSelectie);
if(c>=0&&c!=_selCapat){_selCapat=c;Refresh(vedere);}
return;}
if(punctMouse is not Point punct){vedere.Cursor=Cursors.Arrow;vedere.ToolTip=null;return;}
if(_unealta!=UneltaAdnotare.Niciuna&&IndicatoareAdnotari(vedere,e)is Cursor cursorAdnotare){vedere.Cursor=cursorAdnotare;vedere.ToolTip=null;return;}
if(LinkLa(vedere.Pagina,punct)is LinkPagina link)
{vedere.Cursor=Cursors.Hand;
vedere.ToolTip=link.Adresa??$"Salt la pagina {link.PaginaDestinatie+1}";
return;}
vedere.Cursor=CuvantLa(vedere.Pagina,punct)>=0?Cursors.IBeam:Cursors.Arrow;
vedere.ToolTip=null;}

void Vedere_ButonEliberat(object sender,MouseButtonEventArgs e)
{if(sender is not Vedere vedere)return;
if(_gest!=Gest.Nimic){vedere.ReleaseMouseCapture();EliberaAdnotare(vedere,e);return;}
// click pe un link fără deplasare — navigăm; indiferent de tragere, eliberăm capturarea
vedere.ReleaseMouseCapture();vedere.Cursor=Cursors.Arrow;
// The link opens only when the press started on it and the release is within 4 px of the press
// point.
if(_linkApasat!=null&&_tragere==TragMod.Deplasare
&&(e.GetPosition(_scroll)-_startTragere).Length<4)// o mișcare sub prag contează tot ca un clic pe link
DeschideLinkUl(vedere.Pagina,_linkApasat);
_linkApasat=null;
_tragere=TragMod.Nimic;
}

void DeschideLinkUl(PdfPageItem pagina,LinkPagina link)
{if(_vm==null)return;
if(link.PaginaDestinatie is int dest&&_vm.SursaRandare(pagina)is{}sursa)
{// sărituri către o pagină a documentului — motorul e cel care știe indicii paginilor.
if(_vm.PaginaPentru(sursa.Item1,dest)is PdfPageItem tinta)
MergiLaPagina(_pagini.IndexOf(tinta));
else MessageManager.SendStatus("Pagina indicată de link nu există.",System.Windows.Media.Brushes.Yellow);
return;}
if(link.Adresa is string adresa)DeschideAdresa(adresa);}

/// <summary>Deschide în browser doar adresele http, https, mailto sau care încep cu „www.", după confirmare.</summary>
void DeschideAdresa(string adresa)
{bool externa=Uri.TryCreate(adresa,UriKind.Absolute,out var uri)
?(uri.Scheme=="http"||uri.Scheme=="https"||uri.Scheme=="mailto")
:adresa.StartsWith("www.",StringComparison.OrdinalIgnoreCase);
if(!externa){MessageManager.SendStatus("Destinația nu are formatul unui link: "+adresa,System.Windows.Media.Brushes.Yellow);return;}
var tinta=uri!=null?uri.AbsoluteUri:"https://"+adresa;
if(System.Windows.MessageBox.Show($"Se deschide în browser:"+Environment.NewLine+tinta+Environment.NewLine+Environment.NewLine+"Continuați?","VelviLin",System.Windows.MessageBoxButton.YesNo,System.Windows.MessageBoxImage.Question)!=System.Windows.MessageBoxResult.Yes)return;
try{Process.Start(new ProcessStartInfo(tinta){UseShellExecute=true});}
catch(Exception ex){MessageManager.SendStatus($"Nu am putut deschide linkul: {ex.Message}",System.Windows.Media.Brushes.Red);}}

// ===================== Selecția de text al documentului =====================

/// <summary>Textul selectat — <c>null</c> fără selecție.</summary>
public string?TextSelectat()
{if(_vm==null||_selPagina==null||_selAncora<0)return null;
var text=_vm.TextulPaginii(_selPagina,false).Text;
int a=Math.Min(_selAncora,_selCapat),b=Math.Max(_selAncora,_selCapat);
// A selection that starts past the end of the text yields null.
if(a>=text.Length)return null;
// The end index is inclusive and clamped to the text length.
return text.Substring(a,Math.Min(text.Length,b+1)-a);}

/// <summary>Selecția curentă, pe clipboard — întoarce dacă s-a copiat ceva.</summary>
public bool CopiazaSelectia()
{var text=TextSelectat();
if(string.IsNullOrEmpty(text))return false;
try{Clipboard.SetText(text);MessageManager.SendStatus($"Copiat în clipboard: {text.Length} caractere. 📋",System.Windows.Media.Brushes.Green);return true;}
catch(Exception ex){MessageManager.SendStatus($"Nu am putut copia: {ex.Message}",System.Windows.Media.Brushes.Red);return false;}}

/// <summary>Selectează tot textul paginii curente.</summary>
public void SelecteazaPagina()
{if(_vm==null||_paginaCurenta<0||_paginaCurenta>=_pagini.Count)return;
var pagina=_pagini[_paginaCurenta];
int nr=_vm.TextulPaginii(pagina,false).Text.Length;
StergeSelectia();
if(nr==0){MessageManager.SendStatus("Pagina nu are text selectabil.",System.Windows.Media.Brushes.Yellow);return;}
_selPagina=pagina;_selAncora=0;_selCapat=nr-1;
if(_vizibile.TryGetValue(pagina,out var v))Refresh(v);}

/// <summary>Selectează cuvântul de sub un caracter (iterează între separatori).</summary>
void SelecteazaCuvantul(PdfPageItem pagina,int caracter)
{if(_vm==null)return;
var text=_vm.TextulPaginii(pagina,false).Text;
if(caracter>=text.Length)return;
int i=caracter,j=caracter;
while(i>0&&char.IsLetterOrDigit(text[i-1]))i--;
while(j<text.Length-1&&char.IsLetterOrDigit(text[j+1]))j++;
StergeSelectia();_selPagina=pagina;_selAncora=i;_selCapat=j;
if(_vizibile.TryGetValue(pagina,out var v))Refresh(v);}

public void StergeSelectia()
{var pagina=_selPagina;
_selPagina=null;_selAncora=_selCapat=-1;
if(pagina!=null&&_vizibile.TryGetValue(pagina,out var v))Refresh(v);}

ContextMenu CreeazaMeniuContextual()
{var menu=new ContextMenu();
var copiaza=new MenuItem{Header="Copiază textul selectat",InputGestureText="Ctrl+C"};
copiaza.Click+=(_,_)=>CopiazaSelectia();
var selecteazaPag=new MenuItem{Header="Selectează textul paginii curente",InputGestureText="Ctrl+A"};
selecteazaPag.Click+=(_,_)=>SelecteazaPagina();
var editeazaPag=new MenuItem{Header="Editează pagina curentă (rotire, ștergere, extragere)"};
editeazaPag.Click+=(_,_)=>{if(_paginaCurenta>=0&&_paginaCurenta<_pagini.Count)CerereEditare?.Invoke(_pagini[_paginaCurenta]);};
var stergeAdnotari=new MenuItem{Header="Șterge adnotările selectate",InputGestureText="Del"};
stergeAdnotari.Click+=(_,_)=>StergeAdnotarileSelectate();
menu.Items.Add(copiaza);menu.Items.Add(selecteazaPag);menu.Items.Add(new Separator());menu.Items.Add(editeazaPag);
menu.Items.Add(stergeAdnotari);
// se actualizează la deschidere — sesizează schimbările de selecție/unealtă făcute cu tastatura sau pe bare
menu.Opened+=(_,_)=>{copiaza.IsEnabled=AreSelectie;editeazaPag.Visibility=_unealta==UneltaAdnotare.Niciuna?Visibility.Visible:Visibility.Collapsed;stergeAdnotari.Visibility=_selectie.Count>0?Visibility.Visible:Visibility.Collapsed;};
return menu;}

// ===================== Tipuri interne =====================

/// <summary>Punctul din document (pagină + fracții) care trebuie să rămână sub același punct al ecranului.</summary>
readonly record struct AncoraZoom(int Pagina,double FractieX,double FractieY,Point Ecran);

/// <summary>O cerere de randare: pagina întreagă (<see cref="Regiune"/> null) sau o dală la rezoluție plină.</summary>
sealed record CerereRandare(Vedere Vedere,int Versiune,int Latime,int Inaltime,Int32Rect? Regiune);

enum Gest{Nimic,Desen,Forma,Marcaj,MarcajZona,Mutare,Redimensionare,CasetaNoua,Plasare,ZonaSemnatura}

enum TragMod{Nimic,Selectie,Deplasare}

/// <summary>Vederea unei pagini: imaginea randată, dala de detaliu, adnotările, evidențierile și stratul editorului.</summary>
sealed class Vedere:Border
{readonly Image _dala;
readonly Canvas _stratDala;
public volatile int Versiune;
public volatile int VersiuneDala;
public (int,int) MarimeRandata;
public bool NecesitaDala;
public Int32Rect? RegiuneDala;
public (int,int) DalaPentru;

public Vedere(VizualizatorPdf vizualizator,PdfPageItem pagina)
{Pagina=pagina;
Background=Brushes.White;
Effect=new DropShadowEffect{BlurRadius=8,ShadowDepth=2,Opacity=0.5};
Imagine=new Image{Stretch=Stretch.Fill};
RenderOptions.SetBitmapScalingMode(Imagine,BitmapScalingMode.HighQuality);
_dala=new Image{Stretch=Stretch.Fill,Visibility=Visibility.Collapsed};
_stratDala=new Canvas{ClipToBounds=true,IsHitTestVisible=false};
_stratDala.Children.Add(_dala);
// The layers ignore hit testing, so all mouse input reaches the view itself.
Adnotari=new StratAdnotari(vizualizator,pagina){IsHitTestVisible=false};
Evidentieri=new Canvas{IsHitTestVisible=false};
StratEditare=new Canvas();
// A transparent background makes the whole page area hit-testable, even where no bitmap is shown.
Continut=new Grid{Background=Brushes.Transparent};
Continut.Children.Add(Imagine);
Continut.Children.Add(_stratDala);
Continut.Children.Add(Adnotari);
Continut.Children.Add(Evidentieri);
Continut.Children.Add(StratEditare);
Child=Continut;}

public PdfPageItem Pagina{get;}
public Grid Continut{get;}
public Image Imagine{get;}
public StratAdnotari Adnotari{get;}
public Canvas Evidentieri{get;}
public Canvas StratEditare{get;}
public Size Interior{get;private set;}

public void SeteazaMarimea(Size interior,int rotatie)
{if(interior!=Interior)
{Interior=interior;
Continut.Width=interior.Width;
Continut.Height=interior.Height;
AscundeDala();}
// A LayoutTransform also rotates the layout slot, so a turned page takes up its rotated size.
Continut.LayoutTransform=rotatie%360==0?Transform.Identity:new RotateTransform(rotatie);}

public void ArataDala(BitmapSource imagine,Rect zona)
{_dala.Source=imagine;
_dala.Width=zona.Width;
_dala.Height=zona.Height;
Canvas.SetLeft(_dala,zona.X);
Canvas.SetTop(_dala,zona.Y);
_dala.Visibility=Visibility.Visible;}

public void AscundeDala()
{_dala.Source=null;
_dala.Visibility=Visibility.Collapsed;
RegiuneDala=null;
DalaPentru=default;
// Incrementing the counter discards any tile render still in flight for the old size.
VersiuneDala++;}}
}
