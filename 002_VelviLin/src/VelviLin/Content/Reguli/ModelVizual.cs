using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VelviLin.Content.Reguli
{
    /// <summary>Bază pentru modelele legate la interfața Reguli.</summary>
    public abstract class ModelVizual : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters need not pass it.
        /// </summary>
        protected void Anunta([CallerMemberName] string? nume = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nume));

        /// <summary>Setează proprietatea și anunță schimbarea.</summary>
        protected bool Schimba<T>(ref T camp, T valoare,
            [CallerMemberName] string? nume = null)
        {
            // An equal value returns false without raising PropertyChanged, which avoids needless
            // refreshes of bound controls.
            if (EqualityComparer<T>.Default.Equals(camp, valoare))
                return false;
            camp = valoare;
            Anunta(nume);
            return true;
        }
    }

    /// <summary>
    /// O insignă de stare — text ca un badge colorat, plus (opțional) o
    /// explicație.
    /// </summary>
    public sealed record InsignaReguli(string Text, CuloareInsigna Culoare,
        string? Explicatie = null);

    /// <summary>Culoarea unei insigne, după rostul ei.</summary>
    public enum CuloareInsigna { Neutru, Info, Succes, Accent, Avertisment, Eroare }
}
