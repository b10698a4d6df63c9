using System;
using System.Text;

namespace Norvitia
{
	/// <summary>
	/// Reversible, deterministic text encoding for the save string and the account fields: the
	/// UTF-8 bytes are XORed with a key stream seeded by the key char and written as hex digits,
	/// so the result is safe in PlayerPrefs, form posts and the server's comma-separated replies.
	/// </summary>
	public static class kEncryption
	{
		public static string Encrypt(string text, char key)
		{
			return Convert.ToHexString(Xor(Encoding.UTF8.GetBytes(text ?? string.Empty), key));
		}

		/// <summary>
		/// Text that is not hex (a damaged or foreign save) decodes to an empty string.
		/// </summary>
		public static string Decrypt(string text, char key)
		{
			try
			{
				return Encoding.UTF8.GetString(Xor(Convert.FromHexString(text ?? string.Empty), key));
			}
			catch (FormatException)
			{
				return string.Empty;
			}
		}

		private static byte[] Xor(byte[] data, char key)
		{
			uint state = key;
			for (int i = 0; i < data.Length; i++)
			{
				// Linear congruential step; the top byte of the state is the next key byte.
				state = state * 1664525u + 1013904223u;
				data[i] ^= (byte)(state >> 24);
			}
			return data;
		}
	}
}
