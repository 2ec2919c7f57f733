namespace VelviLin.Instalare;

/// <summary>Felul dialogului suprapus: iconița, culoarea și butonul de confirmare.</summary>
internal enum TipDialog
{
    Intrebare,
    Avertisment,
    Pericol,
}
