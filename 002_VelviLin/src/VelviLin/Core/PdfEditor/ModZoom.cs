namespace VelviLin.Core.PdfEditor;

/// <summary>Cum se alege zoomul vizualizatorului: după lățimea paginii, pagina întreagă ori un procent fix.</summary>
public enum ModZoom { Latime, Pagina, Procent }
