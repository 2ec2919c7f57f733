using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using VelviLin.Instalare.Logica;

namespace VelviLin.Instalare.Pagini
{
    /// <summary>
    /// O pagină a expertului. Fereastra nu știe nimic despre conținut: întreabă pagina
    /// curentă ce note are (text, dacă poate continua, ce butoane arată) și îi cheamă
    /// metodele cu efecte. Pagina lucrează pe Expert.
    /// </summary>
    public class Pagina : UserControl
    {
        /// <summary>
        /// Assigned by the window after construction; pages read it only from LaIntrare and
        /// handlers, never in the constructor.
        /// </summary>
        internal Expert Expert { get; set; }
        internal FereastraPrincipala Fereastra { get; set; }

        /// <summary>Textul butonului principal: Continuă, Instalează, Dezinstalează…</summary>
        public virtual string TextInainte => "Continuă";

        /// <summary>Butonul principal are o acțiune periculoasă.</summary>
        public virtual bool InainteEstePericol => false;

        /// <summary>Dacă butonul principal e activ.</summary>
        public virtual bool PoateInainte => true;

        public virtual bool ArataInainte => true;
        public virtual bool ArataInapoi => true;
        public virtual bool ArataAnuleaza => true;
        public virtual bool PoateAnula => true;

        /// <summary>Pagina se poate schimba singură (licența e bifată, progresul avansează).</summary>
        public event EventHandler? StareSchimbata;

        /// <summary>
        /// Pages raise this when their own state changes, so the window re-reads the PoateInainte,
        /// TextInainte and Arata* values.
        /// </summary>
        protected void AnuntaStarea() => StareSchimbata?.Invoke(this, EventArgs.Empty);

        /// <summary>
        /// Called each time the page is shown, so it must rebuild all displayed text from Expert
        /// rather than assume it is the first visit.
        /// </summary>
        public virtual void LaIntrare() { }

        /// <returns><see langword="false"/> = rămâne pe pagina curentă.</returns>
        public virtual Task<bool> LaInainteAsync() => Task.FromResult(true);

        /// <returns><see langword="false"/> = continuă anularea.</returns>
        public virtual Task<bool> LaAnulareAsync() => Task.FromResult(false);
    }
}
