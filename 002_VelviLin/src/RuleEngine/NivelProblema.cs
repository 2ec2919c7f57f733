namespace VelviLin.Core.CgxmlEditor;

/// <summary>Gravitatea unei probleme a documentului CGXML, crescatoare: Max() da cea mai grava.</summary>
public enum NivelProblema { Informare, Avertisment, Eroare }
