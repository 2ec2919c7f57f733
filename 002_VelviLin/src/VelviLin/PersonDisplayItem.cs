/*
 * Pairs a DxfClasses.Person instance with a separately settable display-name string.
 */
namespace VelviLin
{
    internal class PersonDisplayItem
    {
        public DxfClasses.Person Person { get; set; }
        public string DisplayName { get; set; }
    }
}
