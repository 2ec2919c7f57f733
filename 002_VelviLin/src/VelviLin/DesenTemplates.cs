using System;
using System.IO;

namespace VelviLin
{
    /// <summary>
    /// Șabloanele de planșă ale districtului deschis: câte un fișier DXF în folderul districtului.
    /// </summary>
    internal static class DesenTemplates
    {
        private static string Cale(string nume) => Path.Combine(ConfigLoader.Config.districtPath, nume + ".dxf");

        public static string Plansa_A() => Cale("Plansa_A");
        public static string Plansa_A_Alba() => Cale("Plansa_A_Alba");
        public static string Plansa_A3() => Cale("Plansa_A3");
        public static string Plansa_A3_Alba() => Cale("Plansa_A3_Alba");
        public static string Plansa_A4() => Cale("Plansa_A4");
        public static string Plansa_A4_Alba() => Cale("Plansa_A4_Alba");
        public static string Plansa_Extra() => Cale("Plansa_Extra");
    }
}
