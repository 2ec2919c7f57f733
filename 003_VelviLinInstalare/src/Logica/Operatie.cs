namespace VelviLin.Instalare.Logica;

/// <summary>Ce face expertul: numele apar și în jurnal.</summary>
internal enum Operatie
{
    Instalare,
    Actualizare,
    Reparare,
    Modificare,
    Dezinstalare,
}

/// <summary>Etapele unei operații, în ordinea în care apar pe pagina de progres.</summary>
internal enum Etapa
{
    Pregatire,
    Runtime,
    Program,
    Configurare,
    Dezinstalare,
}
