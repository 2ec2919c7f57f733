namespace VelviLin.CitireActe.ModA.Tipuri;

/// <summary>Alinierea textului unui element.</summary>
public enum Aliniere { Stanga, Centru, Dreapta }

/// <summary>Felul unui element tipărit.</summary>
public enum TipElement { Text, Valoare, Grafica }

/// <summary>Felul unei grafici de pe act.</summary>
public enum TipGrafica { Fotografie, Semnatura, Stampila, Sigiliu }

/// <summary>Rolul fontului unui element.</summary>
public enum RolFont { Eticheta, Valoare }

/// <summary>Formatul fizic al actului (ISO/IEC 7810).</summary>
public enum FormatFizic { Id1, Id2, Id3 }

/// <summary>Din ce se derivă un câmp netipărit.</summary>
public enum SursaDerivata { Cnp }

/// <summary>Forma naționalității în MRZ.</summary>
public enum NationalitateMrz { Alfa3 }

/// <summary>Forma numărului de document în MRZ: seria (2 litere) + 6 cifre, sau 9 caractere libere
/// (noua carte de identitate).</summary>
public enum NumarDocumentMrz { SerieNumar, NouaCartePf }

/// <summary>Ce poartă câmpul opțional al MRZ.</summary>
public enum DateOptionaleMrz { Cnp, CnpIncadrat, CnpLaInceput, SSiUltimele6, Gol }

/// <summary>Așezarea unei adrese: liberă (fără județ obligatoriu) sau domiciliul/reședința de pe act.</summary>
public enum AsezareAdresa { Libera, Domiciliu, Resedinta }
