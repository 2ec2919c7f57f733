namespace DocumentManager
{
    /// <summary>
    /// Dosarul unei cereri: actele (separate prin ';'), parcelele ("ARIE,CATEGORIE,INTRAVILAN;..."),
    /// ariile și restul datelor presetului.
    /// </summary>
    public class Dosar
    {
        public string NrDosar;
        public string Acte;
        public string Parcele;
        public string ArieLegala;
        public string AriePosesie;
        public string Observatii;
        public string AdresaSpecifica;
        public string IE;
        public string IEArea;

        /// <summary>Valorile null lasă câmpul neschimbat.</summary>
        public void UpdateDosar(string nr, string acte, string parcele, string arieLegala, string ariePosesie,
            string observatii, string adresaSpecifica, string ie, string ieArea)
        {
            NrDosar = nr ?? NrDosar;
            Acte = acte ?? Acte;
            Parcele = parcele ?? Parcele;
            ArieLegala = arieLegala ?? ArieLegala;
            AriePosesie = ariePosesie ?? AriePosesie;
            Observatii = observatii ?? Observatii;
            AdresaSpecifica = adresaSpecifica ?? AdresaSpecifica;
            IE = ie ?? IE;
            IEArea = ieArea ?? IEArea;
        }
    }
}
