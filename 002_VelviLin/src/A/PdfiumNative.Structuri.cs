/*
 * Declares sequential-layout structs and cdecl delegates that mirror PDFium's C structures and
 * callbacks. The field order here is the memory layout that crosses the native boundary.
 */
using System.Runtime.InteropServices;

namespace A;

// Structurile și callback-urile PDFium cerute de declarațiile din PdfiumNative, sub numele folosite de apelanți.

[StructLayout(LayoutKind.Sequential)]
internal struct FS_MATRIX
{
    /// <summary>
    /// The six matrix floats in order. Sequential layout keeps this order, so reordering the fields
    /// changes what the native side reads.
    /// </summary>
    public float A, B, C, D, E, F;
}

[StructLayout(LayoutKind.Sequential)]
internal struct FS_RECTF
{
    public float Left, Top, Right, Bottom;
}

[StructLayout(LayoutKind.Sequential)]
internal struct FS_SIZEF
{
    public float Width, Height;
}

[StructLayout(LayoutKind.Sequential)]
internal struct FS_POINTF
{
    public float X, Y;
}

[StructLayout(LayoutKind.Sequential)]
internal struct FS_QUADPOINTSF
{
    public float X1, Y1, X2, Y2, X3, Y3, X4, Y4;
}

[StructLayout(LayoutKind.Sequential)]
internal struct FPDF_IMAGEOBJ_METADATA
{
    public uint Width, Height;
    public float HorizontalDpi, VerticalDpi;
    public uint BitsPerPixel;
    public int Colorspace;
    public int MarkedContentId;
}

/// <summary>FPDF_FILEWRITE: versiunea și callback-ul WriteBlock (<see cref="PdfiumFileWriter"/>).</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct FPDF_FILEWRITE
{
    public int Version;
    /// <summary>
    /// A native function pointer with a PdfiumFileWriter signature. If it is made from a managed
    /// delegate, that delegate must stay reachable for as long as native code can call it.
    /// </summary>
    public nint WriteBlock;
}

/// <summary>FPDF_FILEACCESS: lungimea, callback-ul GetBlock (<see cref="GetBlockDelegate"/>) și parametrul lui.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct FPDF_FILEACCESS
{
    public uint FileLen;
    public nint GetBlock;
    /// <summary>
    /// Opaque value stored next to GetBlock. GetBlockDelegate receives it as its first argument.
    /// </summary>
    public nint Param;
}

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int PdfiumFileWriter(nint client, nint date, uint marime);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate int GetBlockDelegate(nint param, uint pozitie, nint tampon, uint marime);
