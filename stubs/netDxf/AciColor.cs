// Stands in for the netDxf package's AciColor and Lineweight (only the members VelviLin calls).
namespace netDxf
{
    /// <summary>An AutoCAD colour index (0 by block, 256 by layer) or a true colour.</summary>
    public class AciColor
    {
        public AciColor(short index) { Index = index; }

        public AciColor(byte r, byte g, byte b)
        {
            Index = 7;
            R = r; G = g; B = b;
            UseTrueColor = true;
        }

        public AciColor(System.Drawing.Color color) : this(color.R, color.G, color.B) { }

        internal short Index { get; }
        internal byte R { get; }
        internal byte G { get; }
        internal byte B { get; }
        internal bool UseTrueColor { get; }

        public static AciColor ByLayer => new AciColor(256);
        public static AciColor Yellow => new AciColor(2);
        public static AciColor Green => new AciColor(3);
        public static AciColor Cyan => new AciColor(4);

        internal int TrueColor => (R << 16) | (G << 8) | B;

        internal static AciColor FromCodes(string index, string trueColor, short implicitIndex)
        {
            if (trueColor != null && int.TryParse(trueColor.Trim(), out int c))
                return new AciColor((byte)(c >> 16), (byte)(c >> 8), (byte)c);
            return new AciColor(index != null && short.TryParse(index.Trim(), out short i) ? System.Math.Abs(i) : implicitIndex);
        }
    }

    /// <summary>Line weight in hundredths of a millimetre (group code 370).</summary>
    public enum Lineweight : short
    {
        Default = -3,
        ByLayer = -1,
        W13 = 13,
        W20 = 20,
        W25 = 25,
        W30 = 30,
        W35 = 35,
        W40 = 40,
        W50 = 50,
        W100 = 100,
    }
}
