namespace VelviLin.Core.PdfEditor.Semnare
{
    /// <summary>Documentul PDF după pregătirea pentru semnare: octeții + fereastra <c>/Contents</c>.</summary>
    public sealed class DocumentDeSemnat
    {
        /// <summary>
        /// Callers must ensure 0 &lt;= inceput &lt;= sfarsit &lt;= octeti.Length, or the copies
        /// below throw.
        /// </summary>
        internal DocumentDeSemnat(byte[] octeti, int inceput, int sfarsit)
        { Octeti = octeti; Inceput = inceput; Sfarsit = sfarsit; }

        /// <summary>Octeții întregi ai documentului (fișierul pregătit, închis).</summary>
        public byte[] Octeti { get; }

        /// <summary>Unde începe hex-ul <c>/Contents</c> (inclusiv <c>&lt;</c>).</summary>
        public int Inceput { get; }

        /// <summary>Unde se termină (inclusiv <c>&gt;</c>) — ByteRange = [0, Inceput, Sfarsit, len−Sfarsit].</summary>
        public int Sfarsit { get; }

        /// <summary>Octeții DE SEMNAT: documentul fără container (interval rezervat hex).</summary>
        public byte[] DateDeSemnat()
        {
            // Example: 1000 bytes with Inceput 400 and Sfarsit 500 gives 900 bytes, namely 0..399
            // followed by 500..999.
            var r = new byte[Octeti.Length - (Sfarsit - Inceput)];
            Buffer.BlockCopy(Octeti, 0, r, 0, Inceput);
            Buffer.BlockCopy(Octeti, Sfarsit, r, Inceput, Octeti.Length - Sfarsit);
            return r;
        }
    }

    public sealed class SpatiuInsuficientException : Exception
    {
        public int Necesar { get; }

        public SpatiuInsuficientException(int necesar) => Necesar = necesar;
    }
}
