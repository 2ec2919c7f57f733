/*
 * Plain data holders: an owner with text fields and its list of rows, each row keeping identifier,
 * sector, address and areas as strings.
 */
namespace A
{
    internal class Proprietar
    {
        public string Nume;
        public string DataNasterii;
        public string Observatii;
        /// <summary>
        /// Each owner starts with its own empty list, so rows can be added without a null check.
        /// </summary>
        public System.Collections.Generic.List<RandProprietar> Randuri = new System.Collections.Generic.List<RandProprietar>();
    }

    internal class RandProprietar
    {
        public string Identificator;
        public string Sector;
        public string AdresaTeren;
        public string ArieLegala;
        public string AriePosesie;
        /// <summary>
        /// Evaluated once per new row, at construction.
        /// </summary>
        public string Plansa = baa.cal.v();
    }
}
