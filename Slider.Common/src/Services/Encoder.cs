/*
 * Shift cipher over a fixed alphabet, where each character is replaced by the one key places
 * further on, wrapping at the end. EncryptBase64 UTF-8 encodes a string, base64-encodes it and
 * shifts the result with the base64-capable alphabet; DecryptBase64 reverses this and picks one of
 * three alphabets by version. Random padding draws on one shared Random.
 */
using System;
using System.Linq;
using System.Text;

namespace Slider.Common.Services
{
	public class Encoder : Singletone<Encoder>
	{
		/// <summary>
		/// The alphabets differ only in their trailing symbols (67, 68 and 70 characters); changing
		/// their order or contents makes stored tokens decode to different text.
		/// </summary>
		private const string DefaultAlphabet = "@_-0123456789,.abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
		private const string OldBase64Alphabet = "@_-0123456789,.abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ=";
		private const string Base64Alphabet = "@_-0123456789,.abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ=+/";

		private readonly Random _random = new Random();

		public string DecryptBase64(int key, string encrypted, int version = 3)
		{
			string alphabet;
			switch (version)
			{
				case 1:
					alphabet = DefaultAlphabet;
					break;
				case 2:
					alphabet = OldBase64Alphabet;
					break;
				default:
					alphabet = Base64Alphabet;
					break;
			}

			var base64 = DecryptTokenAI(key, encrypted, alphabet);
			return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
		}

		public string EncryptBase64(int key, string value)
		{
			var base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
			return CreateTokenAI(key, base64, false, Base64Alphabet);
		}

		public string DecryptTokenAI(int key, string encryptedString, string alphabet = DefaultAlphabet)
		{
			var length = alphabet.Length;
			// The key is reduced modulo the alphabet length, e.g. key 75 with the 70-character
			// base64 alphabet becomes 5.
			if (key >= length)
				key %= length;

			var result = new StringBuilder();
			foreach (var symbol in encryptedString)
			{
				var index = alphabet.IndexOf(symbol) - key;
				// Wraps backwards: with DefaultAlphabet and key 5, '1' at index 4 gives -1, plus
				// 67 is 66, 'Z'.
				if (index < 0)
					index += length;
				result.Append(alphabet[index]);
			}
			return result.ToString();
		}

		public string CreateTokenAI(int key, string userEmail, bool isEmail, string alphabet = DefaultAlphabet)
		{
			var length = alphabet.Length;
			if (key >= length)
				key %= length;

			var result = new StringBuilder();
			// With isEmail, a random prefix as long as the input is put first, doubling the
			// length; DecryptTokenAI does not strip it.
			if (isEmail)
				result.Append(GenerateAlphanumCryptString(userEmail.Length, DefaultAlphabet));

			foreach (var symbol in userEmail)
			{
				var index = alphabet.IndexOf(symbol) + key;
				// Wraps forwards: with DefaultAlphabet and key 5, 'Z' at 66 gives 71, minus 67 is
				// 4, '1'.
				result.Append(index < length ? alphabet[index] : alphabet[index - length]);
			}
			return result.ToString();
		}

		private string GenerateAlphanumCryptString(int length, string alphabet = DefaultAlphabet)
		{
			// Each character is drawn independently from the alphabet with the shared Random.
			return new string(Enumerable.Repeat(alphabet, length)
				.Select(s => s[_random.Next(s.Length)])
				.ToArray());
		}
	}
}
