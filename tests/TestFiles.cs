using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Sydaro.Foundations.Refract.RefractM;

namespace Security.Tests
{
	/// <summary>
	/// The test inputs, made once with openssl and osslsigncode in a folder whose name has a space: a test CA
	/// (WINTRUST_CAFILE); PEs signed by a code-signing certificate it issued to the publisher and by a
	/// self-signed one; the CA-signed PE with one byte changed; and a catalog (WINTRUST_CATROOT) that the
	/// publisher signed, listing the unsigned PE.
	/// </summary>
	internal static class TestFiles
	{
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "security tests " + Guid.NewGuid().ToString("N"));
		public static readonly string Unsigned = Path.Combine(Folder, "unsigned.dll");
		public static readonly string Unlisted = Path.Combine(Folder, "unlisted.dll");
		public static readonly string CaSigned = Path.Combine(Folder, "signed.dll");
		public static readonly string SelfSigned = Path.Combine(Folder, "self.dll");
		public static readonly string Changed = Path.Combine(Folder, "changed.dll");
		public static readonly string SelfThumbprint;

		static TestFiles()
		{
			Directory.CreateDirectory(Path.Combine(Folder, "catroot"));
			File.Copy(typeof(SignatureHelper).Assembly.Location, Unsigned);
			File.Copy(typeof(TestFiles).Assembly.Location, Unlisted);
			File.WriteAllText(Path.Combine(Folder, "leaf.ext"), "extendedKeyUsage=codeSigning\n");
			Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 30 -subj \"/CN=Test Root\" -keyout ca.key -out ca.pem");
			Run("openssl", "req -newkey rsa:2048 -nodes -subj \"/O=Sydaro/CN=Sydaro, Inc.\" -keyout leaf.key -out leaf.csr");
			Run("openssl", "x509 -req -days 30 -in leaf.csr -CA ca.pem -CAkey ca.key -CAcreateserial -extfile leaf.ext -out leaf.pem");
			Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 30 -subj \"/CN=Self Signed\" -addext extendedKeyUsage=codeSigning -keyout self.key -out self.pem");
			Run("osslsigncode", "sign -certs leaf.pem -key leaf.key -h sha256 -in unsigned.dll -out signed.dll");
			Run("osslsigncode", "sign -certs self.pem -key self.key -h sha256 -in unsigned.dll -out self.dll");
			var bytes = File.ReadAllBytes(CaSigned);
			bytes[0x60] ^= 1;
			File.WriteAllBytes(Changed, bytes);
			SelfThumbprint = new X509Certificate2(Path.Combine(Folder, "self.pem")).Thumbprint;

			// the unsigned PE's SHA256 Authenticode hash is the OCTET STRING before the final empty SET
			Run("osslsigncode", "extract-data -h sha256 -in unsigned.dll -out unsigned.der");
			var data = File.ReadAllBytes(Path.Combine(Folder, "unsigned.der"));
			var hash = BitConverter.ToString(data, data.Length - 34, 32).Replace("-", string.Empty);
			var tag = BitConverter.ToString(Encoding.Unicode.GetBytes(hash)).Replace("-", string.Empty);
			File.WriteAllText(Path.Combine(Folder, "ctl.cnf"), string.Join("\n",
				"asn1=SEQUENCE:ctl", "[ctl]", "usage=SEQUENCE:usage", "id=FORMAT:HEX,OCTETSTRING:01", "time=UTCTIME:261213000000Z",
				"alg=SEQUENCE:memberalg", "members=SEQUENCE:members", "[usage]", "oid=OID:1.3.6.1.4.1.311.12.1.1",
				"[memberalg]", "oid=OID:1.3.6.1.4.1.311.12.1.2", "null=NULL", "[members]", "m=SEQUENCE:member",
				"[member]", "tag=FORMAT:HEX,OCTETSTRING:" + tag, "attrs=SET:attrs", "[attrs]", "a=SEQUENCE:attr",
				"[attr]", "oid=OID:1.3.6.1.4.1.311.2.1.4", "v=SET:indirect", "[indirect]", "c=SEQUENCE:content",
				"[content]", "data=SEQUENCE:pe", "digest=SEQUENCE:digest", "[pe]", "oid=OID:1.3.6.1.4.1.311.2.1.15",
				"image=SEQUENCE:image", "[image]", "flags=FORMAT:HEX,BITSTRING:00",
				"file=EXPLICIT:0,EXPLICIT:2,IMPLICIT:0,BMPSTRING:<<<Obsolete>>>", "[digest]", "alg=SEQUENCE:sha256",
				"hash=FORMAT:HEX,OCTETSTRING:" + hash, "[sha256]", "oid=OID:sha256", "null=NULL", ""));
			Run("openssl", "asn1parse -genconf ctl.cnf -noout -out ctl.der");
			Run("openssl", "cms -sign -binary -nodetach -outform DER -econtent_type 1.3.6.1.4.1.311.10.1 -md sha256 -nosmimecap -in ctl.der -signer leaf.pem -inkey leaf.key -out catroot/test.cat");

			Environment.SetEnvironmentVariable("WINTRUST_CAFILE", Path.Combine(Folder, "ca.pem"));
			Environment.SetEnvironmentVariable("WINTRUST_CATROOT", Path.Combine(Folder, "catroot"));
		}

		private static void Run(string program, string arguments)
		{
			var process = Process.Start(new ProcessStartInfo(program, arguments)
			{
				WorkingDirectory = Folder,
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			});
			var errors = process.StandardError.ReadToEndAsync();
			var output = process.StandardOutput.ReadToEnd() + errors.Result;
			process.WaitForExit();
			if (process.ExitCode != 0)
			{
				throw new InvalidOperationException(program + " " + arguments + ": " + output);
			}
		}
	}
}
