// Stand-in for the MahApps.Metro.IconPacks namespace: VelviLin only imports it, so it holds no public member.
namespace MahApps.Metro.IconPacks
{
    internal static class IconPacksNamespace
    {
    }
}
