 /*
  * Provides change notification for model classes: Seteaza stores a value and raises
  * PropertyChanged through Anunta, and both use the calling property's name by default.
  */
 using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace VelviLin.Core.CgxmlEditor
{
    // --------------------------------------------------------------------------------------
    // Observabil – baza tuturor clasei model
    // --------------------------------------------------------------------------------------

    public abstract class Observabil : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        protected void Anunta([CallerMemberName] string? nume = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nume));

        protected bool Seteaza<T>(ref T camp, T valoare, [CallerMemberName] string? nume = null)
        {
            // Default equality decides: an equal value changes nothing, raises no event and
            // returns false, which callers use to skip announcing dependent properties.
            if (EqualityComparer<T>.Default.Equals(camp, valoare))
            {
                return false;
            }

            camp = valoare;
            Anunta(nume);
            return true;
        }
    }
}
