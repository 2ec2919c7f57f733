using System.Windows;
using A;
using VelviLin.Core.PdfEditor.Adnotari;
using VelviLin.CitireActe.Documente.Pdf;

namespace VelviLin.Core.PdfEditor.Motor;

/// <summary>O adnotare a documentului de care motorul aplicației nu știe — numai pentru afișare.</summary>
public sealed record AdnotareStraina(int Index, string Tip, string Autor, string Text,
                                     Rect Dreptunghi, string Data);
