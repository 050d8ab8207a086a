/*
 * Runs each SignatureHelper check on the file named by the first argument and prints every result,
 * passing any further arguments as signing-certificate thumbprints; exit code 2 means no file was
 * given, and 0 means all checks ran.
 */
using System;
using System.Linq;
using Sydaro.Foundations.Refract.RefractM;

namespace Example
{
	/// <summary>
	/// Runs the library's jobs on one file: Example.exe FILE [THUMBPRINT ...]
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("usage: Example.exe FILE [THUMBPRINT ...]");
				return 2;
			}

			var fileName = args[0];
			// Each extra argument becomes a read-only SecureString, so with only a file given the
			// array is empty.
			var thumbPrints = args.Skip(1).Select(print => print.CreateSecureStringFromString()).ToArray();
			var status = SignatureHelper.VerifyDigitalSignature(fileName, false);
			Console.WriteLine("VerifyDigitalSignature: {0} ({1})", status, SignatureHelper.GetStatusMessage(status));
			Console.WriteLine("IsDigitalSignatureValid, validateCert false: {0}", SignatureHelper.IsDigitalSignatureValid(fileName, false));
			// The same file is checked twice so the output shows what validateCert changes.
			Console.WriteLine("IsDigitalSignatureValid, validateCert true: {0}", SignatureHelper.IsDigitalSignatureValid(fileName, true));
			Console.WriteLine("VerifySignatureAndSigningCert: {0}", SignatureHelper.VerifySignatureAndSigningCert(fileName, thumbPrints));
			Console.WriteLine("VerifySignatureByCatalog: {0}", SignatureHelper.VerifySignatureByCatalog(fileName));
			Console.WriteLine("MethodExists(Wintrust.dll, CryptCATAdminAcquireContext2): {0}", SignatureHelper.MethodExists("Wintrust.dll", "CryptCATAdminAcquireContext2"));
			return 0;
		}
	}
}
