/*
 * xUnit tests of SignatureHelper against files that TestFiles builds on first use; its static
 * constructor also sets WINTRUST_CAFILE and WINTRUST_CATROOT. The tests cover status messages,
 * embedded signatures with and without certificate validation, thumbprint checks, catalog lookup
 * and export lookup.
 */
using Sydaro.Foundations.Refract.RefractM;
using Xunit;

namespace Security.Tests
{
	public class StatusMessageTests
	{
		/// <summary>
		/// A listed status maps to its text, while an unlisted value such as 0x12345678 yields
		/// Unknown.
		/// </summary>
		[Theory]
		[InlineData(WinVerifyStatus.TRUST_E_BAD_DIGEST, "The objects digest did not verify")]
		[InlineData((WinVerifyStatus)0x12345678, "Unknown")]
		public void GetStatusMessageExplainsListedStatusesOnly(WinVerifyStatus status, string message)
		{
			Assert.Equal(message, SignatureHelper.GetStatusMessage(status));
		}
	}

	public class FileSignatureTests
	{
		[Fact]
		public void CaSignedFileVerifies()
		{
			Assert.Equal(WinVerifyStatus.TRUST_E_SUCCESS, SignatureHelper.VerifyDigitalSignature(TestFiles.CaSigned, true));
		}

		[Fact]
		public void UnsignedFileIsNotValid()
		{
			Assert.False(SignatureHelper.IsDigitalSignatureValid(TestFiles.Unsigned, false));
		}

		[Fact]
		public void SelfSignedFileIsValidOnlyWithoutCertValidation()
		{
			Assert.True(SignatureHelper.IsDigitalSignatureValid(TestFiles.SelfSigned, false));
			// The test CA did not issue the self-signed certificate, so only the check without
			// certificate validation accepts it.
			Assert.False(SignatureHelper.IsDigitalSignatureValid(TestFiles.SelfSigned, true));
		}

		[Fact]
		public void ChangedFileIsNotValid()
		{
			// Changed is the CA-signed file with bit 0 of byte 0x60 flipped.
			Assert.False(SignatureHelper.IsDigitalSignatureValid(TestFiles.Changed, false));
		}
	}

	public class SigningCertTests
	{
		[Fact]
		public void SelfSignedFileNeedsItsThumbprint()
		{
			Assert.True(SignatureHelper.VerifySignatureAndSigningCert(TestFiles.SelfSigned, new[] { TestFiles.SelfThumbprint.CreateSecureStringFromString() }));
			// With no thumbprints passed, the same file is rejected.
			Assert.False(SignatureHelper.VerifySignatureAndSigningCert(TestFiles.SelfSigned));
		}

		[Fact]
		public void PublisherSignedFilePassesByItsSubjectName()
		{
			Assert.True(SignatureHelper.VerifySignatureAndSigningCert(TestFiles.CaSigned));
		}
	}

	public class CatalogTests
	{
		[Fact]
		public void OnlyFilesListedInACatalogVerify()
		{
			// The test catalogs list Unsigned by its SHA256 hash and Sha1Listed by its SHA1 hash;
			// Unlisted is in neither, and a missing file gives false.
			Assert.True(SignatureHelper.VerifySignatureByCatalog(TestFiles.Unsigned));
			Assert.True(SignatureHelper.VerifySignatureByCatalog(TestFiles.Sha1Listed));
			Assert.False(SignatureHelper.VerifySignatureByCatalog(TestFiles.Unlisted));
			Assert.False(SignatureHelper.VerifySignatureByCatalog(TestFiles.Folder + "/missing.dll"));
		}
	}

	public class MethodExistsTests
	{
		[Theory]
		[InlineData("Wintrust.dll", "CryptCATAdminAcquireContext2", true)]
		[InlineData("Wintrust.dll", "NoSuchFunction", false)]
		[InlineData("NoSuchLibrary.dll", "CryptCATAdminAcquireContext2", false)]
		public void MethodExistsFindsExportedFunctionsOnly(string library, string method, bool exists)
		{
			Assert.Equal(exists, SignatureHelper.MethodExists(library, method));
		}
	}
}
