using System.Collections.Generic;
using System.IO;
using System.Linq;
using ConfigLoader;
using DxfClasses;
using netDxf;

namespace DocumentManager
{
    /// <summary>
    /// Partea de desen: desenul documentului (&lt;sector&gt;/dxfFolder/&lt;ID&gt;.dxf) are conturul
    /// imobilului în layer-ul de contururi și numărul de dosar sau IE-ul (cu partea, "004829/1")
    /// în layer-ul de NrDosar.
    /// </summary>
    public partial class CGXmlDoc
    {
        private string CaleDesen => CGDxfPath ?? (Config.districtPath != null && Config.values.TryGetValue("dxfFolder", out var folder)
            ? Path.Combine(Config.districtPath, folder, ID + ".dxf") : null);

        private DxfDocument Desen() => CaleDesen is { } cale && File.Exists(cale) ? DxfDocument.Load(cale) : null;

        /// <summary>Null când documentul nu are desen. Citește doar fișierul, deci merge în paralel.</summary>
        public IdentitateDesen? CitesteIdentitateaDinDesen()
        {
            var desen = Desen();
            if (desen == null) return null;
            string layer = Config.values.GetValueOrDefault(baa.cal.iK());
            var identitate = new IdentitateDesen();
            foreach (var text in desen.Entities.Texts.Where(t => t.Layer.Name == layer && !string.IsNullOrWhiteSpace(t.Value)))
            {
                // Un număr e numărul dosarului; altfel textul e un IE.
                var id = IdentificatorParte.Desparte(text.Value);
                if (id.Baza.All(char.IsDigit))
                {
                    identitate.NrDosar ??= id.Baza;
                    identitate.dosarPieceNR ??= id.Parte;
                }
                else
                {
                    identitate.ieDesen ??= id.Baza;
                    identitate.IEPieceNr ??= id.Parte;
                }
            }
            return identitate;
        }

        /// <summary>Calea desenului și identitatea din el.</summary>
        public void LoadDxfBaseInfo()
        {
            if (CaleDesen is { } cale && File.Exists(cale)) CGDxfPath = cale;
            if (CitesteIdentitateaDinDesen() is { } identitate) AplicaIdentitatea(identitate);
        }

        /// <summary>Refă documentul din desen: conturul terenului și o parcelă cu toată aria.</summary>
        public void LoadDxfToCG()
        {
            LoadDxfBaseInfo();
            land = new Land { landId = ID };
            buildings = new();
            registrations = new();
            UpdateGeometries(false);
            parcels = new() { new Parcel(land.Area, AriiParcele.UseCatImplicit(), false, "1") };
        }

        /// <summary>Conturul terenului se ia din desen; cu <paramref name="adaptCGXml"/>, parcelele se aduc la noua arie.</summary>
        public void UpdateGeometries(bool adaptCGXml)
        {
            string layer = Config.values.GetValueOrDefault(baa.cal.ie());
            var contur = Desen()?.Entities.Polylines2D.FirstOrDefault(p => p.IsClosed && p.Layer.Name == layer);
            if (contur == null) return;
            land.SetPolyline(new Polyline(contur.Vertexes.Select((v, i) => new Vertex(v.Position.X, v.Position.Y, i + 1)).ToList()));
            if (adaptCGXml && parcels.Count > 0) AriiParcele.AjusteazaLaTotal(parcels, land.Area);
        }
    }
}
