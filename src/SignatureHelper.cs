using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;


namespace Sydaro.Foundations.Refract.RefractM
{
	using System.Diagnostics;

	using Microsoft.Win32;
	/// <summary>
	/// Checks Authenticode signatures on files through WinVerifyTrust, either on the file's
	/// embedded signature or through a system catalog that lists the file's hash.
	/// </summary>
	public static class SignatureHelper
	{
		
		#region Windows Certificate Trust Verification

		/// <summary>
		/// Verifies a digital signature using the WinVerifyTrust function. (http://msdn2.microsoft.com/en-us/library/ms356387.aspx)
		/// </summary>
		/// <param name="fileName">The full path to the file</param>
		/// <param name="validateCert">
		/// True to validate certificates. When this value is true, WinVerifyTrust will attempt to connect 
		/// to network source to validate certificates. When this value is false, WinVerifyTrust will not attempt to connect 
		/// to network source.
		/// </param>
		/// <returns>A member of the WinVerifyStatus enumeration that defines the valid status.</returns>
		public static WinVerifyStatus VerifyDigitalSignature(string fileName, bool validateCert)
		{
            // https://msdn.microsoft.com/en-us/library/windows/desktop/aa388208(v=vs.85).aspx
            WinVerifyStatus returnStatus = WinVerifyStatus.TRUST_E_SUCCESS;
            // Any exception, such as one raised while building the trust data or marshaling it, is
            // reported as TRUST_E_FAIL rather than thrown.
            try
            {
                var trustData = new _WINTRUST_DATA(fileName, validateCert);

                returnStatus = WinVerifyTrust(INVALID_HANDLE_VALUE, new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2), trustData);
            }
            catch
            {
                returnStatus = WinVerifyStatus.TRUST_E_FAIL;
            }
			return returnStatus;
		}

        /// <summary>
        /// Returns true for a successful verification. When validateCert is false, it also returns
        /// true for the chain statuses accepted below.
        /// </summary>
        public static bool IsDigitalSignatureValid(string fileName, bool validateCert)
        {
            bool isDigitalSigValid = false;

            var verifyStatus = WinVerifyStatus.TRUST_E_SUCCESS;

            // An unsigned PE returns TRUST_E_NOSIGNATURE. If the cert table is empty, then there is no sig
            var peFile = new PeHeaderReader(fileName);
            // An empty certificate table is treated as unsigned without calling WinVerifyTrust, so
            // such files never enter the retry loop.
            if (peFile.PeCertificateTableIsEmpty())
            {
                verifyStatus = WinVerifyStatus.TRUST_E_NOSIGNATURE;
            }
            else
            {
                #region

                var maxRetries = 5;
                for (var retryCount = 0; retryCount < maxRetries; retryCount++)
                {
                    verifyStatus = VerifyDigitalSignature(fileName, validateCert);

                    // Only TRUST_E_NOSIGNATURE and CRYPT_E_FILE_ERROR are retried; any other
                    // status, success or failure, ends the loop at once. Each retried status is
                    // followed by a 100 ms sleep, including after the fifth attempt, so a file
                    // that keeps failing this way adds about 5 x 100 = 500 ms.
                    if (verifyStatus != WinVerifyStatus.TRUST_E_NOSIGNATURE && verifyStatus != WinVerifyStatus.CRYPT_E_FILE_ERROR)
                    {
                        // CRYPT_E_FILE_ERROR ==> WinVerifyStatus::CRYPT_E_FILE_ERROR is returned when the passed in file is invalid
                        // The error may be transiently observed even though the file is actually valid and signed
                        // Retry a couple time for those cases
                        break;
                    }

                    // TRUST_E_NOSIGNATURE ==> Transiently lack of signature happen uncommonly
                    // That happens in spite of that the file is actually signed
                    // Retry a couple time for those cases, by all means.
                    Thread.Sleep(100);
                }
                #endregion
            }

			if (verifyStatus == WinVerifyStatus.TRUST_E_SUCCESS)
			{
				isDigitalSigValid = true;
			}
				// when validateCert is false, we are using this as a check for the cross signed CA which always returns untrusted CA signers
			else if (!validateCert)
			{
				// these are the most common if validateCert is false, but the Publisher has a vaild cert ...
				if (verifyStatus == WinVerifyStatus.CERT_E_UNTRUSTEDCA || verifyStatus == WinVerifyStatus.CERT_E_UNTRUSTEDROOT ||
						verifyStatus == WinVerifyStatus.CERT_E_EXPIRED)
				{
					isDigitalSigValid = true;
				}

			}

			return isDigitalSigValid;
		}
		#endregion

