/*
 * Reads and writes the licensing XML. LicenseRequest either builds a new document or parses one
 * whose Root holds Order, Customer and LicenseRequest elements, and exposes their attributes as
 * typed properties. LicenseResponse parses a Root holding Order, Customer and LicenseResponse
 * elements and only reads from it. Both load from Base64 by decoding the bytes as ASCII and then
 * parsing. Dates are stored as invariant-culture text and are parsed again on every read.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

using ObtaVio.Logging;

namespace ObtaVio {
	/// <summary>
	/// Document is excluded from serialization. OnSerializing copies its text into DocumentText
	/// first, and OnDeserialized parses that text back, so a deserialized request only works after
	/// both hooks have run.
	/// </summary>
	[Serializable]
	public class LicenseRequest {
		[NonSerialized]
		private XDocument Document;

		public XElement CustomerNode {
			get {
				return Document.Element("Root").Element("Customer");
			}
		}

		private XElement LicenseNode {
			get {
				return Document.Element("Root").Element("LicenseRequest");
			}
		}

		private XElement OrderNode {
			get {
				return Document.Element("Root").Element("Order");
			}
		}

		public string PublicKey {
			get {
				return LicenseNode.Attribute("public-key").Value;
			}
		}

		public string Mac {
			get {
				return LicenseNode.Attribute("mac").Value;
			}
		}

		/// <summary>
		/// The explicit Guid conversion throws when the attribute is missing. On a document made by
		/// Create, the value stays Guid.Empty until it is set.
		/// </summary>
		public Guid ProductCode {
			get {
				return (Guid)LicenseNode.Attribute("product-code");
			}
			set {
				LicenseNode.Attribute("product-code").SetValue(value);
			}
		}

		public Guid ProductKey {
			get {
				return (Guid)OrderNode.Attribute("product-key");
			}
		}

		public Guid CustomerId {
			get {
				return (Guid)CustomerNode.Attribute("id");
			}
			set {
				CustomerNode.Attribute("id").SetValue(value);
			}
		}

		/// <summary>
		/// Each read walks the live document again, so the result reflects later writes. The setter
		/// clears every child of LicenseAttributes and then adds one Attribute element per Guid,
		/// keeping order and duplicates.
		/// </summary>
		public IEnumerable<Guid> LicenseAttributes {
			get {
				return LicenseNode.Element("LicenseAttributes").Elements("Attribute").Select(attr => (Guid)attr.Attribute("guid"));
			}
			set {
				XElement attributesNode = LicenseNode.Element("LicenseAttributes");
				attributesNode.RemoveNodes();
				attributesNode.Add(value.Select(guid => new XElement("Attribute", new XAttribute("guid", guid))));
			}
		}

		/// <summary>
		/// Stored in the invariant general pattern, month/day/year then 24-hour time with seconds.
		/// Fractions of a second and the DateTime Kind are dropped, so Parse returns Unspecified
		/// even though Create writes UTC.
		/// </summary>
		public DateTime Start {
			get {
				return DateTime.Parse(LicenseNode.Attribute("start").Value, FormatProvider);
			}
			set {
				LicenseNode.Attribute("start").SetValue(value.ToString(FormatProvider));
			}
		}

		public DateTime Stop {
			get {
				return DateTime.Parse(LicenseNode.Attribute("stop").Value, FormatProvider);
			}
			set {
				LicenseNode.Attribute("stop").SetValue(value.ToString(FormatProvider));
			}
		}

		/// <summary>
		/// Adds a new attribute to Customer. A name already present makes Add throw, so this cannot
		/// overwrite a field. GetCustomerField reads Value and fails with a null reference when the
		/// attribute is absent.
		/// </summary>
		public void SetCustomerField(string field, object value) {
			CustomerNode.Add(new XAttribute(field, value));
		}

		public string GetCustomerField(string field) {
			return CustomerNode.Attribute(field).Value;
		}

		private LicenseRequest(string requestXml, bool base64Encoded) {
			if (base64Encoded) {
				Document = XDocument.Parse(Encoding.ASCII.GetString(Convert.FromBase64String(requestXml)));
			} else {
				Document = XDocument.Parse(requestXml);
			}
		}

		/// <summary>
		/// Builds a fresh request: the caller's product key and MAC, empty Guids for the product
		/// code and customer id, start and stop both set to the current UTC time, the local public
		/// key, and an empty LicenseAttributes element for the setter to fill. Exceptions are
		/// logged, not rethrown.
		/// </summary>
		private LicenseRequest(string mac, Guid productKey) {
			try {
				Logger.WriteLine("product-code: {0}", Guid.Empty);
				Logger.WriteLine("start: {0}", DateTime.Now.ToUniversalTime().ToString(FormatProvider));
				Logger.WriteLine("stop: {0}", DateTime.Now.ToUniversalTime().ToString(FormatProvider));
				Logger.WriteLine("public-key: {0}", LicenseCrypt.PublicKey);

				Document = new XDocument(new object[] {
				new XElement("Root", new object[] {
				new XElement("Order", new XAttribute("product-key", productKey)),
				new XElement("Customer", new XAttribute("id", Guid.Empty)),
				new XElement("LicenseRequest", new object[] {
				new XAttribute("mac", mac),
				new XAttribute("product-code", Guid.Empty),
				new XAttribute("start", DateTime.Now.ToUniversalTime().ToString(FormatProvider)),
				new XAttribute("stop", DateTime.Now.ToUniversalTime().ToString(FormatProvider)),
				new XAttribute("public-key", LicenseCrypt.PublicKey),
				new XElement("LicenseAttributes")
					})
				})
			});

				// The declaration is attached after the tree is built. When the document is saved
				// to a TextWriter, the encoding named in the declaration follows that writer.
				Document.Declaration = new XDeclaration("1.0", "utf-8", "yes");
			} catch (Exception e) {
				Logger.WriteLine("Error creating license request:\n{0}", e);
			}
		}

		public static LicenseRequest FromBase64(string encodedXmlString) {
			return new LicenseRequest(encodedXmlString, true);
		}

		public static LicenseRequest FromString(string xmlString) {
			return new LicenseRequest(xmlString, false);
		}

		public static LicenseRequest Create(string mac, Guid productKey) {
			return new LicenseRequest(mac, productKey);
		}

		/// <summary>
		/// Saved without indentation. The characters are then taken as ASCII bytes and
		/// Base64-encoded, matching the FromBase64 path.
		/// </summary>
		public string ToBase64() {
			var utf8 = new Utf8StringWriter();
			Document.Save(utf8, SaveOptions.DisableFormatting);
			return Convert.ToBase64String(Encoding.ASCII.GetBytes(utf8.ToString()));
		}

		public override string ToString() {
			var utf8 = new StringWriter();
			Document.Save(utf8);
			return utf8.ToString();
		}

		[NonSerialized]
		private static IFormatProvider FormatProvider = CultureInfo.InvariantCulture.DateTimeFormat;

		private string DocumentText { get; set; }

		[OnSerializing]
		internal void OnSerializingMethod(StreamingContext context) {
			DocumentText = ToString();
		}

		[OnSerialized]
		internal void OnSerializedMethod(StreamingContext context) {
		}

		[OnDeserialized]
		internal void OnDeserializedMethod(StreamingContext context) {
			Document = XDocument.Parse(DocumentText);
		}

		[OnDeserializing]
		internal void OnDeserializingMethod(StreamingContext context) {
		}
	}

	/// <summary>
	/// Read-only counterpart of LicenseRequest. Most getters throw when their attribute or element
	/// is missing.
	/// </summary>
	public class LicenseResponse {
		private XDocument Document;

		public XElement LicenseNode {
			get {
				return Document.Element("Root").Element("LicenseResponse");
			}
		}

		public XElement CustomerNode {
			get {
				return Document.Element("Root").Element("Customer");
			}
		}

		private XElement OrderNode {
			get {
				return Document.Element("Root").Element("Order");
			}
		}

		public Guid ProductCode {
			get {
				return (Guid)LicenseNode.Attribute("product-code");
			}
		}

		public Guid ProductKey {
			get {
				return (Guid)OrderNode.Attribute("product-key");
			}
		}

		public string ProductName {
			get {
				return LicenseNode.Attribute("product-name").Value;
			}
		}

		public string DisplayName {
			get {
				return CustomerNode.Attribute("display-name").Value;
			}
		}

		public string ProductGroupName {
			get {
				return LicenseNode.Attribute("group-name").Value;
			}
		}

		public Guid ProductGroupGuid {
			get {
				return (Guid)LicenseNode.Attribute("group-guid");
			}
		}

		public Guid CustomerId {
			get {
				return (Guid)CustomerNode.Attribute("id");
			}
		}

		public string Mac {
			get {
				return LicenseNode.Attribute("mac").Value;
			}
		}

		public DateTime Start {
			get {
				return DateTime.Parse(LicenseNode.Attribute("start").Value, FormatProvider);
			}
		}

		/// <summary>
		/// Unlike Start, any failure here, whether a missing attribute or unparsable text, yields
		/// DateTime.MinValue instead of an exception.
		/// </summary>
		public DateTime Stop {
			get {
				try {
					return DateTime.Parse(LicenseNode.Attribute("stop").Value, FormatProvider);
				} catch {
					return DateTime.MinValue;
				}
			}
		}

		public IEnumerable<Guid> LicenseAttributes {
			get {
				return LicenseNode.Element("LicenseAttributes").Elements("Attribute").Select(attr => (Guid)attr.Attribute("guid"));
			}
		}

		public string GetCustomerField(string field) {
			return CustomerNode.Attribute(field).Value;
		}

		private LicenseResponse(string responseXml, bool base64Encoded) {
			if (base64Encoded) {
				var xmlString = Encoding.ASCII.GetString(Convert.FromBase64String(responseXml));
				Document = XDocument.Parse(xmlString);
			} else {
				Document = XDocument.Parse(responseXml);
			}
		}

		public override string ToString() {
			var utf8 = new StringWriter();
			Document.Save(utf8);
			return utf8.ToString();
		}

		private static IFormatProvider FormatProvider = CultureInfo.InvariantCulture.DateTimeFormat;

		public static LicenseResponse FromBase64(string encodedXmlString) {
			return new LicenseResponse(encodedXmlString, true);
		}
	}
}
