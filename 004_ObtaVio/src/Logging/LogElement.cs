/*
 * Settings for one log sink, read by Logger. Type names the class to create, and Format holds
 * semicolon-separated tokens.
 */
namespace ObtaVio.Logging {
	public class LogElement {
		public string Name { get; set; } = string.Empty;
		public string Type { get; set; } = string.Empty;
		public string Format { get; set; } = "{DATETIME};{MACHINENAME};{EXENAME};{MESSAGE}";
		public string Path { get; set; } = string.Empty;
		public string ConnectString { get; set; } = string.Empty;
		public int MaxFiles { get; set; } = 10;
	}
}