		/// <summary>
		/// Perform an inital check on the signature, by running WinVerifyTrust
		/// function. This must be done as a prerequisite to verifing the signing
		/// cert as we get this populated only in the Windows API call. We have a secondary fail safe
		/// check against hard coded thumbprints.
		/// </summary>
		/// <param name="fileName">The full path and name of the file to be validated.</param>
		/// <returns>True if the file has a valid Sydaro digital signature; otherwise, false.</returns>
		public static bool VerifySignatureAndSigningCert(string fileName, SecureString[] thumbPrints = null)
		{
			// Runs WinVerifyTrust without network validation first. Only files that pass this step
			// have their signer certificate read and matched.
			if (IsDigitalSignatureValid(fileName, false))
			{
                // CreateFromSignedFile reads the certificate embedded in the file's signature.
                // Both certificate objects are disposed when this block exits.
                using (var cert = X509Certificate.CreateFromSignedFile(fileName))
                using (var x509Cert = new X509Certificate2(cert))
                {
                
                // first validate with USER supplied thumbPrints, if set
                if(thumbPrints != null && thumbPrints.Length > 0)
                {
                    // A match on a caller-supplied thumbprint returns true on the strength of the
                    // validateCert-false check alone. OrdinalIgnoreCase is needed because the
                    // thumbprint is compared as hex text and letter case can differ between the
                    // two sides.
                    if (thumbPrints.Any((print) => { return(string.Compare(x509Cert.Thumbprint, print.ConvertToString(),StringComparison.OrdinalIgnoreCase) == 0);}))
                    {
                        return true;
                    }
                }

                // if that didn't succeed, validate with hard coded thumbPrints
				if (_thumbPrints.Any((print) => { return(string.Compare(x509Cert.Thumbprint, print.ConvertToString(),StringComparison.OrdinalIgnoreCase) == 0);}) && IsDigitalSignatureValid(fileName, true))
				{
					return true;
				}
				
                // if we reach here, we would still like to validate for the old cert, even though we signed with a new cert
                // this is important during buy and upgrade
				try
				{

                    // This is a substring test on either form of the subject name, and it also
                    // requires the validateCert-true check. Any exception raised here is swallowed
                    // and the method falls through to false.
                    if (x509Cert.SubjectName.Name != null)
					{
                        if ((cert.Subject.Contains(_sydaroSubjectName.ConvertToString()) || x509Cert.SubjectName.Name.Contains(_sydaroSubjectName.ConvertToString())))
                        {
                            // just make sure that the signature is valid; we don't want to succeed on a cert that has been revoked.
                            if (IsDigitalSignatureValid(fileName, true))
                            {
                                return true;
                            }
                        }
					}
				}
				catch
				{
				}
				}
				
			}
			return false;
		}

		#region Authenticode Signature Verification
		/// <summary>
		/// Hashes the file in two calls. The first call passes no buffer to learn the hash size,
		/// and the second fills an unmanaged buffer of that size. The caller owns the returned
		/// buffer and must release it with Marshal.FreeHGlobal. IntPtr.Zero means failure, and then
		/// nothing needs freeing.
		/// </summary>
		private static IntPtr CalcAuthentiCode(IntPtr hContext, string fileName, bool useSha256, out int hashSize)
		{
			IntPtr authentiCode = IntPtr.Zero;

			// FileShare.ReadWrite lets the file be hashed while another process has it open for
			// writing. The raw handle is only used while this stream is open.
			using (var fStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				hashSize = 0;

				bool calcRet = useSha256 ? CryptCATAdminCalcHashFromFileHandle2(hContext, fStream.SafeFileHandle.DangerousGetHandle(), ref hashSize, IntPtr.Zero, IntPtr.Zero) :
										   CryptCATAdminCalcHashFromFileHandle(fStream.SafeFileHandle.DangerousGetHandle(), ref hashSize, IntPtr.Zero, IntPtr.Zero);

				// A successful size query that reports zero bytes is treated as a failure, so no
				// zero-length buffer is allocated.
				if (calcRet && hashSize > 0)
				{
					authentiCode = Marshal.AllocHGlobal(hashSize);

					calcRet = useSha256 ? CryptCATAdminCalcHashFromFileHandle2(hContext, fStream.SafeFileHandle.DangerousGetHandle(), ref hashSize, authentiCode, IntPtr.Zero) :
										  CryptCATAdminCalcHashFromFileHandle(fStream.SafeFileHandle.DangerousGetHandle(), ref hashSize, authentiCode, IntPtr.Zero);
					if (!calcRet)
					{
						// Freed and set to zero here so the caller sees a failure and does not
						// free the buffer a second time.
						Marshal.FreeHGlobal(authentiCode);
						authentiCode = IntPtr.Zero;
						Trace.TraceInformation("VerifySignatureByCatalog, CryptCATAdminCalcHashFromFileHandle() failed {0}", Marshal.GetLastWin32Error());
					}
				}
				else
					Trace.TraceInformation("VerifySignatureByCatalog, CryptCATAdminCalcHashFromFileHandle() failed {0}", Marshal.GetLastWin32Error());
			}
			return authentiCode;
		}

