/*
 * Implements RC4 over strings read as Windows-1252 bytes. Encrypt schedules a 256-entry state from
 * the key, XORs each data byte with the keystream and returns lowercase hex. Decrypt unpacks its
 * hex input, runs Encrypt and unpacks the hex result back to text.
 */
using System;
using System.Text;

namespace PrivaVia.Utility
{
	public class RC4
	{
		private static int ord(char ch) {
			return Encoding.GetEncoding(1252).GetBytes(ch.ToString())[0];
		}
		private static char chr(int i) {
			Byte[] bytes = { (byte)i };
			return Encoding.GetEncoding(1252).GetString(bytes)[0];
		}
		
		/// <summary>
		/// Converts hex digit pairs to bytes, padding an odd final digit with 0, so "abc" becomes
		/// 0xab, 0xc0; packtype is ignored.
		/// </summary>
		private static string pack(string packtype, string datastring) {//only H* is used
			int datalen = datastring.Length;
			int strlen = datastring.Length / 2 + datastring.Length % 2;
			Byte[] bindata = new Byte[strlen];
			int t;
			char[] tcarr = new char[2];
			int j = 0;
			for (t = 0; t < datalen; t += 2) {
				tcarr[0] = datastring[t];
				if (datalen - t == 1) {
					tcarr[1] = '0';
				} else {
					tcarr[1] = datastring[t + 1];
				}
				string strtemp = new string(tcarr, 0, 2);
				try {
					bindata[j++] = Byte.Parse(strtemp, System.Globalization.NumberStyles.HexNumber);
				} catch { }
			}
			return Encoding.GetEncoding(1252).GetString(bindata);
		}
		public static string bin2hex(string bindata) {
			
			Byte[] strbuf = Encoding.GetEncoding(1252).GetBytes(bindata);
			string outdata = "";
			for (int i = 0; i < strbuf.Length; i++) {
				outdata += strbuf[i].ToString("x2");
			}
			return outdata;
		}
		
		public static string Encrypt(string pwd, string data, bool ispwdHex) {
			if (data == null || data.Length == 0)
				return "";
			
			if (ispwdHex) {
				pwd = pack("H*", pwd);
			}
			
			int pwdlen = pwd.Length;
			int datalen = data.Length;
			
			int[] key = new int[256];
			int[] box = new int[256];
			Byte[] cipher = new Byte[data.Length];
			
			for (int i = 0; i < 256; i++) {
				// Repeats the key cyclically across 256 entries, so the key must be non-empty
				// since its length is the modulus.
				key[i] = ord(pwd[i % pwdlen]);
				box[i] = i;
			}
			int j = 0;
			for (int i = 0; i < 256; i++) {
				j = (j + box[i] + key[i]) % 256;
				int tmp = box[i];
				box[i] = box[j];
				box[j] = tmp;
			}
			int a;
			j = a = 0;
			// For each data character, a further state swap produces keystream byte k, and the
			// output is one byte per input character.
			for (int i = 0; i < datalen; i++) {
				a = (a + 1) % 256;
				j = (j + box[a]) % 256;
				int tmp = box[a];
				box[a] = box[j];
				box[j] = tmp;
				int k = box[((box[a] + box[j]) % 256)];
				cipher[i] = (byte)(ord(data[i]) ^ k);
			}
			return bin2hex(Encoding.GetEncoding(1252).GetString(cipher));
		}
		
		public static string Decrypt (string pwd, string data, bool ispwdHex) {
			return pack("H*", Encrypt(pwd, pack("H*", data), ispwdHex));
		}
	}
}
