/*
 * Binds the view to the licence through DataContext. Selected bubbles, so an ancestor can handle
 * the selection of every item in one place. The deactivate handler hands this licence to
 * LicenseController.DeactivateLicense.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ObtaVio.Models;

namespace ObtaVio {
	/// <summary>
	/// One installed licence. A click raises Selected with the licence as OriginalSource.
	/// </summary>
	public partial class LicenseItem : UserControl {
		public static readonly RoutedEvent SelectedEvent = EventManager.RegisterRoutedEvent(
			"Selected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LicenseItem));

		public event RoutedEventHandler Selected {
			add { AddHandler(SelectedEvent, value); }
			remove { RemoveHandler(SelectedEvent, value); }
		}

		public License License { get; }

		public LicenseItem(License license) {
			InitializeComponent();
			License = license;
			DataContext = license;
		}

		private void Select(object sender, MouseButtonEventArgs e) {
			// The source given here becomes both Source and OriginalSource of the event.
			RaiseEvent(new RoutedEventArgs(SelectedEvent, License));
		}

		private async void Deactivate(object sender, RoutedEventArgs e) {
			await LicenseController.DeactivateLicense(License);
		}
	}
}
