/*
 * Converts 16-byte GUIDs to 31-character license keys and back. Each 8-byte half is read as a
 * 64-bit value and emitted low bits first as 13 characters of the 32-symbol alphabet, 5 bits each,
 * with bytes 8–15 first. Dashes then split the 26 characters into five groups of five and one
 * final character.
 */
using System;
using System.Text;
using System.Linq;

namespace ObtaVio
{
	public static class LicenseFormatter
	{
		private static string letters = "23456789ABCDEFGHJKLMNPQRSTUVWXYZ";

		public static bool ValidLetter(char letter) {
			return letters.Contains(letter);
		}

		public static string ToLicenseFormat(string guid) {
			return ToLicenseFormat(new Guid(guid));
		}

		public static string ToLicenseFormat(Guid guid) {
			return ToLicenseFormat(guid.ToByteArray());
		}

		public static string ToLicenseFormat(byte[] bytes) {
			StringBuilder sb = new StringBuilder(32);

			long value1 = BitConverter.ToInt64(bytes, 0);
			long value2 = BitConverter.ToInt64(bytes, 8);

			// A half equal to 37 gives index 5 ('7'), then 1 ('3'), then eleven 0s ('2').
			for (int i = 0; i < 13; i++) { long x = value2 & 31; value2 >>= 5; sb.Append(letters[(int)x]); }
			for (int i = 0; i < 13; i++) { long x = value1 & 31; value1 >>= 5; sb.Append(letters[(int)x]); }

			for (int i = 25; i > 0; i -= 5) { sb.Insert(i, '-'); }

			return sb.ToString();
		}

		public static Guid? ToGuid(string licenseKey) {
			if (string.IsNullOrWhiteSpace(licenseKey)) return null;
			if (licenseKey.Length != 31) return null;
			if (licenseKey.Count(c => c == '-') != 5) return null;

			string s = licenseKey.ToUpperInvariant().Replace("-", "");


			long value1 = 0;
			long value2 = 0;

			int offset = s.Length - 1;
			// Reading from the end and shifting left undoes the low-first order; a character
			// outside the alphabet yields -1 and sets every bit.
			for (; offset > 12; offset--) { long x = letters.IndexOf(s[offset]); value2 <<= 5; value2 |= x; }
			for (; offset >= 0; offset--) { long x = letters.IndexOf(s[offset]); value1 <<= 5; value1 |= x; }

			byte[] bytes = new byte[16];

			Buffer.BlockCopy(BitConverter.GetBytes(value2), 0, bytes, 0, 8);
			Buffer.BlockCopy(BitConverter.GetBytes(value1), 0, bytes, 8, 8);

			return new Guid(bytes);
		}
	}

}
