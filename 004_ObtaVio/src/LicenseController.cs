/*
 * Manages product licenses on this machine: it asks a web service for full or demo activations,
 * turns each response into a product stored through the shared LicenseManager, removes licenses on
 * deactivation, and reports each outcome in a dialog. UpdateLicense and UpdateDemoLicense both
 * hand a service call to CreateLicense, which awaits it, passes the response to CreateCertificate,
 * turns failures into dialogs and then raises Updated. Each service wrapper calls
 * LicenseCrypt.Cleanup in a finally block. The static constructor starts loading attribute group
 * ids and attribute descriptions without waiting, so both may still hold their initial values when
 * first read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using ObtaVio.Sources;
using ObtaVio.Logging;
using ObtaVio.Models;
using ObtaVio.Sources.Dialogs;
using Obtavio.Licensing;
using ObtaVio.Sources.Models;
using ObtaVio.Properties;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace ObtaVio
{
	public static class LicenseController
	{
		/// <summary>
		/// Raised after group ids finish loading and at the end of every CreateLicense and
		/// DeactivateLicense run, including runs that ended in an error dialog or a cancelled
		/// confirmation.
		/// </summary>
		public static event UpdateLicenseHandler Updated;

		/// <summary>
		/// Returns early when no handler is attached, since invoking a null delegate would throw
		/// NullReferenceException.
		/// </summary>
		private static void RaiseUpdated() {
			if (Updated == null) return;

			Updated();
		}

		/// <summary>
		/// Written with the downloaded descriptions after each successful download, and read back
		/// when a later download fails.
		/// </summary>
		private static readonly string AttributeCachePath = Utils.GetAppPath("Attributes.json");

		/// <summary>
		/// Set to an empty list in the static constructor, so readers see an empty list rather than
		/// null before loading completes.
		/// </summary>
		private static List<Obtavio.Licensing.Attribute> attributeDescriptions;

		public static List<Obtavio.Licensing.Attribute> AttributeDescriptions {
			get { return attributeDescriptions; }
			// Every assignment raises AttributesUpdated, whether the list came from the service,
			// the disk cache or the embedded resource; the sender is null because the class is
			// static.
			private set {
				attributeDescriptions = value;
				AttributesUpdated?.Invoke(null, new EventArgs());
			}
		}

		public static event EventHandler AttributesUpdated;

		/// <summary>
		/// Shared by CreateCertificate, which installs products and deletes superseded demos, and
		/// by DeactivateLicense, which removes products.
		/// </summary>
		private static LicenseManager manager = new LicenseManager {
			Holder = new LicenseHolder(Guid.Empty, StringResources.CompanyName)
		};

		static LicenseController() {
			attributeDescriptions = new List<Obtavio.Licensing.Attribute>();
			// dev: update from internet, when we could not reach the internet, take the cache, or if this is not available to, take the cache embedded offered with the dll.
			LoadGroupIds().ConfigureAwait(false);
			// Neither returned task is awaited, so the constructor returns before either load
			// completes.
			LoadAttributeDescriptions().ConfigureAwait(false);
		}

		/// <summary>
		/// After a successful fetch, the server's list replaces the initial one and Guid.Empty is
		/// appended, so the empty group stays present as it was in the initial value.
		/// </summary>
		static async Task LoadGroupIds() {
			AttributeGroupIds = await ObtaVioServiceHttpClient.GetAttributeGroups();
			AttributeGroupIds.Add(Guid.Empty);
			RaiseUpdated();
		}

		/// <summary>
		/// Tries three sources in turn: the service, then the disk cache, then the embedded
		/// Resources.AttributesJson. The download is assigned before the cache is written, so
		/// AttributesUpdated fires first. An exception from writing the cache also lands in the
		/// catch, which then reassigns from the disk or embedded copy.
		/// </summary>
		static async Task LoadAttributeDescriptions() {
			var serializer = new JsonSerializer();
			try {
				AttributeDescriptions = await ObtaVioServiceHttpClient.AttributeDescriptions();

				// File.CreateText truncates any existing cache, so the file is replaced by the
				// latest downloaded list.
				using (var sw = File.CreateText(AttributeCachePath))
				using (var writer = new JsonTextWriter(sw)) {
					serializer.Serialize(writer, AttributeDescriptions);
					return;
				}
			} catch (Exception) {
				// we'll try to read from the disk instead if a cache is available.
				if (File.Exists(AttributeCachePath)) {
					using (var sr = File.OpenText(AttributeCachePath))
					using (var reader = new JsonTextReader(sr)) {
						AttributeDescriptions = serializer.Deserialize<List<Obtavio.Licensing.Attribute>>(reader);
						return;
					}
				} else {
					// if we even couldn't open a cache file, we take the embedded one.
					using (var sr = new StringReader(Resources.AttributesJson))
					using (var reader = new JsonTextReader(sr)) {
						AttributeDescriptions = serializer.Deserialize<List<Obtavio.Licensing.Attribute>>(reader);
						return;
					}
				}
			}
		}

		/// <summary>
		/// Logs the status code of a rejected request and rethrows, so CreateLicense can show the
		/// server's message. Cleanup in the finally runs on success and on every failure.
		/// </summary>
		private static async Task<ActivationResponse> RequestDemoLicense(FormData formData) {
			try {
				var response = await ObtaVioServiceHttpClient.RequestDemoLicense(formData);
				return response;
			} catch (LicenseRequestException exception) {
				Logger.WriteLine($"Could not activate demo license. Received response code {exception.StatusCode}");
				throw;
			} finally {
				LicenseCrypt.Cleanup();
			}
		}

		/// <summary>
		/// The MachineInfo instance is used only to log the computer id; the service call receives
		/// just the product key. LicenseRequestException is logged and rethrown for CreateLicense
		/// to report, and Cleanup runs however the call ends.
		/// </summary>
		static async Task<ActivationResponse> Activate(string productKey) {
			try {
				Logger.WriteLine("Activating {0}", productKey);
				var computerInfo = new MachineInfo();

				Logger.WriteLine("ComputerInfo:{0}", computerInfo.ComputerId);
				Logger.WriteLine("requesting license for {0} from server", computerInfo.ComputerId);

				try {
					var response = await ObtaVioServiceHttpClient.ActivateLicense(productKey.ToString());
					return response;
				} catch (LicenseRequestException exception) {
					Logger.WriteLine($"Could not activate license key. Received response code {exception.StatusCode}");
					throw;
				}
			} finally {
				LicenseCrypt.Cleanup();
			}
		}

		/// <summary>
		/// Installs the product described by a successful activation. It copies the response into
		/// ProductData, builds a Product from that data's JSON, and stores it through the manager.
		/// When the new license is itself a demo, it removes demo licenses of the same group, then
		/// confirms with a dialog showing the validity period.
		/// </summary>
		private static void CreateCertificate(ActivationResponse activationResponse) {
			string productKey = activationResponse.ActivationKey;

			manager.LoadProduct(productKey);

			// Missing optional fields fall back: a null ProductId or GroupId becomes Guid.Empty,
			// and a null product or group name becomes StringResources.ProductName. ProductKey is
			// null when ToGuid rejects the key's shape.
			var data = new ProductData {
				ActivationKey = productKey,
				ProductKey = LicenseFormatter.ToGuid(productKey),
				ComputerId = activationResponse.ComputerId,
				FromDate = activationResponse.StartDate,
				ExpirationDate = activationResponse.EndDate,
				ProductCode = activationResponse.ProductId ?? Guid.Empty,
				DisplayName = activationResponse.ProductName ?? StringResources.ProductName,
				LicenseGroup = activationResponse.GroupId ?? Guid.Empty,
				GroupName = activationResponse.GroupName ?? StringResources.ProductName,
				Attributes = activationResponse.Attributes.ToArray(),
				IsDemoLicense = activationResponse.IsDemoLicense,
				ShouldCheckPeriodically = activationResponse.ShouldCheckPeriodically,
				ShouldCheckTime = activationResponse.ShouldCheckTime,
				CollaboLimit = activationResponse.CollaboLimit,
				MaintenanceEndDate = activationResponse.MaintenanceEndDate
			};

			var newProduct = Product.Create(JsonConvert.SerializeObject(data));

			// delete the demo licenses of the same group that are in the system
			var allDemoProducts = new List<License>();
			// The demo list is materialized with ToList before UpdateProduct, so the product being
			// installed now is not among the candidates deleted below. A non-demo activation
			// leaves the list empty and removes nothing.
			if (newProduct.IsDemoLicense) {
				allDemoProducts = InstalledLicenses.Where(l => l.IsDemoLicense).ToList();
			}

			manager.UpdateProduct(newProduct);

			foreach (var demoProduct in allDemoProducts) {
				// Static object.Equals compares the ids as objects, so a null group id in the
				// response matches no demo whose group id has a value, Guid.Empty included.
				if (Equals(demoProduct.GroupId, activationResponse.GroupId)) {
					manager.DeleteProduct(demoProduct.ActivationKey);
				}
			}


			var message = new ActivatedDialog() {
				Titel = "License Update"
			};
			// Dates are shown in local time; when the response has no product name, the activation
			// key is shown instead.
			message.Print("{0} was updated successfully.\n\nValid from {1} to {2}",
					  activationResponse.ProductName ?? activationResponse.ActivationKey,
					  activationResponse.StartDate.ToLocalTime().ToShortDateString(),
					  activationResponse.EndDate.ToLocalTime().ToShortDateString());
			message.ShowDialog();
		}

		/// <summary>
		/// Releases the license on the server. A LicenseRequestException is only logged, so
		/// DeactivateLicense still deletes the local product; any other exception propagates after
		/// Cleanup runs.
		/// </summary>
		static async Task Deactivate(string licenseKey) {
			try {
				var computerInfo = new MachineInfo();
				Logger.WriteLine("releasing license {1} for {0} from server", computerInfo.ComputerId, licenseKey);

				try {
					await ObtaVioServiceHttpClient.DeactivateLicense(licenseKey);
				} catch (LicenseRequestException exception) {
					Logger.WriteLine($"Could not deactivate license key. Received response code {exception.StatusCode}");
				}
			} finally {
				LicenseCrypt.Cleanup();
			}
		}

		[Obsolete("We don't use attribute files anymore")]
		private static void WriteAttributeFiles(ActivationResponse response) {
		}


		private delegate Task<ActivationResponse> ApiCaller();

		public static async Task UpdateDemoLicense(FormData formData) {
			Logger.WriteLine("Requesting a demo license");

			// Wrapping the request in a lambda lets the demo path share CreateLicense's error
			// dialogs and its final Updated event with normal activation.
			await CreateLicense(async () => {
				return await RequestDemoLicense(formData);
			});
		}

		public static async Task UpdateLicense(string productKey) {
			Logger.WriteLine("Updating license with key " + productKey);

			await CreateLicense(async () => {
				return await Activate(productKey);
			});
		}

		/// <summary>
		/// Failures from the service call or from CreateCertificate are handled here instead of
		/// propagating to the caller. The specific catch clauses precede the general Exception
		/// clause, as C# requires for derived exception types.
		/// </summary>
		private static async Task CreateLicense(Func<Task<ActivationResponse>> caller) {
			try {
				var response = await caller();

				CreateCertificate(response);


			} catch (System.ServiceModel.EndpointNotFoundException) {
				var message = new OfflineActivationDialog() {
					Titel = "Webservice not available",
					HasOk = false
				};
				message.Print("Could not connect to the license webservice.");
			} catch (LicenseRequestException exception) {
				var activatedDialog = new ActivatedDialog() {
					Titel = "License Update Failed"
				};
				var errorMessage = exception.Message + "\n\n";
				// Appends one block per error entry: the key, a colon and a line break, each value
				// on its own line, then a blank line; an entry with two values therefore adds four
				// lines after the message.
				if (exception.Errors != null) {
					foreach (var error in exception.Errors) {
						errorMessage += error.Key + ":\n" + string.Join("\n", error.Value) + "\n\n";
					}
				}
				activatedDialog.Print(errorMessage);
				activatedDialog.ShowDialog();
			} catch (RequestAcceptedException exception) {
				var activatedDialog = new ActivatedDialog() {
					Titel = "Request was accepted"
				};
				activatedDialog.Print(exception.Message);
				activatedDialog.ShowDialog();
			} catch (Exception exception) {
				var message = new ActivatedDialog() {
					Titel = "License Update failed"
				};
				message.Print("Updating your license failed, the following error message was returned:\n{0}\nIf this problem occurs again, please contact customer support.", exception.Message);
				// Logs the full exception, plus the inner exception's message when there is one,
				// while the dialog shows only the outer message.
				Logger.WriteLine("{0}", exception);
				if (exception.InnerException != null)
					Logger.WriteLine("InnerException: {0}", exception.InnerException.Message);
				message.ShowDialog();
			}
			// Runs after success and after every handled failure, so listeners refresh whatever
			// the outcome.
			RaiseUpdated();
		}


		[Obsolete("The new activation tool will not have offline activation (at least at first)")]
		private static void SaveOfflineRequest(string productKey) {
			Logger.WriteLine("OfflineActivation: writing license request to disc\n");

			SaveFileDialog sad = new SaveFileDialog();
			sad.Title = "Save license request";
			sad.FileName = "molicense.req";

			if (sad.ShowDialog() == true) {
				using (StreamWriter sw = new StreamWriter(sad.FileName)) {
					sw.Flush();
				}
				OfflineActivationDialog message = new OfflineActivationDialog() { Titel = "Request written to file", HasCancel = false, HasActivation = false, HasOk = true };
				message.Print("Please visit our website and upload the file you just saved to the offline-activation.");
				if (message.ShowDialog() == true) {
					SaveOfflineRequest(productKey);
				}
			}
		}

		public static void LoadOfflineRequest() {
		}

		/// <summary>
		/// Deactivate a product license and remove it from the system
		/// </summary>
		public static async Task DeactivateLicense(License license) {
			try {
				ActivatedDialog message = new ActivatedDialog() {
					Titel = "License Deactivation",
					HasCancel = true
				};

				message.Print("Do you want to deactivate the {0}-license on this computer? You can re-activate it by entering the product key again.", license.ProductName);

				// Only a confirmed dialog proceeds. The server release comes before the local
				// delete. Because Deactivate swallows LicenseRequestException, a server rejection
				// still removes the local product, while other errors skip the delete and show the
				// failure dialog.
				if (message.ShowDialog() == true) {
					await Deactivate(license.ActivationKey);
					manager.DeleteProduct(license.ActivationKey);

					message = new ActivatedDialog() {
						Titel = "License Deactivation",
						HasCancel = false
					};

					message.Print("The {0} license has been deactivated. Your license is now free for activation on any other computer.", license.ProductName);

					message.ShowDialog();
				}
			} catch (Exception exception) {
				var message = new ActivatedDialog() {
					Titel = "License Deactivation failed"
				};
				message.Print("Deactivating your license failed, the following error message was returned:\n{0}\nIf this problem occurs again, please contact customer support.", exception.Message);
				Logger.WriteLine("{0}", exception);
				if (exception.InnerException != null)
					Logger.WriteLine("InnerException: {0}", exception.InnerException.Message);
				message.ShowDialog();
			}
			// Also reached when the user cancels the confirmation.
			RaiseUpdated();
		}

		/// <summary>
		/// Select is lazy and each access builds a new query, so every enumeration asks
		/// LicenseManager for the installed products again. Keys are converted to the dashed
		/// license format. ProductName falls back from display name to group name to
		/// StringResources.ProductName.
		/// </summary>
		public static IEnumerable<License> InstalledLicenses {
			get {
				return LicenseManager.GetInstalledProducts(StringResources.CompanyName).Select(p => new License {
					ActivationKey = LicenseFormatter.ToLicenseFormat(p.Key),
					Attributes = p.Attributes,
					Id = p.Code,
					GroupId = p.GroupId,
					GroupName = p.GroupName ?? StringResources.ProductName,
					ProductName = p.DisplayName ?? p.GroupName ?? StringResources.ProductName,
					State = p.State,
					StartDate = p.StartDate,
					StopDate = p.StopDate,
					IsDemoLicense = p.IsDemoLicense,
					MaintenanceEndDate = p.MaintenanceEndDate
				});
			}
		}
		/// <summary>
		/// Holds only Guid.Empty until LoadGroupIds replaces it with the server's list.
		/// </summary>
		private static List<Guid> AttributeGroupIds { get; set; } = new List<Guid> { Guid.Empty };
	}
}
