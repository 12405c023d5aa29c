/*
 * Lists installed licenses as LicenseItem entries and shows the attributes of the selected one. It
 * also filters product-key typing and starts activation. The list is rebuilt when the window loads
 * and again whenever LicenseController raises Updated.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using ObtaVio.Models;
using ObtaVio.Sources.Dialogs;

namespace ObtaVio {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {
		public MainWindow() {
			InitializeComponent();
			Style = (Style)Application.Current.Resources["BorderlessStyle"];

			DataContext = this;

			GetAppVersion();

			Loaded += (sender, args) => {
				LoadProducts();
			};

			LicenseController.Updated += new UpdateLicenseHandler(() => {
				LoadProducts();
			});
		}

		[System.ComponentModel.Browsable(false)]
		public string Version {
			get { return (string)GetValue(VersionProperty); }
			set { SetValue(VersionProperty, value); }
		}

		/// <summary>
		/// GetAppVersion fills this from the file's product version as major.minor.build. A
		/// four-part version A.B.C.D shows as A.B.C, and the revision is dropped.
		/// </summary>
		public static readonly DependencyProperty VersionProperty = DependencyProperty.RegisterAttached(
		  name: "Version",
		  propertyType: typeof(string),
		  ownerType: typeof(Window)
		);

		private void GetAppVersion() {
			FileVersionInfo info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
			Version = $"{info.ProductMajorPart}.{info.ProductMinorPart}.{info.ProductBuildPart}";
		}


		/// <summary>
		/// Clears both panels before refilling, so a reload after Updated never duplicates items
		/// and the old attribute view disappears.
		/// </summary>
		private void LoadProducts() {
			ObtaVio.Logging.Logger.WriteLine("Loading products");
			mInstalledProducts.Children.Clear();
			mLicenseDetails.Children.Clear();

			foreach (License license in LicenseController.InstalledLicenses) {
				Logging.Logger.WriteLine("{0}, {1}", license.ProductName, license.Id);
				mInstalledProducts.Children.Add(new LicenseItem(license));
			}
		}

		private void SelectedHandler(object sender, RoutedEventArgs args) {
			License license = args.OriginalSource as License;
			mLicenseDetails.Children.Clear();

			foreach (var attr in license.Attributes) {
				mLicenseDetails.Children.Add(new AttributeItem(attr));
			}
		}

		/// <summary>
		/// Setting Handled rejects the whole input if any character is neither a dash nor, once
		/// upper-cased, a letter LicenseFormatter accepts. Lowercase input passes the check but is
		/// inserted as typed.
		/// </summary>
		private void ProductKey_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e) {
			e.Handled = !e.Text.All(c => c == '-' || LicenseFormatter.ValidLetter(char.ToUpperInvariant(c)));
		}

		private async void ButtonActivate_Click(object sender, RoutedEventArgs e) {
			string key = mProductKey.Text.Trim();
			// ToGuid returning null marks a key that cannot be parsed. The dialog reports it and
			// activation is skipped.
			if (LicenseFormatter.ToGuid(key) == null) {
				var message = new ActivatedDialog() {
					Titel = "Invalid product key"
				};
				message.Print("{0} is not a valid product key.", key);
				message.ShowDialog();
				return;
			}
			await LicenseController.UpdateLicense(key);
		}

		private void ButtonDemo_Click(object sender, RoutedEventArgs e) {
			new DemoForm() { Owner = this }.ShowDialog();
		}

		private void ButtonClose_Click(object sender, RoutedEventArgs e) {
			Close();
		}
	}
}
