using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

using ObtaVio.Logging;
using ObtaVio.Sources.Models;

namespace ObtaVio {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {
		protected override void OnStartup(StartupEventArgs e) {
			Current.DispatcherUnhandledException += Current_DispatcherUnhandledException;
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

			LoadConfigurations();
			StringResources.Init(this);

			base.OnStartup(e);
		}

		private void LoadConfigurations() {
			var configs = new string[] {
				Path.Combine("Resources", "Strings"),
				Path.Combine("Resources", "Server"),
				Path.Combine("Resources", "Loggers")
			};

			foreach (var config in configs) {
				ResourceDictionary resource = GetResource(config);
				Resources.MergedDictionaries.Add(resource);
			}
		}

		private static ResourceDictionary GetResource(string resourceName) {
#if DEBUG
			resourceName += ".dev";
#else
		resourceName += ".prod";
#endif
			resourceName += ".xaml";

			while (true) {
				try {
					ResourceDictionary resource = new ResourceDictionary() {
						Source = new Uri(resourceName, UriKind.RelativeOrAbsolute)
					};

					return resource;
				} catch (IOException e) {
					int first = resourceName.IndexOf('.');
					int second = resourceName.IndexOf('.', first + 1);

					if (second == -1) {
						throw new IOException($"Could not find {resourceName} or any related file", e);
					}

					resourceName = resourceName.Substring(0, first) + resourceName.Substring(second);
				}
			}
		}

		private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs args) {
			Exception exception = args.ExceptionObject as Exception;

			Logger.WriteLine("{0}\n{1}", exception, exception.InnerException);
		}

		private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args) {
			Logger.WriteLine("{0}\n{1}", args.Exception, args.Exception.InnerException);
		}
	}
}
