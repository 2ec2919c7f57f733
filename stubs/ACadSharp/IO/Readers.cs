// Stands in for the ACadSharp package's DxfReader, DxfWriter and DwgReader. DXF older than R13 is
// read through the netDxf stand-in's reader; DWG, which nothing here reads, is reported as unsupported.
using System;
using System.IO;

namespace ACadSharp.IO
{
    public class DxfReader : IDisposable
    {
        private readonly Stream _stream;

        public DxfReader(Stream stream) { _stream = stream; }

        public CadDocument Read() => new CadDocument(netDxf.DxfDocument.ReadLegacy(_stream));

        public void Dispose() { }
    }

    public class DwgReader : IDisposable
    {
        public DwgReader(Stream stream) { }

        public CadDocument Read() => throw new NotSupportedException("Reading DWG files is not supported; save the drawing as DXF.");

        public void Dispose() { }
    }

    public class DxfWriter : IDisposable
    {
        private readonly Stream _stream;
        private readonly CadDocument _document;

        public DxfWriter(Stream stream, CadDocument document, bool binary)
        {
            _stream = stream;
            _document = document;
        }

        public void Write()
        {
            if (_document.Header.Version == ACadVersion.AC1027) _document.Drawing.Write(_stream, "AC1027");
            else _document.Drawing.Write(_stream);
        }

        public void Dispose() { }
    }
}
