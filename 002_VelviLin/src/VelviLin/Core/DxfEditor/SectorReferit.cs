using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using VelviLin.Core.Sectoare;
using netDxf;
using netDxf.Entities;

namespace VelviLin.Core.DxfEditor
{
    /// <summary>Un sector încărcat în fereastra de editare — plansa principală sau una în referință.</summary>
    public sealed class SectorReferit : INotifyPropertyChanged
    {
        private bool _isModified;
        private bool _blocat = true;
        private bool _vizibil = true;
        private string _prefix;

        /// <summary>Layerele ascunse din acest sector, după nume, fără deosebire între majuscule și minuscule.</summary>
        public HashSet<string> LayereAscunse { get; } = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>Entitățile sectorului care nu se arată, comparate după referință.</summary>
        public HashSet<EntityObject> Ascunse { get; } = new HashSet<EntityObject>(ReferenceEqualityComparer.Instance);

        public SectorReferit(InfoSector sector, DxfDocument document, string caleDxf, System.DateTime stampDisc)
        {
            Sector = sector;
            Document = document;
            // The path is stored absolute, so SchimbatPeDisc and state lookups see one form
            // whatever relative path was passed in.
            CaleDxf = System.IO.Path.GetFullPath(caleDxf);
            StampDisc = stampDisc;
            // The prefix starts as the sector's short name, so Titlu shows only the label until a
            // collision renames it.
            _prefix = sector.Scurt;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public InfoSector Sector { get; internal set; }
        public string Folder => Sector.Folder;
        public string Eticheta => Sector.Eticheta;

        public DxfDocument Document { get; internal set; }
        public string CaleDxf { get; internal set; }

        /// <summary>Data ultimei scrieri a fișierului de pe disc, reținută la încărcare.</summary>
        public System.DateTime StampDisc { get; internal set; }

        /// <summary>Documentul sectorului a fost modificat de la încărcare.</summary>
        public bool IsModified
        {
            get => _isModified;
            internal set => Set(ref _isModified, value);
        }

        /// <summary>Blocat — nu poate primi click-uri pe entități.</summary>
        public bool Blocat
        {
            get => _blocat;
            set => Set(ref _blocat, value);
        }

        /// <summary>Vizibil — randat sau nu, ca entitățile să nu se amestece cu desenul curent.</summary>
        public bool Vizibil
        {
            get => _vizibil;
            set => Set(ref _vizibil, value);
        }

        /// <summary>
        /// Prefixul din titlul sectorului — implicit scurtul sectorului; se schimbă dacă se ciocnește cu al altui sector încărcat.
        /// </summary>
        public string Prefix
        {
            get => _prefix;
            internal set
            {
                // Titlu is derived from Prefix, so it gets its own change notice only when the
                // prefix really changed.
                if (Set(ref _prefix, value)) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Titlu)));
            }
        }

        /// <summary>Eticheta sectorului, precedată de prefix cînd acesta diferă de scurtul sectorului.</summary>
        public string Titlu => Prefix == Sector.Scurt ? Eticheta : Prefix + "/" + Eticheta;

        /// <summary>Traducerea layerelor de reper ale sectorului față de plansa curentă.</summary>
        internal TraducereLayere Traducere { get; set; }

        /// <summary>Setul de entități ascunse a fost calculat cel puțin o dată.</summary>
        internal bool CeSeVedeStabilit { get; private set; }

        /// <summary>Reface setul de entități ascunse al sectorului — din lista dată ori după rolurile de layer ale sectorului.</summary>
        internal void ReflectaObiectele(IEnumerable<EntityObject> ascunse = null)
        {
            // A null list means the hidden set is rebuilt from the sector's layer roles; an empty
            // list shows everything.
            var noi = ascunse ?? FiltruSectorInrudit.Ascunse(Document, Sector.Roluri);
            // The set is cleared and refilled in place, because the property has no setter and
            // callers may hold the instance.
            Ascunse.Clear();
            Ascunse.UnionWith(noi);
            CeSeVedeStabilit = true;
        }

        /// <summary>Entitatea se vede dacă nu este în setul de entități ascunse al sectorului.</summary>
        public bool SeVede(EntityObject entitate) => !Ascunse.Contains(entitate);

        /// <summary>
        /// A missing file counts as unchanged; otherwise any different write time, earlier or
        /// later, counts as changed.
        /// </summary>
        public bool SchimbatPeDisc => System.IO.File.Exists(CaleDxf)
            && System.IO.File.GetLastWriteTimeUtc(CaleDxf) != StampDisc;

        private bool Set<T>(ref T camp, T val, [CallerMemberName] string prop = null)
        {
            // Equal values raise no event and return false, which lets Prefix skip its extra Titlu
            // notice.
            if (EqualityComparer<T>.Default.Equals(camp, val)) return false;
            camp = val;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
            return true;
        }
    }
}
