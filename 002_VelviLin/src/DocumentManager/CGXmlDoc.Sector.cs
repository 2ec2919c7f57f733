using System;
using System.Collections.Generic;
using System.Linq;
using DxfClasses;

namespace DocumentManager
{
    public partial class CGXmlDoc
    {
        /// <summary>Legătura cu dosarul din lista sectorului, după NrDosar.</summary>
        public void RefreshDosarLink() =>
            dosar = string.IsNullOrWhiteSpace(NrDosar) ? null : CGDocManager.Instance.xmlDosarList.GetValueOrDefault(NrDosar.Trim());

        /// <summary>Aria terenului care cade în zona de intravilan; null când nu o atinge.</summary>
        public int? ArieIntravilanDinZona(FunctionLibrary.ZonaIntravilan zona)
        {
            if (land?.Vertices == null || land.Vertices.Count < 3) return null;
            int arie = (int)Math.Round(zona.ArieInZona(land), MidpointRounding.AwayFromZero);
            return arie > 0 ? arie : null;
        }

        /// <summary>Reașază parcelele pe aria de intravilan dată; null când aria e deja aceasta.</summary>
        public SchimbareIntravilan AplicaArieIntravilan(int arie)
        {
            if (ArieIntravilanParcele == arie) return null;
            var noi = AriiParcele.ReaseazaPeIntravilan(parcels, arie, parcels.Sum(p => p.Area));
            AriiParcele.PastreazaTarlaParcela(parcels, noi);
            parcels = noi;
            if (land.address != null) land.address.Intravilan = arie > 0;
            return new SchimbareIntravilan { Atribuire = arie > 0, Denegata = ArieIntravilanParcele != arie };
        }
    }
}
