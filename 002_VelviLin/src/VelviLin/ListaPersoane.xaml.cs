/*
 * Backs a WPF form for looking up, creating and editing person or entity records in the local list
 * kept by `CGDocManager.Instance.PresetReader`. Autocomplete looks the typed code up in
 * `persoaneLista` and stores the result, or a blank new `Person`, in `currentPerson`. It fills the
 * form and shows either the full person fields or a reduced entity layout. Save then copies the
 * form and the `LocalizareViewModel` selections back into that same `currentPerson` and passes it
 * to `AdaugaPersoana`. Autocomplete must run before Save, because Save refuses to work while
 * `currentPerson` is unset.
 */
using ConfigLoader;
using DocumentManager;
using DxfClasses;
using DxfClasses.Extensions;
using ExceptionHandling;
using NetTopologySuite.Operation.Buffer;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using static ConfigLoader.DataLoader;

namespace VelviLin
{
    /// <summary>
    /// Interaction logic for ListaPersoane.xaml
    /// </summary>
    public partial class ListaPersoane : UserControl
    {
        /// <summary>
        /// Reads the `DataLoader` singleton on each access, so lookups always use its current
        /// `Judete`, `Comune` and `Localitati` tables.
        /// </summary>
        DataLoader loader { get { return DataLoader.Instance; } }
        #region constructor
        /// <summary>
        /// Null until Autocomplete runs, and Save refuses to run while it is unset; Save writes the
        /// form values into this object before handing it to `AdaugaPersoana`.
        /// </summary>
        private Person currentPerson;
        // Add a field for the view model
        private LocalizareViewModel localizareVM;
        /// <summary>
        /// The view model becomes the DataContext, so XAML bindings resolve against the same
        /// `localizareVM` instance that `fillForm` and `Save_Click` read and write directly.
        /// </summary>
        public ListaPersoane()
        {
            InitializeComponent();           
            // Initialize the view model
            localizareVM = new LocalizareViewModel();
            // Set the DataContext of the UserControl to the view model
            this.DataContext = localizareVM;
        }

        #endregion

