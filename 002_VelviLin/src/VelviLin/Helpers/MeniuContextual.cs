using System.Windows.Controls;

namespace VelviLin.Helpers
{
    /// <summary>Meniurile contextuale construite din cod (arborele de fișiere).</summary>
    public static class MeniuContextual
    {
        /// <summary>Adaugă o comandă: titlul, textul din dreapta (scurtătura ori o explicație) și acțiunea.</summary>
        public static void AddWithIcon(this ItemCollection items, string header, string? detaliu, bool activ, Action actiune)
        {
            var item = new MenuItem { Header = header, InputGestureText = detaliu ?? "", IsEnabled = activ };
            item.Click += (_, _) => actiune();
            items.Add(item);
        }

        public static void AddSeparator(this ItemCollection items) => items.Add(new Separator());
    }
}
