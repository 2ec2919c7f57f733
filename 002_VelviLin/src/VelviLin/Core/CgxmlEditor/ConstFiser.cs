/*
 * Provides a fixed set of static string properties that the CGXML editor code reads by name. Every
 * getter returns an empty literal, holds no state and has no side effects. Reading them in any
 * order, or from any thread, therefore gives the same result each time.
 */
namespace VelviLin.Constante;

/// <summary>
/// Tabelul ascuns de șiruri, sub forma de proprietăți cu care îl cheamă editorul CGXML. Tabelul nu
/// are conținut: fiecare text e gol.
/// </summary>
internal static class ConstFiser
{
    /// <summary>
    /// Several names differ only by letter case, such as Bbr and BbR or ce and cE. C# treats these
    /// as separate members, so any rename or reference must match the exact casing.
    /// </summary>
    public static string aca => "";
    public static string aq => "";
    public static string az => "";
    public static string BBg => "";
    public static string BbM => "";
    public static string Bbq => "";
    public static string BbR => "";
    public static string Bbr => "";
    public static string BhA => "";
    public static string Bjq => "";
    public static string BjR => "";
    public static string Bjr => "";
    public static string BjS => "";
    public static string Bjs => "";
    public static string BjT => "";
    public static string Bjt => "";
    public static string BjU => "";
    public static string Bju => "";
    public static string BjV => "";
    public static string Bjv => "";
    public static string BjW => "";
    public static string Bjw => "";
    public static string BjX => "";
    public static string Bjx => "";
    public static string BjY => "";
    public static string Bjy => "";
    public static string BjZ => "";
    public static string Bjz => "";
    public static string BKA => "";
    public static string BKa => "";
    public static string BKB => "";
    public static string BKb => "";
    public static string BKC => "";
    public static string BKc => "";
    public static string BKD => "";
    public static string bL => "";
    public static string bO => "";
    public static string cE => "";
    public static string ce => "";
    public static string cF => "";
    public static string cf => "";
    public static string cG => "";
    public static string cg => "";
    public static string cH => "";
    public static string ch => "";
    public static string cI => "";
    public static string ci => "";
    public static string cJ => "";
    public static string cj => "";
    public static string cK => "";
    public static string ck => "";
    public static string cL => "";
    public static string cl => "";
    public static string cM => "";
    public static string cm => "";
    public static string cN => "";
    public static string cn => "";
    public static string cO => "";
    public static string cP => "";
    public static string cp => "";
    public static string cQ => "";
    public static string cq => "";
    public static string cR => "";
    public static string cS => "";
    public static string dS => "";
    public static string Fe => "";
    public static string Fj => "";
    public static string FK => "";
    public static string fO => "";
    public static string Fr => "";
    public static string Fs => "";
    public static string gj => "";
    public static string gN => "";
    public static string Nz => "";
    public static string oJ => "";
    /// <summary>
    /// Because these are expression-bodied properties on a static class, they need no instance and
    /// there is no initialization step to run before first use.
    /// </summary>
    public static string SZ => "";
}
