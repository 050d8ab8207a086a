using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Sydaro.Foundations.Refract.RefractM
{
	public static class SecureStringExtensions
	{
		/// <summary>
		/// Copies a string into a read-only SecureString.
		/// </summary>
		public static SecureString CreateSecureStringFromString(this string value)
		{
			var secureString = new SecureString();
			foreach (var c in value)
			{
				secureString.AppendChar(c);
			}
			secureString.MakeReadOnly();
			return secureString;
		}

		/// <summary>
		/// Reads a SecureString back into a string.
		/// </summary>
		public static string ConvertToString(this SecureString value)
		{
			var pointer = Marshal.SecureStringToGlobalAllocUnicode(value);
			try
			{
				return Marshal.PtrToStringUni(pointer);
			}
			finally
			{
				Marshal.ZeroFreeGlobalAllocUnicode(pointer);
			}
		}
	}
}
