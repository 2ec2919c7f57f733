// Stand-in for MahApps.Metro's Controls.Dialogs namespace: VelviLin only imports it, so it holds no public member.
namespace MahApps.Metro.Controls.Dialogs
{
    internal static class DialogsNamespace
    {
    }
}
