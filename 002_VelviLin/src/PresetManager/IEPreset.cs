using System.Xml.Linq;
using DxfClasses;

namespace PresetManager
{
    /// <summary>Un IE descărcat: un fișier CGXML cu imobilul așa cum e în cartea funciară.</summary>
    public class IEPreset : Document
    {
        public bool ShowMessages = true;

        public void Load(string path)
        {
            FormatCgxml.Citeste(XElement.Load(path), this);
            ActiveIeID = !string.IsNullOrWhiteSpace(electronicID);
        }
    }
}
