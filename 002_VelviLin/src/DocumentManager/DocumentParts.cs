using System;
using System.Collections.Generic;
using System.Linq;

using static baa.cal;

namespace DocumentManager {

/// <summary>
/// Identifică un document-parte prin baza lui + numărul de parte.
/// Exemple:
///   "004829/1"   -> Baza="004829", Parte="1"
///   "CEC000304/2"-> Baza="CEC000304", Parte="2"
///   "004829"     -> Baza="004829", Parte=null
///   "CEC000305"  -> Baza="CEC000305", Parte=null
/// </summary>
public readonly struct IdentificatorParte {

    public string Baza { get; }
    public string? Parte { get; }

    public IdentificatorParte( string baza, string? parte ) {
        Baza = baza;
        Parte = parte;
    }

    /// <summary>True dacă ID-ul are un sufix de parte.</summary>
    public bool AreParte => Parte is not null;

    /// <summary>Numărul de parte sau null dacă nu există sau nu este numeric.</summary>
    public int? NumarParte => Parte is not null
                                 ? int.TryParse( Parte, out int nr ) ? nr : null
                                 : null;

    /// <summary>Pentru parte 1 (documentul “primar”).</summary>
    public bool EstePrimaParte => NumarParte == 1;

    /// <summary>
    /// Parsează un ID brut în componentele sale.
    /// Dacă ID-ul nu conține separatorul '/', sau baza este goală,
    /// întoarce ID-ul ca Bază cu Parte=null.
    /// Dacă sufixul nu este un număr de parte valid, Parte=null.
    /// </summary>
    public static IdentificatorParte Desparte( string? brut ) {
        // A null or blank input gives the fallback base from v() with no part.
        if( string.IsNullOrWhiteSpace( brut ) )
            return new IdentificatorParte( v(), null );

        string s = brut.Trim();
        int idx = s.IndexOf( '/' );

        if( idx < 0 )
            return new IdentificatorParte( s, null );

        // Only the first '/' splits the id, so in "A/1/2" the suffix is "1/2", which is not a
        // valid part number, and the result is Baza="A", Parte=null.
        string bazaSuspect = s[ ..idx ].Trim();
        string sufix = s[ ( idx + 1 ).. ].Trim();

        // An id such as "/3" has an empty base, so the whole trimmed string is kept as Baza
        // instead of producing an empty key.
        if( bazaSuspect.Length == 0 )
            return new IdentificatorParte( s, null );

        return new IdentificatorParte(
            baza: bazaSuspect,
            parte: EsteNumarDeParte( sufix ) ? sufix : null
        );
    }

    /// <summary>
    /// Verifică dacă sufixul este un număr de parte valid.
    /// Cifra admisă: 1..<see cref="MaximNumarParte"/>.
    /// </summary>
    public static bool EsteNumarDeParte( string sufix ) {
        if( string.IsNullOrWhiteSpace( sufix ) ) return false;
        // The length check runs before parsing, so a suffix like "007" or a very long digit run is
        // rejected without ever reaching int.TryParse.
        if( sufix.Length > 2 ) return false;          // maximum "99"

        // Checking char.IsDigit first rejects signs and spaces that int.TryParse would accept, for
        // example "+1" or " 1".
        return sufix.All( char.IsDigit ) &&
               int.TryParse( sufix, out int v ) &&
               v >= 1 && v <= MaximNumarParte;
    }

    /// <summary>Valoarea maximă admisă a numărului de parte.</summary>
    private const int MaximNumarParte = 99;
}

/// <summary>
/// Un grup logic de documente-parte cu aceeași bază.
/// </summary>
public sealed class GrupParti {

    public GrupParti( TipGrupParti tip, string cheie, List<CGXmlDoc> parti ) {
        Tip = tip;
        Cheie = cheie;
        Parti = parti;
    }

    /// <summary>Tipul grupului.</summary>
    public TipGrupParti Tip { get; }

    /// <summary>Baza comună a documentelor din grup.</summary>
    public string Cheie { get; }

    /// <summary>Documentele-parte din grup.</summary>
    public List<CGXmlDoc> Parti { get; }

    /// <summary>True dacă grupul are cel puțin 2 documente și toate au un număr de parte valid.</summary>
    public bool EsteImpartit => Parti.Count > 1 &&
                                Parti.All( EsteParte );

    /// <summary>Verifică dacă documentul are un număr de parte valid.</summary>
    public bool EsteParte( CGXmlDoc doc ) {
        // The part number is taken from IEPieceNr or dosarPieceNR depending on Tip, so the same
        // document can count as a part in one group type and not in another.
        string? nr = NumarParte( doc );
        return IdentificatorParte.EsteNumarDeParte( nr );
    }

    /// <summary>Suma ariilor tuturor părților.</summary>
    public int ArieMasurataTotala => Parti.Sum( d => d.land.Area );

    /// <summary>Documentul cu partea 1 (sau null dacă nu există exact unul).</summary>
    public CGXmlDoc? PrimaParte {
        get {
            // PrimaParte returns null when no document or more than one document carries part 1,
            // so callers cannot tell a missing first part from a duplicated one.
            var la = Parti.Where( EstePrimaParte ).ToList();
            return la.Count == 1 ? la[ 0 ] : null;
        }
    }

    /// <summary>ID-urile celorlalte documente din grup, sortate crescător.</summary>
    public List<int> CelelalteParti( CGXmlDoc parte )
        => Parti.Where( d => d.ID != parte.ID )
                 .Select( d => d.ID )
                 .OrderBy( i => i )
                 .ToList();

    /// <summary>
    /// Numărul de parte al documentului, după tipul grupului.
    ///   Tip Ie -> <see cref="CGXmlDoc.IEPieceNr"/>
    ///   altfel        -> <see cref="CGXmlDoc.dosarPieceNR"/>
    /// </summary>
    public string? NumarParte( CGXmlDoc doc )
        => NumarParte( Tip, doc );

    public static string? NumarParte( TipGrupParti tip, CGXmlDoc doc )
        => tip == TipGrupParti.Ie ? doc.IEPieceNr : doc.dosarPieceNR;

    public bool EstePrimaParte( CGXmlDoc doc ) {
        string? p = NumarParte( doc );
        // Parsing the number makes "01" count as part 1 as well as "1".
        return p is not null && int.TryParse( p, out var v ) && v == 1;
    }

    /// <summary>Descriere scurtă a grupului.</summary>
    public string Descriere => Tip == TipGrupParti.Ie
        ? Hv() + Cheie
        : Jn() + Cheie;
}

/// <summary>După ce se grupează documentele-parte: IE-ul (cu IEPieceNr) sau numărul de dosar (cu dosarPieceNR).</summary>
public enum TipGrupParti { Dosar, Ie }

/// <summary>Separatorul listelor de ID-uri din mesaje și note.</summary>
public static class Constanta {
    public const string SeparatorLista = ", ";
}

public sealed class OffsetIdException : Exception {
    public OffsetIdException( string mesaj ) : base( mesaj ) { }
}

}