		/// <summary>
		/// Looks up a catalog containing the given hash and verifies the file as a member of that
		/// catalog. It returns false when no catalog holds the hash or when verification throws.
		/// hContext and authentiCode stay owned by the caller.
		/// </summary>
		private static bool VerifyAuthentiCodeByCatalog(IntPtr hContext, string fileName, IntPtr authentiCode, int hashSize)
		{
			bool ret = false;
			IntPtr hCatInfo = IntPtr.Zero;
			// Passing IntPtr.Zero as the previous catalog starts enumeration at the first catalog
			// containing this hash. Only that first catalog is tried.
			hCatInfo = CryptCATAdminEnumCatalogFromHash(hContext, authentiCode, hashSize, IntPtr.Zero, ref hCatInfo);

			if (hCatInfo != IntPtr.Zero)
			{
				try
				{
					// cbStruct must be set to the structure size before
					// CryptCATCatalogInfoFromContext can fill the rest.
					var sCatalogInfo = new CATALOG_INFO
					{
						cbStruct = (uint)Marshal.SizeOf(typeof(CATALOG_INFO))
					};

					if (CryptCATCatalogInfoFromContext(hCatInfo, ref sCatalogInfo, 0))
					{
						var hash = new byte[hashSize];
						Marshal.Copy(authentiCode, hash, 0, hashSize);
						// The member tag is the hash as uppercase hex with the dashes removed. For
						// example, bytes 0x0A and 0xFF become "0A-FF" and then "0AFF". A 20-byte
						// SHA-1 hash gives 40 characters and a 32-byte SHA-256 hash gives 64.
						var memberTag = BitConverter.ToString(hash).Replace("-", string.Empty);
						var trustData = new _WINTRUST_DATA(fileName, sCatalogInfo.wszCatalogFile, memberTag);

						ret = WinVerifyTrust(INVALID_HANDLE_VALUE, new Guid(WINTRUST_ACTION_GENERIC_VERIFY_V2), trustData) == WinVerifyStatus.TRUST_E_SUCCESS;
					}
					else
						Trace.TraceInformation("VerifyAuthentiCodeByCatalog, CryptCATCatalogInfoFromContext() failed {0}", Marshal.GetLastWin32Error());
				}
				catch (Exception ex)
				{
					Trace.TraceInformation("VerifyAuthentiCodeByCatalog, exception {0}", ex);
				}

				// Placed after the try/catch so the catalog context is released even when
				// verification throws.
				CryptCATAdminReleaseCatalogContext(hContext, hCatInfo, IntPtr.Zero);
			}
			return ret;
		}

		/// <summary>
		/// Passed as the window handle to WinVerifyTrust to indicate there is no interactive user,
		/// so no UI is shown.
		/// </summary>
		private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
		private static readonly string WINTRUST_ACTION_GENERIC_VERIFY_V2 = "{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}";
		/// <summary>
		/// Not readonly, because it is passed by ref to CryptCATAdminAcquireContext and a static
		/// readonly field cannot be passed by ref outside a static constructor.
		/// </summary>
		private static Guid DRIVER_ACTION_VERIFY = new Guid("F750E6C3-38EE-11D1-85E5-00C04FC295EE");

