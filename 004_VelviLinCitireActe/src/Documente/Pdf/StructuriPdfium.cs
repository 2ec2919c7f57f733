using System.Runtime.InteropServices;

namespace VelviLin.CitireActe.Documente.Pdf;

/// <summary>FS_MATRIX din fpdfview.h: a b c d e f.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct FsMatrix
{
    public float A, B, C, D, E, F;
}

/// <summary>FPDF_IMAGEOBJ_METADATA din fpdf_edit.h.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct FpdfImageObjMetadata
{
    public uint Width;
    public uint Height;
    public float HorizontalDpi;
    public float VerticalDpi;
    public uint BitsPerPixel;
    public int Colorspace;
    public int MarkedContentId;
}
