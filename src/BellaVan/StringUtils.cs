/*
 * Builds random strings of uppercase letters and digits from a cryptographic random source.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace BellaVan{
	internal class StringUtils{	
		private static RNGCryptoServiceProvider random = new RNGCryptoServiceProvider();

		private  StringUtils () {
		
		}

		public static string RandomString(int length)
		{
			return new string ((from s in Enumerable.Repeat ("ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", length) select s [NextIndex (s.Length)]).ToArray ());
		}

		private static int NextIndex(int max)
		{
			byte[] buffer = new byte[4];
			// Rejection sampling avoids modulo bias: for 36 characters the limit is 4294967292, so
			// the four highest draws are retried.
			uint limit = uint.MaxValue - (uint.MaxValue % (uint)max);
			uint value;
			do {
				random.GetBytes (buffer);
				value = BitConverter.ToUInt32 (buffer, 0);
			} while (value >= limit);
			return (int)(value % (uint)max);
		}
	}
}
