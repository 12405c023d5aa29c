/*
 * Backs the demo license request window. FormData holds everything the user enters and raises
 * change notifications for the bindings, while DemoForm fills it, loads the offered demo products
 * from the server and keeps the hardware and software checkboxes in step with the chosen product.
 * Checkbox handlers add labels to FormData's lists and remove them, and choosing a product swaps
 * the offered lists from the Hardware and Software tables and resets the ticks. Once the terms are
 * accepted, SendDetails passes the filled FormData on; RequestDemoLicense later completes the same
 * kind of object and posts it.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Controls;
using ObtaVio.Models;
using ObtaVio.Sources.Models;
using Newtonsoft.Json;

namespace ObtaVio.Sources.Dialogs
{
    /// <summary>
    /// Each notifying property raises PropertyChanged with its own name on every set, even when the
    /// value is unchanged. ComputerId, PublicKey and HolderId raise nothing; RequestDemoLicense
    /// fills them.
    /// </summary>
    public class FormData : System.ComponentModel.INotifyPropertyChanged
    {
        private string customerName;
        private string customerEmail;
        private string companyName;
        private string companyStreet;
        private string companyZipCode;
        private string companyCity;
        private string companyCountry;
        private string phoneNumber;
        /// <summary>
        /// Both lists start empty, and the checkbox handlers and SetCheckboxes change them in
        /// place. In-place changes raise no notification; only assigning a new list does.
        /// </summary>
        private List<string> hardware = new List<string>();
        private List<string> software = new List<string>();
        private string customSoftware;
        private bool acceptTerms;
        private bool contactMe;
        private Guid requestedProductId;
        private List<ProductDescription> demoProducts;

        public string CustomerName
        {
            get
            {
                return customerName;
            }
            set
            {
                customerName = value;
                OnPropertyChanged(nameof(CustomerName));
            }
        }
        public string CustomerEmail
        {
            get
            {
                return customerEmail;
            }
            set
            {
                customerEmail = value;
                OnPropertyChanged(nameof(CustomerEmail));
            }
        }
        public string CompanyName
        {
            get
            {
                return companyName;
            }
            set
            {
                companyName = value;
                OnPropertyChanged(nameof(CompanyName));
            }
        }
        public string CompanyStreet
        {
            get
            {
                return companyStreet;
            }
            set
            {
                companyStreet = value;
                OnPropertyChanged(nameof(CompanyStreet));
            }
        }
        public string CompanyZipCode
        {
            get
            {
                return companyZipCode;
            }
            set
            {
                companyZipCode = value;
                OnPropertyChanged(nameof(CompanyZipCode));
            }
        }
        public string CompanyCity
        {
            get
            {
                return companyCity;
            }
            set
            {
                companyCity = value;
                OnPropertyChanged(nameof(CompanyCity));
            }
        }
        public string CompanyCountry
        {
            get
            {
                return companyCountry;
            }
            set
            {
                companyCountry = value;
                OnPropertyChanged(nameof(CompanyCountry));
            }
        }
        public string PhoneNumber
        {
            get
            {
                return phoneNumber;
            }
            set
            {
                phoneNumber = value;
                OnPropertyChanged(nameof(PhoneNumber));
            }
        }
        public List<string> Hardware
        {
            get
            {
                return hardware;
            }
            set
            {
                hardware = value;
                OnPropertyChanged(nameof(Hardware));
            }
        }
        public List<string> Software
        {
            get
            {
                return software;
            }
            set
            {
                software = value;
                OnPropertyChanged(nameof(Software));
            }
        }
        public string CustomSoftware
        {
            get
            {
                return customSoftware;
            }
            set
            {
                customSoftware = value;
                OnPropertyChanged(nameof(CustomSoftware));
            }
        }
        public bool AcceptTerms
        {
            get
            {
                return acceptTerms;
            }
            set
            {
                acceptTerms = value;
                OnPropertyChanged(nameof(AcceptTerms));
            }
        }
        public bool ContactMe
        {
            get
            {
                return contactMe;
            }
            set
            {
                contactMe = value;
                OnPropertyChanged(nameof(ContactMe));
            }
        }
        public Guid RequestedProductId
        {
            get
            {
                return requestedProductId;
            }
            set
            {
                requestedProductId = value;
                OnPropertyChanged(nameof(RequestedProductId));
            }
        }
        public string ComputerId { get; set; }
        public string PublicKey { get; set; }
        public Guid HolderId { get; set; }
        /// <summary>
        /// Countries is filled from a JSON resource in the DemoForm constructor.
        /// </summary>
        [JsonIgnore]
        public string[] Countries { get; set; }
        [JsonIgnore]
        public List<ProductDescription> DemoProducts
        {
            get
            {
                return demoProducts;
            }
            set
            {
                demoProducts = value;
                OnPropertyChanged(nameof(DemoProducts));
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setters pass nameof explicitly, so CallerMemberName only matters for calls made
        /// without an argument. With no subscribers the event is null and nothing happens.
        /// </summary>
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string property = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }
    }
    /// <summary>
    /// Interaktionslogik für DemoForm.xaml
    /// </summary>
    public partial class DemoForm : Window
    {
        /// <summary>
        /// The default is the fallback list stored under Guid.Empty in Software.Values, so
        /// checkboxes show before any product is chosen; SetCheckboxes later swaps in a product's
        /// own list.
        /// </summary>
        public static readonly DependencyProperty SoftwareProperty =
            DependencyProperty.Register(nameof(Software), typeof(List<string>), typeof(DemoForm), new System.Windows.PropertyMetadata(ObtaVio.Models.Software.Values[Guid.Empty]));
        public List<string> Software
        {
            get => (List<string>)this.GetValue(SoftwareProperty);
            set => this.SetValue(SoftwareProperty, value);
        }
        public static readonly DependencyProperty HardwareProperty =
            DependencyProperty.Register(nameof(Hardware), typeof(List<string>), typeof(DemoForm), new System.Windows.PropertyMetadata(ObtaVio.Models.Hardware.Values[Guid.Empty]));

        public List<string> Hardware
        {
            get => (List<string>)this.GetValue(HardwareProperty);
            set => this.SetValue(HardwareProperty, value);
        }

        /// <summary>
        /// A single FormData per window serves as the DataContext for every binding and is the
        /// object SendDetails hands on.
        /// </summary>
        private FormData formData = new();

        public DemoForm()
        {
            InitializeComponent();
            // The resource must hold a JSON array of strings; otherwise deserializing throws out
            // of the constructor.
            formData.Countries = JsonConvert.DeserializeObject<string[]>(ObtaVio.Properties.Resources.Countries);
            DataContext = formData;
        }

        /// <summary>
        /// This method is async void, so the window finishes initializing without waiting for the
        /// server. When the list arrives, setting DemoProducts notifies the bindings; on failure a
        /// message box shows the reason and DemoProducts stays null.
        /// </summary>
        protected override async void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            try
            {
                formData.DemoProducts = await ObtaVioServiceHttpClient.GetDemoProducts(StringResources.CompanyId);
            }
            catch (Exception ex)
            {
                WpfThemes.Dialogs.MessageBox.Show($"Could not get demo products. Reason: {ex.Message}");
            }
        }

        private async void SendDetails(object sender, RoutedEventArgs e)
        {
            // Without accepted terms, a dialog explains the requirement and nothing is passed on.
            // The check reads FormData, so it sees whatever the bindings last wrote to
            // AcceptTerms.
            if (!formData.AcceptTerms)
            {
                var dialog = new ActivatedDialog { Titel = "Accept Terms and Conditions" };
                dialog.Print("You have to accept the terms and conditions before applying for a demo license");
                dialog.ShowDialog();
                return;
            }
            // send data to license controller.
            await LicenseController.UpdateDemoLicense(formData);
        }

        /// <summary>
        /// The sender must be a CheckBox whose Content is a string, or a cast throws; that label is
        /// what ends up in the request.
        /// </summary>
        private string GetContent(object checkbox)
        {
            return (string)((CheckBox)checkbox).Content;
        }

        /// <summary>
        /// Each event adds one copy of the label, so a repeated event adds a duplicate, and
        /// RemoveHardware takes out only the first match.
        /// </summary>
        private void AddHardware(object sender, RoutedEventArgs e)
        {
            formData.Hardware.Add(GetContent(sender));
        }

        private void RemoveHardware(object sender, RoutedEventArgs e)
        {
            formData.Hardware.Remove(GetContent(sender));
        }

        /// <summary>
        /// Works like the hardware handlers, but on FormData.Software.
        /// </summary>
        private void AddSoftware(object sender, RoutedEventArgs e)
        {
            formData.Software.Add(GetContent(sender));
        }

        private void RemoveSoftware(object sender, RoutedEventArgs e)
        {
            formData.Software.Remove(GetContent(sender));
        }

        private void Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OpenTerms(object sender, RoutedEventArgs e)
        {
            var dialog = new EULA();
            dialog.ShowDialog();
        }

        /// <summary>
        /// Expects at least one newly selected item, since AddedItems[0] throws on an empty list.
        /// Example: the C81854F3 product shows four hardware labels, and because its software list
        /// is empty, FormData.Software ends up holding only "None". The D5907430 product gets its
        /// six hardware labels and, having no software entry, the eight fallback labels.
        /// </summary>
        private void SetCheckboxes(object sender, SelectionChangedEventArgs e)
        {
            var p = (ProductDescription)e.AddedItems[0];
            // The old lists are kept so they can be compared by reference after the swap. Two
            // products that both fall back to the Guid.Empty list keep their ticks.
            List<string> shownHardware = Hardware, shownSoftware = Software;
            if (ObtaVio.Models.Hardware.Values.ContainsKey(p.Id))
            {
                Hardware = ObtaVio.Models.Hardware.Values[p.Id];
            }
            else
            {
                Hardware = ObtaVio.Models.Hardware.Values[Guid.Empty];
            }
            // Another list shows new, unticked boxes, so the ticks of the earlier list are dropped.
            if (Hardware != shownHardware)
            {
                formData.Hardware.Clear();
            }
            // An empty offer leaves nothing to tick, so "None" is stored as the only entry.
            // Clearing first keeps it single when the same product is chosen again.
            if(Hardware.Count <= 0)
            {
                formData.Hardware.Clear();
                formData.Hardware.Add("None");
            }
            if (ObtaVio.Models.Software.Values.ContainsKey(p.Id))
            {
                Software = ObtaVio.Models.Software.Values[p.Id];
            }
            else
            {
                Software = ObtaVio.Models.Software.Values[Guid.Empty];
            }
            // Same reference test as for hardware: software ticks survive only when the shown list
            // object does not change.
            if (Software != shownSoftware)
            {
                formData.Software.Clear();
            }
            if(Software.Count <= 0)
            {
                formData.Software.Clear();
                formData.Software.Add("None");
            }
        }
    }
}
