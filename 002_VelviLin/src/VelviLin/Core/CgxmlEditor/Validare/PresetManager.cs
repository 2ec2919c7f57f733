namespace DocumentManager;

/// <summary>Numele cu care simularea regulilor descrie schimbările, așa cum le citește validatorul.</summary>
public static class PresetManager
{
    /// <summary>Membrul „are apă” al adresei; modelul nu-l are, deci nu apare în schimbări.</summary>
    public const string ValApa = "Apa";

    public static class Calea
    {
        public const string AdaugaAtribut = "Entitate adăugată";
        public const string EliminaAtribut = "Entitate eliminată";
        public const string GrupAtributAct = "Act / ";
    }
}
