using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DxfClasses;

namespace DocumentManager
{
    /// <summary>
    /// Documentul CGXML al unui imobil din sector: conținutul (din fișier sau din nodul
    /// <c>&lt;doc id=...&gt;</c> al bazei de date), identitatea din desen și calea desenului.
    /// </summary>
    public partial class CGXmlDoc : Document
    {
        public int ID { get; set; }
        public string NrDosar;
        public Dosar dosar;
        public string dosarPieceNR;
        public string IEPieceNr;
        public string ieDesen;
        public string CGDxfPath { get; set; }
        public string CGXmlPath { get; set; }

        public CGXmlDoc() { }

        public CGXmlDoc(int id)
        {
            ID = id;
            land.landId = id;
        }

        /// <summary>IE-ul din desen, altfel cel din document.</summary>
        public override string IeEfectiv => !string.IsNullOrWhiteSpace(ieDesen) ? ieDesen : electronicID;

        public int ArieIntravilanParcele => parcels.Where(p => p.intravilan).Sum(p => p.Area);

        /// <summary>Identitatea citită din desen: dosarul și IE-ul, fiecare cu numărul de parte.</summary>
        public struct IdentitateDesen
        {
            public string NrDosar;
            public string dosarPieceNR;
            public string ieDesen;
            public string IEPieceNr;
        }

        public class SchimbareIntravilan
        {
            /// <summary>Documentul intră (true) sau iese (false) din intravilan.</summary>
            public bool Atribuire;
            /// <summary>Parcelele nu au putut primi toată aria cerută.</summary>
            public bool Denegata;
        }

        #region Citire și scriere

        /// <summary>Citește o rădăcină CGXML sau un nod <c>&lt;doc&gt;</c> al bazei de date.</summary>
        public void LoadFrom(XElement radacina)
        {
            FormatCgxml.Citeste(radacina, this);
            var ieActiv = radacina.Attribute("ieActiv");
            ActiveIeID = ieActiv != null ? (bool)ieActiv : !string.IsNullOrWhiteSpace(electronicID);
            CGDxfPath = (string)radacina.Attribute("dxf") ?? CGDxfPath;
        }

        public void LoadFromFile(string path, XDocument loaded = null)
        {
            loaded ??= XDocument.Load(path);
            LoadFrom(loaded.Root ?? throw new InvalidDataException(path));
            CGXmlPath = path;
        }

        /// <summary>Scrie fișierul CGXML; <paramref name="appDate"/>, dată, completează data cererii lipsă.</summary>
        public void SaveTo(string path, string appDate)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir!);
            new XDocument(new XDeclaration("1.0", "utf-8", "yes"), FormatCgxml.Scrie(this, new XElement("CGXML"), appDate)).Save(path);
        }

        #endregion

        #region Baza de date

        public XElement ToDatabaseNode()
        {
            var nod = new XElement("doc", new XAttribute("id", ID), ToDbAttributes(), new XAttribute("ieActiv", ActiveIeID));
            if (CGDxfPath != null) nod.Add(new XAttribute("dxf", CGDxfPath));
            return FormatCgxml.Scrie(this, nod);
        }

        /// <summary>Atributele de identitate ale nodului din baza de date.</summary>
        public IEnumerable<XAttribute> ToDbAttributes() => new[]
        {
            new XAttribute("nrDosar", NrDosar ?? ""),
            new XAttribute("dosarPieceNR", dosarPieceNR ?? ""),
            new XAttribute("ieDesen", ieDesen ?? ""),
            new XAttribute("IEPieceNr", IEPieceNr ?? ""),
        };

        /// <summary>Fals când nodul nu are identitatea: atunci ea se citește din desen.</summary>
        public bool IncarcaIdentitateaDinBazaDeDate(XElement nod)
        {
            if (nod.Attribute("nrDosar") == null) return false;
            static string Val(XElement n, string a) => string.IsNullOrEmpty((string)n.Attribute(a)) ? null : (string)n.Attribute(a);
            AplicaIdentitatea(new IdentitateDesen
            {
                NrDosar = Val(nod, "nrDosar"),
                dosarPieceNR = Val(nod, "dosarPieceNR"),
                ieDesen = Val(nod, "ieDesen"),
                IEPieceNr = Val(nod, "IEPieceNr"),
            });
            return true;
        }

        public void AplicaIdentitatea(IdentitateDesen identitate)
        {
            NrDosar = identitate.NrDosar;
            dosarPieceNR = identitate.dosarPieceNR;
            ieDesen = identitate.ieDesen;
            IEPieceNr = identitate.IEPieceNr;
        }

        #endregion

        #region Id-uri

        /// <summary>Mută terenul pe alt id, cu legăturile înscrierilor către el.</summary>
        public void MutaPeId(int id)
        {
            int vechi = land.landId;
            land.landId = id;
            foreach (var x in registrations.SelectMany(r => r.registrationXEntities ?? new()))
                if (x.reffrId == vechi && string.Equals(x.type, FormatCgxml.TipTeren, StringComparison.OrdinalIgnoreCase))
                    x.reffrId = id;
        }

        /// <summary>Aliniază id-ul documentului și al terenului la <paramref name="id"/> (numele fișierului importat).</summary>
        public void RealignIds(int id)
        {
            ID = id;
            MutaPeId(id);
        }

        #endregion
    }
}
