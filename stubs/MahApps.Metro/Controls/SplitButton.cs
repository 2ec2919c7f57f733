// Stand-in for MahApps.Metro's SplitButton: VelviLin only names the type (a using alias), so a plain WPF ComboBox serves.
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    public class SplitButton : ComboBox
    {
    }
}
