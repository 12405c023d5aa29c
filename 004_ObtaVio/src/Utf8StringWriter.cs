/*
 * StringWriter whose Encoding reports UTF-8 instead of UTF-16, so XML written through it declares
 * utf-8.
 */
using System.IO;
using System.Text;

namespace ObtaVio
{
	class Utf8StringWriter : StringWriter
	{
		public override Encoding Encoding {
			get {
				return Encoding.UTF8;
			}
		}
	}
}
