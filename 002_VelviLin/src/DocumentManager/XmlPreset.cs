/*
 * Groups six public string settings and two boolean flags, both initialized to true, in one
 * mutable object.
 */
namespace DocumentManager
{
    public class XmlPreset
    {
        public string Acte;
        public string Parcele;
        public string ArieLegala;

        public string Observatii;

        public string AdresaSpecifica;

        public string IEArea;

        public bool parcelaFromIE=true;

        public bool needsContrasem = true;
    }
}