		[DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern UIntPtr LoadLibrary(string lpFileName);

		[DllImport("Kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true)]
		private static extern UIntPtr GetProcAddress(UIntPtr hModule, string lpProcName);

		[DllImport("Kernel32.dll", SetLastError = true)]
		private static extern bool FreeLibrary(UIntPtr hModule);

		/// <summary>
		/// Verifies a digital signature using the WinVerifyTrust function. (http://msdn2.microsoft.com/en-us/library/ms356387.aspx)
		/// </summary>
		/// <param name="hwnd">value representing the handle of the calling window.</param>
		/// <param name="pgActionId">
		/// Pointer to the GUID of an action recognized by the trust provider of the form "{GUID}", for example: {00AAC56B-CD44-11d0-8CC2-00C04FC295EE}.</param>
		/// <param name="pWvtData">A pointer to a WinTrustData structure.</param>
		/// <returns>Zero if the function succeeds, otherwise an error number is returned.</returns>

		[DllImport("wintrust.dll", CallingConvention = CallingConvention.StdCall,
			 CharSet = CharSet.Unicode, SetLastError = true,
			 ExactSpelling = true)]
		private static extern WinVerifyStatus WinVerifyTrust([In] IntPtr hwnd, [In][MarshalAs(UnmanagedType.LPStruct)] Guid pgActionId,
			[In] _WINTRUST_DATA pWvtData);

		[DllImport("Wintrust.dll", SetLastError = true)]
		private static extern bool CryptCATAdminAcquireContext(out IntPtr handle, ref Guid guid, IntPtr zero);

		[DllImport("Wintrust.dll", SetLastError = true)]
		private static extern bool CryptCATAdminAcquireContext2(out IntPtr handle, ref Guid guid, [MarshalAs(UnmanagedType.LPWStr), In] string hashAlgorithm, IntPtr strongHashPolicy, IntPtr zero);

		[DllImport("Wintrust.dll", SetLastError = true)]
		private static extern bool CryptCATAdminReleaseContext(IntPtr handle, IntPtr zero);

		[DllImport("Wintrust.dll", SetLastError = true)]
		private static extern bool CryptCATAdminCalcHashFromFileHandle(IntPtr hFile, ref int pcbHash, IntPtr pbHash, IntPtr zero);

		[DllImport("Wintrust.dll", SetLastError = true)]
		private static extern bool CryptCATAdminCalcHashFromFileHandle2(IntPtr hContext, IntPtr hFile, ref int pcbHash, IntPtr pbHash, IntPtr zero);

		[DllImport("Wintrust.dll", SetLastError = true)]
		private static extern IntPtr CryptCATAdminEnumCatalogFromHash(IntPtr hCatAdmin, IntPtr pbHash, int hashSize, IntPtr zero, ref IntPtr otherZero);

		[DllImport("Wintrust.dll", SetLastError = true)]
		private static extern bool CryptCATCatalogInfoFromContext(IntPtr hCatInfo, ref CATALOG_INFO psCatInfo, uint dwFlags);

		[DllImport("wintrust.dll", CallingConvention = CallingConvention.StdCall,
			 CharSet = CharSet.Unicode, SetLastError = true,
			 ExactSpelling = true)]
		private static extern bool CryptCATAdminReleaseCatalogContext([In] IntPtr hCatAdmin, [In] IntPtr hCatInfo, [In] IntPtr dwFlags);

		/// <summary>
		/// Loads the library only long enough to look up the export, then frees it. The result is
		/// true only when both the library handle and the procedure address are nonzero.
		/// </summary>
		public static bool MethodExists(string libraryName, string methodName)
		{
			var libHandle = LoadLibrary(libraryName);
			var procHandle = GetProcAddress(libHandle, methodName);
			var methodExists = libHandle != UIntPtr.Zero && procHandle != UIntPtr.Zero;
			if (libHandle != UIntPtr.Zero)
				FreeLibrary(libHandle);
			return methodExists;
		}

		/// <summary>
		/// This is not fool proof and meant for a secondary passive check to insure that the files we scan are also signed with our embedded thumbprint will always
		/// validate - unless they are replaced and resigned. This does not replace the check on the digital signature, and a match still needs the signing cert to be valid,
		/// as it contains thumbprints even for older revoked certs.
		/// </summary>
		private static readonly SecureString[] _thumbPrints = new SecureString[] {
		 "c91f7616669768625fd1f87487fc1c544b6aec94".CreateSecureStringFromString(),		
		"43967b4c6b2e73c01da57e0f4cfb433dac590d81".CreateSecureStringFromString(), // USERTrust
		"1b19b8feb7d342d9e7b1ae7c803dd4c7e87c9c2c".CreateSecureStringFromString(), // valicert
		};

		/// <summary>
		/// Matched as a substring of the certificate subject, so a subject that contains this name
		/// among other fields also matches.
		/// </summary>
		private static readonly SecureString _sydaroSubjectName = "CN=\"Sydaro, Inc.\"".CreateSecureStringFromString();

		/// <summary>
		/// The Cryptographic Catalog verification method relies on the OS looking at the embedded and pre-calculatd hashes in the catalog, and then verifying the hash
		/// of the file, if present, matches an approved one. This allows the "true" publishers to embed instructions for matching Microsoft Signed Binaries in a
		/// fashion that is guareenteed to be in line with what th OS expects, even if hashes fall back from sha1 to sha 256 or some other hash algorithm at some time
		/// in teh future.
		/// </summary>
		/// <param name="fileName">The file to be validated against the appropriate catalog if one exists.</param>
		/// <returns>True if the file validates, False which means it may or  may not be malicious, but is not expicitly signed or listed as "good".</returns>
		public static bool VerifySignatureByCatalog(string fileName)
		{
			var verified = false;
			// Initialize the context to acquire the catalog file.
			var hContext = IntPtr.Zero;
			var authentiCode = IntPtr.Zero;
			int hashSize;

			try
			{
				// The SHA-256 catalog path is used only where CryptCATAdminAcquireContext2 is
				// exported. Otherwise verification goes straight to the SHA-1 path below.
				if (MethodExists("Wintrust.dll", "CryptCATAdminAcquireContext2"))
				{
					// The return value is ignored, and success is judged by whether a context
					// handle came back.
					CryptCATAdminAcquireContext2(out hContext, ref DRIVER_ACTION_VERIFY, "SHA256", IntPtr.Zero, IntPtr.Zero);

					if (hContext == IntPtr.Zero)
					{
						Trace.TraceInformation("VerifySignatureByCatalog, CryptCATAdminAcquireContext2() failed {0}", Marshal.GetLastWin32Error());
					}
					else
					{
						authentiCode = CalcAuthentiCode(hContext, fileName, true, out hashSize);

						if (authentiCode != IntPtr.Zero)
							verified = VerifyAuthentiCodeByCatalog(hContext, fileName, authentiCode, hashSize);
					}

				}
			}
			catch (Exception ex)
			{
				// A missing file is not traced, so it simply yields false.
				if (!(ex is FileNotFoundException))
					Trace.TraceInformation("VerifySignatureByCatalog, exception1: " + ex);
			}


			// Released and reset before the fallback so the second attempt can reuse these
			// variables without freeing anything twice.
			if (authentiCode != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(authentiCode);
				authentiCode = IntPtr.Zero;
			}

			if (hContext != IntPtr.Zero)
			{
				CryptCATAdminReleaseContext(hContext, IntPtr.Zero);
				hContext = IntPtr.Zero;
			}

			// The SHA-1 catalog path runs only when the SHA-256 path did not verify, whether it
			// failed, threw or was skipped.
			if (!verified)
			{
				try
				{
					CryptCATAdminAcquireContext(out hContext, ref DRIVER_ACTION_VERIFY, IntPtr.Zero);

					if (hContext == IntPtr.Zero)
					{
						Trace.TraceInformation("VerifySignatureByCatalog, CryptCATAdminAcquireContext() failed {0}", Marshal.GetLastWin32Error());
					}
					else
					{
						authentiCode = CalcAuthentiCode(hContext, fileName, false, out hashSize);

						if (authentiCode != IntPtr.Zero)
							verified = VerifyAuthentiCodeByCatalog(hContext, fileName, authentiCode, hashSize);
					}
				}
				catch (Exception ex)
				{
					if (!(ex is FileNotFoundException))
						Trace.TraceInformation("VerifySignatureByCatalog, exception2: " + ex);
				}

				if (authentiCode != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(authentiCode);
				}

				if (hContext != IntPtr.Zero)
				{
					CryptCATAdminReleaseContext(hContext, IntPtr.Zero);
				}
			}

			// Written for every call, whether it passed or failed, along with the file name.
			Trace.WriteLine("VerifySignatureByCatalog, " + verified.ToString() + " " + fileName);
			
			return verified;
		}
		#endregion

		/// <summary>
		/// Any status without a case, and CRYPT_E_FILE_ERROR, yields "Unknown".
		/// </summary>
		public static string GetStatusMessage(WinVerifyStatus status)
		{
			var returnMessage = "Unknown";
			switch (status)
			{
				default:
					break;
				case WinVerifyStatus.TRUST_E_NOTTESTED:
					returnMessage = "The Digital Certificate has not yet been tested/verified.";
					break;
				case WinVerifyStatus.TRUST_E_SUCCESS:
					returnMessage = "A Valid Digital Certificate Exists";
					break;
				case WinVerifyStatus.TRUST_E_SYSTEM_ERROR:
					returnMessage = "A system-level error occured while verifying trust";
					break;
				case WinVerifyStatus.TRUST_E_NO_SIGNER_CERT:
					returnMessage = "The certificate for the signer of the message is invalid or not found";
					break;

				case WinVerifyStatus.TRUST_E_COUNTER_SIGNER:
					returnMessage = "Invalid counter signer";
					break;
				case WinVerifyStatus.TRUST_E_CERT_SIGNATURE:
					returnMessage = "The signature of the certificate cannot be verified.";
					break;

				case WinVerifyStatus.TRUST_E_TIME_STAMP:
					returnMessage = "The time stamp signer and or certificate could not be verified or is malformed.";
					break;
				case WinVerifyStatus.TRUST_E_BAD_DIGEST:
					returnMessage = "The objects digest did not verify";
					break;
				case WinVerifyStatus.TRUST_E_FINANCIAL_CRITERIA:
					returnMessage = "The certificate does not meet or contain the Authenticode financial extensions.";
					break;
				case WinVerifyStatus.CRYPT_E_REVOKED:
					returnMessage = "The certificate or signature has been revoked";
					break;
				case WinVerifyStatus.TRUST_E_BASIC_CONSTRAINTS:
					returnMessage = "The basic constraints of the certificate are not valid, or they are missing";
					break;

				case WinVerifyStatus.CRYPT_E_NO_REVOCATION_CHECK:
					returnMessage = "The revocation function was unable to check revocation for the certificate";
					break;

				case WinVerifyStatus.CRYPT_E_REVOCATION_OFFLINE:
					returnMessage = "The revocation function was unable to check revocation because the revocation server was offline";
					break;
				case WinVerifyStatus.CERT_E_UNTRUSTEDCA:
					returnMessage = "A certification chain processed correctly, but one of the CA certificates is not trusted by the policy provider";
					break;
				case WinVerifyStatus.TRUST_E_PROVIDER_UNKNOWN:
					returnMessage = "The trust provider is not recognized on this system";
					break;
				case WinVerifyStatus.TRUST_E_ACTION_UNKNOWN:
					returnMessage = "The trust provider does not support the specified action.";
					break;
				case WinVerifyStatus.TRUST_E_SUBJECT_FORM_UNKNOWN:
					returnMessage = "The trust provider does not support the form specified for the subject";
					break;
				case WinVerifyStatus.TRUST_E_SUBJECT_NOT_TRUSTED:
					returnMessage = "The subject failed the specified verification action. Most trust providers return " +
									"a more detailed error code that describes the reason for the failure";
					break;
				case WinVerifyStatus.TRUST_E_NOSIGNATURE:
					returnMessage = "No Digital Signature Exists for this PE File (Unsigned PE Image)";
					break;
				case WinVerifyStatus.TRUST_E_FAIL:
					returnMessage = "Generic trust failure.";
					break;
				case WinVerifyStatus.TRUST_E_EXPLICIT_DISTRUST:
					returnMessage = "The certificate was issued by an explicitly distrusted party";
					break;
				case WinVerifyStatus.CERT_E_UNTRUSTEDROOT:
					returnMessage = "A certification chain processed correctly but terminated in a root " +
									"certificate that is not trusted by the trust provider";
					break;
				case WinVerifyStatus.CERT_E_UNTRUSTEDTESTROOT:
					returnMessage = "The root certificate is a testing certificate, and policy settings disallow " +
									"test certificates";
					break;
				case WinVerifyStatus.CERT_E_CHAINING:
					returnMessage = "A chain of certificates was not correctly created";
					break;
				case WinVerifyStatus.CERT_E_WRONG_USAGE:
					returnMessage = "The certificate is not valid for the requested usage";
					break;
				case WinVerifyStatus.CERT_E_EXPIRED:
					returnMessage = "A required certificate is not within its validity period";
					break;
				case WinVerifyStatus.CERT_E_INVALID_NAME:
					returnMessage = "The certificate has an invalid name. Either the name is not included " +
									"in the permitted list, or it is explicitly excluded";
					break;
				case WinVerifyStatus.CERT_E_INVALID_POLICY:
					returnMessage = "The certificate has an invalid policy";
					break;
				case WinVerifyStatus.CERT_E_CRITICAL:
					returnMessage = "The certificate is being used for a purpose other than the purpose " +
									"specified by its CA";
					break;
				case WinVerifyStatus.CERT_E_VALIDITYPERIODNESTING:
					returnMessage = "The validity periods of the certification chain do not nest correctly";
					break;
				case WinVerifyStatus.CERT_E_PURPOSE:
					returnMessage = "The certificate is being used for a purpose other than one specified by " +
									"the issuing CA";
					break;
				case WinVerifyStatus.CERT_E_REVOKED:
					returnMessage = "The certificate has been explicitly revoked by the issuer";
					break;
				case WinVerifyStatus.CERT_E_REVOCATION_FAILURE:
					returnMessage = "The revocation process could not continue, and the certificate could " +
									"not be checked";
					break;
				case WinVerifyStatus.CERT_E_CN_NO_MATCH:
					returnMessage = "The certificate's CN name does not match the passed value";
					break;
				case WinVerifyStatus.CERT_E_ROLE:
					returnMessage = "A certificate that can only be used as an end-entity is being used as a " +
									"CA or vice versa";
					break;
				case WinVerifyStatus.STATUS_MUI_FILE_NOT_FOUND:
					returnMessage = "The resource loader failed to find MUI file";
					break;
				case WinVerifyStatus.STATUS_MUI_INVALID_FILE:
					returnMessage = "The resource loader failed to load MUI file because the file fail to pass validation";
					break;
				case WinVerifyStatus.STATUS_MUI_INVALID_RC_CONFIG:
					returnMessage = "The RC Manifest is corrupted with garbage data or unsupported version or missing required item.";
					break;
				case WinVerifyStatus.STATUS_MUI_INVALID_LOCALE_NAME:
					returnMessage = "The RC Manifest has invalid culture name";
					break;
				case WinVerifyStatus.DIGSIG_E_ENCODE:
					returnMessage = "Error due to problem in ASN.1 encoding process";
					break;
				case WinVerifyStatus.STATUS_MUI_INVALID_ULTIMATEFALLBACK_NAME:
					returnMessage = "The RC Manifest has invalid ultimatefallback name";
					break;
				case WinVerifyStatus.DIGSIG_E_DECODE:
					returnMessage = "Error due to problem in ASN.1 decoding process";
					break;
				case WinVerifyStatus.STATUS_MUI_FILE_NOT_LOADED:
					returnMessage = "The resource loader cache doesn't have loaded MUI entry";
					break;
				case WinVerifyStatus.DIGSIG_E_EXTENSIBILITY:
					returnMessage = "Reading / writing Extensions where Attributes are appropriate, and visa versa";
					break;
				case WinVerifyStatus.STATUS_RESOURCE_ENUM_USER_STOP:
					returnMessage = "User stopped resource enumeration";
					break;
				case WinVerifyStatus.DIGSIG_E_CRYPTO:
					returnMessage = "Unspecified cryptographic failure";
					break;
				case WinVerifyStatus.PERSIST_E_SIZEDEFINITE:
					returnMessage = "The size of the data could not be determined";
					break;
				case WinVerifyStatus.PERSIST_E_SIZEINDEFINITE:
					returnMessage = "The size of the indefinite-sized data could not be determined";
					break;
				case WinVerifyStatus.PERSIST_E_NOTSELFSIZING:
					returnMessage = "This object does not read and write self-sizing data";
					break;
				case WinVerifyStatus.CERT_E_PATHLENCONST:
					returnMessage = "A path length constraint in the certification chain has been violated";
					break;
				case WinVerifyStatus.CERT_E_MALFORMED:
					returnMessage = "A certificate is missing or has an empty value for an important field, such as a subject or issuer name";
					break;
				case WinVerifyStatus.CRYPT_E_FILE_ERROR:
					break;

			}


			return returnMessage;
		}
	}
}
