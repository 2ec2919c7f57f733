// Stands in for the netDxf package's DxfVersion: the $ACADVER of a file, oldest first.
namespace netDxf.Header
{
    public enum DxfVersion
    {
        Unknown = 0,
        AutoCad10,
        AutoCad11,
        AutoCad12,
        AutoCad13,
        AutoCad14,
        AutoCad2000,
        AutoCad2004,
        AutoCad2007,
        AutoCad2010,
        AutoCad2013,
        AutoCad2018,
    }
}