        private void ImportPersoane_Click(object sender, RoutedEventArgs e)
        {
            CGDocManager.Instance.PresetReader.importPersoane();
            StatusText.Text = "Base de date locale actualizate!";
        }
        /// <summary>
        /// The same dictionary lookup runs whether or not the code passes the CNP checksum; the
        /// checksum only decides which layout is shown.
        /// </summary>
        private void Autocomplete_Click(object sender, RoutedEventArgs e)
        {
            string cnp = CnpBox.Text.Trim();
            Person person;
            if (IsValidCnpl(cnp))
            {
                StatusText.Text = "Cautare CNP...";
                // The null-conditional chain yields `bool?`, so comparing with `true` treats a
                // missing manager, reader, list or key alike as not found.
                if (CGDocManager.Instance?.PresetReader?.persoaneLista?.TryGetValue(cnp, out person) == true)
                {
                    currentPerson = person;
                    this.fillForm(person);
                    StatusText.Text = "CNP găsit în lista!";
                }
                else
                {
                    // An empty `Address` is attached so that Save can assign address fields
                    // without a null check.
                    currentPerson = new Person { IdCode = cnp, Address = new Address() };
                    this.fillForm(currentPerson, true);
                    StatusText.Text = "CNP neindexat în listă.";
                }
                // This recursively makes every element inside `DateEntitate` visible, which undoes
                // any fields collapsed by an earlier entity lookup.
                this.toggleVisibilityToActive(DateEntitate); 
            }
            else
            {
                StatusText.Text = "Cautare CUI...";
                if (CGDocManager.Instance?.PresetReader?.persoaneLista?.TryGetValue(cnp, out person) == true)
                {
                    currentPerson = person;
                    this.fillForm(person);
                    StatusText.Text = "CNP găsit în lista!";                    
                }
                else
                {
                    currentPerson = new Person { IdCode = cnp, Address = new Address() };
                    this.fillForm(currentPerson, true);
                    StatusText.Text = "CUI neindexat în listă.";
                }
                // All fields are made visible first and then the person-only ones are collapsed;
                // the calls must stay in this order or the recursion would re-show them.
                this.toggleVisibilityToActive(DateEntitate);
                DateEntitate.Visibility = Visibility.Visible;
                DatePersoaneGrid.Visibility = Visibility.Visible;
                TextBlockNume.Visibility = Visibility.Visible;
                Nume.Visibility = Visibility.Visible;
                Prenume.Visibility = Visibility.Collapsed;
                TextBlockPreume.Visibility = Visibility.Collapsed;
                SerieAct.Visibility = Visibility.Collapsed;
                TextBlockSerieAct.Visibility = Visibility.Collapsed;
                NumarAct.Visibility = Visibility.Collapsed;
                TextBlockNumarAct.Visibility = Visibility.Collapsed;
                TipAct.Visibility = Visibility.Collapsed;
                TextBlockTipAct.Visibility = Visibility.Collapsed;
                Decedata.Visibility = Visibility.Collapsed;
                TextBlockDecedata.Visibility = Visibility.Collapsed;
            }
            FormPanel.Visibility = Visibility.Visible;
            SaveButton.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// When `nullEntries` is true, every ternary or `&amp;&amp;` short-circuits before touching
        /// `person`, so the form is cleared without reading the person's fields.
        /// </summary>
        private void fillForm(Person person, bool nullEntries = false)
        {
            Prenume.Text = nullEntries ? "" : person.FirstName;
            Nume.Text = nullEntries ? "" : person.LastName;
            localizareVM.SelectedIdCardTypeKey = nullEntries ? null : person.IdCardType;
            SerieAct.Text = nullEntries ? null : person.IdCardSerialNo;
            NumarAct.Text = nullEntries ? null : person.IdCardNumber;
            // Evaluates to false when clearing, and otherwise mirrors `Defunct`.
            Decedata.IsChecked = !nullEntries && person.Defunct;
            // Finds the first county whose `Comune` contains the address's `Sirsup` and uses its
            // name, or null if no county lists it.
            localizareVM.SelectedKey = nullEntries ? null : loader.Judete.Values.FirstOrDefault(pair => pair.Comune.Contains(person.Address.Sirsup))?.Nume;
            localizareVM.SelectedItemInList = nullEntries ? null : loader.Comune.TryGetValue(person.Address.Sirsup, out Comuna item) ? item : null;
            localizareVM.Intravilan = !nullEntries && person.Address.Intravilan;
            // A locality is selected only for intravilan addresses whose `Siruta` is found in
            // `Localitati`; otherwise the selection is cleared.
            localizareVM.SelectedLocalitate = !nullEntries && person.Address.Intravilan && loader.Localitati.TryGetValue(person.Address.Siruta, out Localitate? localitateItem) ? localitateItem : null;
            localizareVM.SelectedTipArtera = nullEntries ? null : person.Address.StreetType;
            NumeArtera.Text = nullEntries ? "" : person.Address.StreetName;
            NumarPostal.Text = nullEntries ? "" : person.Address.PostalNumber;
            CodPostal.Text = nullEntries ? "" : person.Address.Zipcode;
            Descriere.Text = nullEntries ? "" : person.Address.Description;
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Guards against Save being pressed before any Autocomplete, or after an empty code
            // was searched.
            if (currentPerson == null || string.IsNullOrWhiteSpace(currentPerson.IdCode))
            {
                StatusText.Text = "Selectează un CNP/CUI mai întâi!";
                return;
            }

            // Actualizează persoana cu datele din interfață

            currentPerson.FirstName = Prenume.Text.Trim().ToUpper();
            currentPerson.LastName = Nume.Text.Trim().ToUpper();
            currentPerson.IdCardType = localizareVM.SelectedIdCardTypeKey;
            currentPerson.IdCardNumber = NumarAct.Text.Trim();
            currentPerson.IdCardSerialNo = SerieAct.Text.Trim().ToUpper();
            // Defunct can only be set while the checkbox is shown, so the entity layout, which
            // collapses it, always saves false.
            currentPerson.Defunct = Decedata.Visibility == Visibility.Visible && Decedata.IsChecked == true;
            // When the address is flagged as outside, the commune, locality and street values from
            // the form are left unchanged.
            if (!localizareVM.OutsideAddress)
            {
                if (localizareVM.SelectedItemInList != null)
                    currentPerson.Address.Sirsup = localizareVM.SelectedItemInList.UAT;
                currentPerson.Address.Intravilan = (bool)localizareVM.Intravilan;
                if (currentPerson.Address.Intravilan == true)
                {
                    if (localizareVM.SelectedLocalitate != null)
                        currentPerson.Address.Siruta = localizareVM.SelectedLocalitate.Id;
                    // A blank street name also clears the street type, so no type is stored
                    // without a name.
                    if (NumeArtera.Text.Trim() == "")
                        currentPerson.Address.StreetType = null;
                    else
                        currentPerson.Address.StreetType = localizareVM.SelectedTipArtera;
                    currentPerson.Address.StreetName = NumeArtera.Text.Trim();
                    currentPerson.Address.PostalNumber = NumarPostal.Text.Trim();
                    currentPerson.Address.Zipcode = CodPostal.Text.Trim();
                }
                else
                {
                    // For an address outside the built-up area, `Siruta` comes from the selected
                    // commune instead of from a locality.
                    if (localizareVM.SelectedItemInList != null)
                        currentPerson.Address.Siruta = localizareVM.SelectedItemInList.Siruta;
                }
            }
            else
            {
                // Only the intravilan flag and the zipcode are overwritten here; the fixed zipcode
                // value is stored as it is.
                currentPerson.Address.Intravilan = false;
                currentPerson.Address.Zipcode = "NF";
            }
            // The description is saved in every branch, including outside addresses.
            currentPerson.Address.Description = Descriere.Text.Trim();

            // Salvează în dicționar
            CGDocManager.Instance.PresetReader.AdaugaPersoana(currentPerson);

            StatusText.Text = "Date salvate cu succes!";
            // Hiding the button prevents another Save until the next Autocomplete shows it again.
            SaveButton.Visibility = Visibility.Collapsed;
        }
        // Metodă helper pentru validare CNP
        private static bool IsValidCnpl(string cnp)
        {
            // Anything other than exactly 13 digits is rejected before the checksum runs, which
            // keeps each `cnp[i] - '0'` between 0 and 9.
            if (cnp.Length != 13 || !cnp.All(char.IsDigit))
                return false;

            // One weight for each of the first 12 digits; the 13th digit is the control digit
            // being checked.
            int[] weights = [2, 7, 9, 1, 4, 6, 3, 5, 8, 2, 7, 9];
            int sum = 0;

            for (int i = 0; i < 12; i++)
                sum += (cnp[i] - '0') * weights[i];

            // A remainder of 10 is mapped to 1. Example: for "1000000000002" the sum is 1·2 = 2,
            // the control is 2, and it equals the last digit, so the code is valid.
            int control = sum % 11;
            return (control == 10 ? 1 : control) == cnp[12] - '0';
        }
        /// <summary>
        /// Recurses only through `Panel` children, `ContentControl` content and `Decorator`
        /// children; elements nested in other container types keep their current visibility.
        /// </summary>
        private void toggleVisibilityToActive(UIElement element)
        {
            element.Visibility = Visibility.Visible;

            if (element is Panel panel)
            {
                foreach (object child in panel.Children)
                {
                    // `Panel.Children` is enumerated as `object`, so entries that are not
                    // `UIElement`s are skipped.
                    if (child is UIElement childUIElement)
                    {
                        this.toggleVisibilityToActive(childUIElement);
                    }
                }
            }
            else if (element is ContentControl contentControl)
            {
                if (contentControl.Content is UIElement content)
                {
                    this.toggleVisibilityToActive(content);
                }
            }
            else if (element is Decorator decorator)
            {
                UIElement child = decorator.Child;
                if (child != null)
                {
                    this.toggleVisibilityToActive(child);
                }
            }
        }

        /// <summary>
        /// Mirrors `toggleVisibilityToActive` over the same three container kinds, but collapses
        /// each element.
        /// </summary>
        private void toggleVisibilityToInactive(UIElement element)
        {
            element.Visibility = Visibility.Collapsed;

            if (element is Panel panel)
            {
                foreach (object child in panel.Children)
                {
                    if (child is UIElement childUIElement)
                    {
                        toggleVisibilityToInactive(childUIElement);
                    }
                }
            }
            else if (element is ContentControl contentControl)
            {
                if (contentControl.Content is UIElement content)
                {
                    toggleVisibilityToInactive(content);
                }
            }
            else if (element is Decorator decorator)
            {
                UIElement child = decorator.Child;
                if (child != null)
                {
                    toggleVisibilityToInactive(child);
                }
            }
        }
    }
}
