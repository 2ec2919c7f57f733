/*
 * Keeps per-category correction tables that map a wrong value to its correct one, loaded from an
 * XML dictionary file in the user's folder and saved back whenever a new answer is learned.
 * Resolve first looks in the table for the given category. On a miss, ResolveFromUser shows a
 * choice dialog over the options that DataLoader holds for that category, and AddRemember stores
 * the answer both in memory and in the file. Short forms of long text follow the same
 * cache-then-ask path through LookupShort, ResolveNameShort and RememberShort, stored as SCURTARE
 * elements. The remaining methods use the same ResolveDataWindow to ask about a person's type,
 * pick between persons sharing a CNP, or edit a duplicate deed, and they switch to the UI
 * dispatcher when called from another thread.
 */
using ConfigLoader;
using VelviLin;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace A
{
    internal class DataResolver
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds the single shared instance on the first read
        /// of Instance, and concurrent first reads still get that same object.
        /// </summary>
        private static readonly System.Lazy<DataResolver> _instance = new System.Lazy<DataResolver>(() => new DataResolver());
        public static DataResolver Instance => _instance.Value;
        /// <summary>
        /// Holds the loaded XML tree so that learned answers can be appended to it and the whole
        /// file saved again; it stays null until Initialize runs.
        /// </summary>
        private XDocument doc;
        /// <summary>
        /// Each table maps a wrong value to its correction for one element name of the dictionary
        /// file, with exact, case-sensitive key matching; all of them start empty until
        /// LoadDictionary fills them.
        /// </summary>
        public Dictionary<string,string> RightNameResolved = new Dictionary<string,string>();
        public Dictionary<string,string> RegistrationTypeResolved = new Dictionary<string,string>();
        public Dictionary<string,string> TitleTypeResolved = new Dictionary<string,string>();
        public Dictionary<string,string> StreetTypeResolved = new Dictionary<string,string>();
        public Dictionary<string,string> DocTypeResolved = new Dictionary<string,string>();
        public Dictionary<string,string> UseCatResolved = new Dictionary<string,string>();
        public Dictionary<string,string> BuildDestResolved = new Dictionary<string,string>();
        public Dictionary<string,string> DistrictResolved = new Dictionary<string,string>();
        public Dictionary<string,string> CountryResolved = new Dictionary<string,string>();
        public Dictionary<string,string> IdCardTypeResolved = new Dictionary<string,string>();
        public Dictionary<string,string> QuotaTypeResolved = new Dictionary<string,string>();
        public Dictionary<string,string> CurrencyResolved = new Dictionary<string,string>();
        public Dictionary<string,string> ScurtariResolved = new Dictionary<string,string>();
        /// <summary>
        /// Element name for short-form entries, used both when loading the file and when
        /// RememberShort writes to it.
        /// </summary>
        private const string ElementScurtare = "SCURTARE";

        public DataResolver()
        { }
        /// <summary>
        /// Must run before any lookup: until it does, every table is empty and doc is null, and
        /// AddRemember reads doc.Root directly.
        /// </summary>
        public void Initialize()
        {
            LoadDictionary();
        }
        /// <summary>
        /// Computed on every access, so loading and each later save go to the same path only as
        /// long as AppPaths.UserFile keeps returning it.
        /// </summary>
        private static string DictionaryPath => VelviLin.AppPaths.UserFile(Constants.DictionaryFileName, Path.Combine(Constants.DictionaryRootFolder, Constants.DictionaryFileName));
        private void LoadDictionary()
        {
            var path = DictionaryPath;
            // On a first run, writes an empty file holding just the root element so that the Load
            // below has a document to read; this local doc is separate from the field, which is
            // set on the next step.
            if (!File.Exists(path))
            {
                var doc = new XDocument(new XElement(Constants.ElementDictionary));
                doc.Save(path);
            }
            // XDocument.Load throws on a malformed file, and that exception is not caught here, so
            // it reaches the caller of Initialize.
            doc = XDocument.Load(path);

            if (doc == null || doc.Root == null)
            {
                return;
            }

            foreach (var element in doc.Root.Elements())
            {
                // An entry missing either attribute, or with a blank one, is skipped, so no table
                // ever holds an empty key or value.
                var key = element.Attribute(Constants.AttributeWrongValue)?.Value;
                var value = element.Attribute(Constants.AttributeCorrectValue)?.Value;

                if (string.IsNullOrWhiteSpace(key) || string.IsNullOrWhiteSpace(value))
                    continue;

                // The element's local name picks the table; names that match no case are ignored.
                // A key that appears twice in the file keeps the later value, because each
                // assignment overwrites the earlier one.
                switch (element.Name.LocalName)
                {
                    case Constants.ElementRightName: RightNameResolved[key] = value; break;
                    case Constants.ElementRegistrationType: RegistrationTypeResolved[key] = value; break;
                    case Constants.ElementTitleType: TitleTypeResolved[key] = value; break;
                    case Constants.ElementStreetType: StreetTypeResolved[key] = value; break;
                    case Constants.ElementDocType: DocTypeResolved[key] = value; break;
                    case Constants.ElementUseCat: UseCatResolved[key] = value; break;
                    case Constants.ElementBuildDest: BuildDestResolved[key] = value; break;
                    case Constants.ElementDistrict: DistrictResolved[key] = value; break;
                    case Constants.ElementCountry: CountryResolved[key] = value; break;
                    case Constants.ElementIdCardType: IdCardTypeResolved[key] = value; break;
                    case Constants.ElementQuotaType: QuotaTypeResolved[key] = value; break;
                    case Constants.ElementCurrency: CurrencyResolved[key] = value; break;
                    case ElementScurtare: ScurtariResolved[key] = value; break;
                }
            }
        }
        /// <summary>
        /// Returns the cached short form only when it fits. For example, a stored value of 11
        /// characters with maxLength 10 gives null, which makes ResolveNameShort ask the user
        /// again.
        /// </summary>
        public string? LookupShort(string text, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(text) || !ScurtariResolved.TryGetValue(text, out var value) || value.Length > maxLength)
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Stores a short form in memory and in the file. Blank input, or a short form equal to the
        /// text, is ignored. Without update, an existing entry is kept; with update it is replaced.
        /// </summary>
        public void RememberShort(string text, string shortValue, bool update = false)
        {
            if (string.IsNullOrWhiteSpace(text) || string.IsNullOrWhiteSpace(shortValue) || text == shortValue)
                return;

            if (!update && ScurtariResolved.ContainsKey(text))
                return;

            ScurtariResolved[text] = shortValue;

            // If the file was never loaded, the answer lives only in memory for this run.
            if (doc?.Root == null)
                return;

            // Removes any earlier SCURTARE elements for the same text before adding the new one,
            // so the file keeps one short form per text.
            doc.Root.Elements(ElementScurtare)
                .Where(x => x.Attribute(Constants.AttributeWrongValue)?.Value == text)
                .Remove();

            doc.Root.Add(new XElement(ElementScurtare,
                new XAttribute(Constants.AttributeWrongValue, text),
                new XAttribute(Constants.AttributeCorrectValue, shortValue)));

            // Rewrites the whole dictionary file each time a short form is learned.
            doc.Save(DictionaryPath);
        }
        /// <summary>
        /// Returns null for blank arguments. Otherwise the cached correction for the category wins;
        /// for example, if the RightName table maps "propr." to a chosen value, that value comes
        /// back with no dialog.
        /// </summary>
        public string Resolve(string wrongKey, string KeyType)
        {
            if (string.IsNullOrWhiteSpace(wrongKey) || string.IsNullOrWhiteSpace(KeyType)) return null;

            if (KeyType == Constants.ElementRightName && RightNameResolved.ContainsKey(wrongKey))
            {
                return RightNameResolved[wrongKey];
            }
            else if (KeyType == Constants.ElementRegistrationType && RegistrationTypeResolved.ContainsKey(wrongKey))
            {
                return RegistrationTypeResolved[wrongKey];
            }
            else if (KeyType == Constants.ElementTitleType && TitleTypeResolved.ContainsKey(wrongKey))
            {
                return TitleTypeResolved[wrongKey];
            }
            else if (KeyType == Constants.ElementStreetType && StreetTypeResolved.ContainsKey(wrongKey))
            {
                return StreetTypeResolved[wrongKey];
            }
            else if (KeyType == Constants.ElementDocType && DocTypeResolved.ContainsKey(wrongKey))
            {
                return DocTypeResolved[wrongKey];
            }
            else if (KeyType == Constants.ElementUseCat && UseCatResolved.ContainsKey(wrongKey))
            {
                return UseCatResolved[wrongKey];
            }
            else if (KeyType == Constants.ElementBuildDest && BuildDestResolved.ContainsKey(wrongKey))
            {
                return BuildDestResolved[wrongKey];
            }
            else if (KeyType == Constants.ElementDistrict && DistrictResolved.ContainsKey(wrongKey))
            {
                return DistrictResolved[wrongKey];
            }
            else if (KeyType == Constants.ElementCountry && CountryResolved.ContainsKey(wrongKey))
            {
                return CountryResolved[wrongKey];
            }
            else if (KeyType == Constants.ElementIdCardType && IdCardTypeResolved.ContainsKey(wrongKey))
            {
                return IdCardTypeResolved[wrongKey];
            }
            else if (KeyType == Constants.ElementQuotaType && QuotaTypeResolved.ContainsKey(wrongKey))
            {
                return QuotaTypeResolved[wrongKey];
            }
            else if (KeyType == Constants.ElementCurrency && CurrencyResolved.ContainsKey(wrongKey))
            {
                return CurrencyResolved[wrongKey];
            }

            // Reached on a cache miss and also for a KeyType that matches none of the branches
            // above; in that case ResolveFromUser returns null.
            return ResolveFromUser(wrongKey, KeyType);
        }

        /// <summary>
        /// Text already within maxLength comes back unchanged, so 8 characters with maxLength 10
        /// needs no lookup. Longer text tries the cache, then asks the user. A cancelled dialog
        /// gives null.
        /// </summary>
        public string ResolveNameShort(string text, int maxLength)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            if (text.Length <= maxLength) 
                return text;

            string cachedValue = LookupShort(text, maxLength);
            if (cachedValue != null)
                return cachedValue;

            string result = null;
            // CheckAccess is true on the UI thread, so the window can be shown directly. From any
            // other thread, Invoke runs the same code on the UI thread and blocks until the dialog
            // closes, so result is already set when the check below runs.
            var dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                var resolveFirstNameDataWindow = new VelviLin.ResolveDataWindow(text, maxLength);
                resolveFirstNameDataWindow.Owner = System.Windows.Application.Current.MainWindow;
                resolveFirstNameDataWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                if (resolveFirstNameDataWindow.ShowDialog() == true)
                {
                    result = resolveFirstNameDataWindow.SelectedKey;
                }
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    var resolveFirstNameDataWindow = new VelviLin.ResolveDataWindow(text, maxLength);
                    resolveFirstNameDataWindow.Owner = System.Windows.Application.Current.MainWindow;
                    resolveFirstNameDataWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

                    if (resolveFirstNameDataWindow.ShowDialog() == true)
                    {
                        result = resolveFirstNameDataWindow.SelectedKey;
                    }
                });
            }

            // Only an answer that fits is remembered, with update true so that it replaces an
            // older entry; a longer answer is still returned but not stored.
            if (result != null && result.Length <= maxLength)
            {
                RememberShort(text, result, true);
            }

            return result;
        }
        /// <summary>
        /// Shows the person's last name, first name and code, and returns the window's
        /// IsLegalEntity value. A null person or a cancelled dialog gives false.
        /// </summary>
        public bool ResolveIsLegalEntity(DxfClasses.Person person)
        {
            if (person is null)
            {
                return false;
            }

            var isLegalEntity = false;
            var dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                var resolveFirstNameDataWindow = new VelviLin.ResolveDataWindow(person.LastName, person.FirstName, person.IdCode, person);
                resolveFirstNameDataWindow.Owner = System.Windows.Application.Current.MainWindow;
                resolveFirstNameDataWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                if (resolveFirstNameDataWindow.ShowDialog() == true)
                {
                    isLegalEntity = resolveFirstNameDataWindow.IsLegalEntity;
                }
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    var resolveFirstNameDataWindow = new VelviLin.ResolveDataWindow(person.LastName, person.FirstName, person.IdCode, person);
                    resolveFirstNameDataWindow.Owner = System.Windows.Application.Current.MainWindow;
                    resolveFirstNameDataWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    if (resolveFirstNameDataWindow.ShowDialog() == true)
                    {
                        isLegalEntity = resolveFirstNameDataWindow.IsLegalEntity;
                    }
                });
            }

            return isLegalEntity;
        }
        /// <summary>
        /// Returns null for a null or empty list or a blank CNP, and the only element when the list
        /// holds one person, without any dialog. With two or more persons the user picks one; a
        /// cancelled dialog gives null.
        /// </summary>
        public DxfClasses.Person ResolveConflictPersonByCNP(List<DxfClasses.Person> persoane, string CNP)
        {
            if (persoane == null || persoane.Count == 0 || string.IsNullOrWhiteSpace(CNP))
                return null;

            if (persoane.Count == 1)
                return persoane[0];

            DxfClasses.Person selectedPerson = null;
            var dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                var resolveFirstNameDataWindow = new VelviLin.ResolveDataWindow(persoane, CNP);
                resolveFirstNameDataWindow.Owner = System.Windows.Application.Current.MainWindow;
                resolveFirstNameDataWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                if (resolveFirstNameDataWindow.ShowDialog() == true)
                {
                    selectedPerson = resolveFirstNameDataWindow.SelectedPerson;
                }
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    var resolveFirstNameDataWindow = new VelviLin.ResolveDataWindow(persoane, CNP);
                    resolveFirstNameDataWindow.Owner = System.Windows.Application.Current.MainWindow;
                    resolveFirstNameDataWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    if (resolveFirstNameDataWindow.ShowDialog() == true)
                    {
                        selectedPerson = resolveFirstNameDataWindow.SelectedPerson;
                    }
                });
            }

            return selectedPerson;
        }

        /// <summary>
        /// Returns true only when the user confirms the dialog; in that case the deed's number and
        /// date have already been replaced in place.
        /// </summary>
        public bool ResolveConflictIdenticDeeds(DxfClasses.Deed deed)
        {
            if (deed is null)
            {
                return false;
            }

            bool resolved = false;

            var dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                resolved = ShowDeedConflictWindow(deed);
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    resolved = ShowDeedConflictWindow(deed);
                });
            }

            return resolved;
        }

        /// <summary>
        /// The deed is changed only on OK, so after a cancel it keeps its original number and date.
        /// </summary>
        private bool ShowDeedConflictWindow(DxfClasses.Deed deed)
        {
            var window = new VelviLin.ResolveDataWindow(deed.DeedNumber, deed.DeedDate);

            window.Owner = System.Windows.Application.Current.MainWindow;
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;

            if (window.ShowDialog() == true)
            {
                deed.DeedNumber = window.EditedDeedNumber;
                deed.DeedDate = window.EditedDeedDate;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chooses the list of valid options from DataLoader by category. An unknown category, or
        /// one with no options, returns null without showing a window.
        /// </summary>
        private string ResolveFromUser(string wrongKey, string KeyType)
        {
            if (string.IsNullOrWhiteSpace(wrongKey) || string.IsNullOrWhiteSpace(KeyType)) return null;

            Dictionary<string, string>? options;
            if (KeyType == Constants.ElementRightName)
            {
                options = DataLoader.Instance.RightName;
            }
            else if (KeyType == Constants.ElementRegistrationType)
            {
                options = DataLoader.Instance.RegistrationType;
            }
            else if (KeyType == Constants.ElementTitleType)
            {
                options = DataLoader.Instance.TitleType;
            }
            else if (KeyType == Constants.ElementStreetType)
            {
                options = DataLoader.Instance.StreetType;
            }
            else if (KeyType == Constants.ElementDocType)
            {
                options = DataLoader.Instance.DocType;
            }
            else if (KeyType == Constants.ElementUseCat)
            {
                options = DataLoader.Instance.UseCat;
            }
            else if (KeyType == Constants.ElementBuildDest)
            {
                options = DataLoader.Instance.BuildDest;
            }
            else if (KeyType == Constants.ElementDistrict)
            {
                options = DataLoader.Instance.District;
            }
            else if (KeyType == Constants.ElementCountry)
            {
                options = DataLoader.Instance.Country;
            }
            else if (KeyType == Constants.ElementIdCardType)
            {
                options = DataLoader.Instance.IdCardType;
            }
            else if (KeyType == Constants.ElementQuotaType)
            {
                options = DataLoader.Instance.QuotaType;
            }
            else if (KeyType == Constants.ElementCurrency)
            {
                options = DataLoader.Instance.Currency;
            }
            else
            {
                options = null;
            }

            if (options == null || options.Count == 0) return null;

            string? selectedKey = null;

            var dispatcher = System.Windows.Application.Current.Dispatcher;
            if (dispatcher.CheckAccess())
            {
                // On OK the choice is stored straight away, so the next Resolve for the same wrong
                // key and category is answered from the table without a dialog.
                ResolveDataWindow resolveWindow = CreateResolveDataWindow(wrongKey, KeyType, options);

                if (resolveWindow.ShowDialog() == true)
                {
                    selectedKey = resolveWindow.SelectedKey;
                    AddRemember(wrongKey, selectedKey, KeyType);
                }
            }
            else
            {
                dispatcher.Invoke(() =>
                {
                    ResolveDataWindow resolveWindow = CreateResolveDataWindow(wrongKey, KeyType, options);

                    if (resolveWindow.ShowDialog() == true)
                    {
                        selectedKey = resolveWindow.SelectedKey;
                        AddRemember(wrongKey, selectedKey, KeyType);
                    }
                });
            }

            return selectedKey;
        }

        /// <summary>
        /// The owner is the window that is active at the moment, falling back to MainWindow, so the
        /// dialog centers over whatever window is in front, such as another open dialog.
        /// </summary>
        private ResolveDataWindow CreateResolveDataWindow(string wrongKey, string KeyType, Dictionary<string, string> options)
        {
            return new ResolveDataWindow(wrongKey, KeyType, options)
            {
                Owner = System.Windows.Application.Current.Windows.OfType<System.Windows.Window>().FirstOrDefault(window => window.IsActive) ?? System.Windows.Application.Current.MainWindow,
                WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner
            };
        }

        /// <summary>
        /// Records an answer in the table for its category and appends it to the file under an
        /// element named after KeyType. It relies on Initialize having loaded doc.
        /// </summary>
        private void AddRemember(string WrongKey, string CorrectKey, string KeyType)
        {
            if (KeyType == Constants.ElementRightName)
            {
                RightNameResolved[WrongKey] = CorrectKey;
            }
            else if (KeyType == Constants.ElementRegistrationType)
            {
                RegistrationTypeResolved[WrongKey] = CorrectKey;
            }
            else if (KeyType == Constants.ElementTitleType)
            {
                TitleTypeResolved[WrongKey] = CorrectKey;
            }
            else if (KeyType == Constants.ElementStreetType)
            {
                StreetTypeResolved[WrongKey] = CorrectKey;
            }
            else if (KeyType == Constants.ElementDocType)
            {
                DocTypeResolved[WrongKey] = CorrectKey;
            }
            else if (KeyType == Constants.ElementUseCat)
            {
                UseCatResolved[WrongKey] = CorrectKey;
            }
            else if (KeyType == Constants.ElementBuildDest)
            {
                BuildDestResolved[WrongKey] = CorrectKey;
            }
            else if (KeyType == Constants.ElementDistrict)
            {
                DistrictResolved[WrongKey] = CorrectKey;
            }
            else if (KeyType == Constants.ElementCountry)
            {
                CountryResolved[WrongKey] = CorrectKey;
            }
            else if (KeyType == Constants.ElementIdCardType)
            {
                IdCardTypeResolved[WrongKey] = CorrectKey;
            }
            else if (KeyType == Constants.ElementQuotaType)
            {
                QuotaTypeResolved[WrongKey] = CorrectKey;
            }
            else if (KeyType == Constants.ElementCurrency)
            {
                CurrencyResolved[WrongKey] = CorrectKey;
            }

            // Earlier elements with the same wrong value are not removed here, so the file can
            // hold several for one key; on the next load, LoadDictionary keeps the last one.
            doc.Root.Add(new XElement(KeyType,
                    new XAttribute(Constants.AttributeWrongValue, WrongKey),
                    new XAttribute(Constants.AttributeCorrectValue, CorrectKey)
                ));

            // The whole file is rewritten on every learned answer, so an answer given in one run
            // is already known at the start of the next.
            doc.Save(DictionaryPath);
        }
    }
}
