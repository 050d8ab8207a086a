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
	/// self-signed one; the CA-signed PE with one byte changed; and in WINTRUST_CATROOT two catalogs that the
	/// publisher signed, one listing the unsigned PE by its SHA256 hash, one another PE by its SHA1 hash.
	/// </summary>
	internal static class TestFiles
	{
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "security tests " + Guid.NewGuid().ToString("N"));
		public static readonly string Unsigned = Path.Combine(Folder, "unsigned.dll");
		public static readonly string Sha1Listed = Path.Combine(Folder, "sha1 listed.dll");
		public static readonly string Unlisted = Path.Combine(Folder, "unlisted.dll");
		public static readonly string CaSigned = Path.Combine(Folder, "signed.dll");
		public static readonly string SelfSigned = Path.Combine(Folder, "self.dll");
		public static readonly string Changed = Path.Combine(Folder, "changed.dll");
		public static readonly string SelfThumbprint;

		static TestFiles()
		{
			Directory.CreateDirectory(Path.Combine(Folder, "catroot"));
			File.Copy(typeof(SignatureHelper).Assembly.Location, Unsigned);
			File.Copy(typeof(TestFiles).Assembly.Location, Sha1Listed);
			File.Copy(typeof(Xunit.Assert).Assembly.Location, Unlisted);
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

			WriteCatalog(Unsigned, "sha256", 32);
			WriteCatalog(Sha1Listed, "sha1", 20);

			Environment.SetEnvironmentVariable("WINTRUST_CAFILE", Path.Combine(Folder, "ca.pem"));
			Environment.SetEnvironmentVariable("WINTRUST_CATROOT", Path.Combine(Folder, "catroot"));
		}

		/// <summary>
		/// Writes catroot/ALGORITHM.cat, signed by the publisher, listing the file by its Authenticode hash.
		/// </summary>
		private static void WriteCatalog(string fileName, string algorithm, int hashSize)
		{
			// the hash is the OCTET STRING before the final empty SET of what extract-data writes
			Run("osslsigncode", "extract-data -h " + algorithm + " -in \"" + fileName + "\" -out " + algorithm + ".der");
			var data = File.ReadAllBytes(Path.Combine(Folder, algorithm + ".der"));
			var hash = BitConverter.ToString(data, data.Length - hashSize - 2, hashSize).Replace("-", string.Empty);
			var tag = BitConverter.ToString(Encoding.Unicode.GetBytes(hash)).Replace("-", string.Empty);
			File.WriteAllText(Path.Combine(Folder, algorithm + ".cnf"), string.Join("\n",
				"asn1=SEQUENCE:ctl", "[ctl]", "usage=SEQUENCE:usage", "id=FORMAT:HEX,OCTETSTRING:01", "time=UTCTIME:261213000000Z",
				"alg=SEQUENCE:memberalg", "members=SEQUENCE:members", "[usage]", "oid=OID:1.3.6.1.4.1.311.12.1.1",
				"[memberalg]", "oid=OID:1.3.6.1.4.1.311.12.1.2", "null=NULL", "[members]", "m=SEQUENCE:member",
				"[member]", "tag=FORMAT:HEX,OCTETSTRING:" + tag, "attrs=SET:attrs", "[attrs]", "a=SEQUENCE:attr",
				"[attr]", "oid=OID:1.3.6.1.4.1.311.2.1.4", "v=SET:indirect", "[indirect]", "c=SEQUENCE:content",
				"[content]", "data=SEQUENCE:pe", "digest=SEQUENCE:digest", "[pe]", "oid=OID:1.3.6.1.4.1.311.2.1.15",
				"image=SEQUENCE:image", "[image]", "flags=FORMAT:HEX,BITSTRING:00",
				"file=EXPLICIT:0,EXPLICIT:2,IMPLICIT:0,BMPSTRING:<<<Obsolete>>>", "[digest]", "alg=SEQUENCE:hashalg",
				"hash=FORMAT:HEX,OCTETSTRING:" + hash, "[hashalg]", "oid=OID:" + algorithm, "null=NULL", ""));
			Run("openssl", "asn1parse -genconf " + algorithm + ".cnf -noout -out " + algorithm + ".ctl");
			Run("openssl", "cms -sign -binary -nodetach -outform DER -econtent_type 1.3.6.1.4.1.311.10.1 -md sha256 -nosmimecap -in " +
				algorithm + ".ctl -signer leaf.pem -inkey leaf.key -out catroot/" + algorithm + ".cat");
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
