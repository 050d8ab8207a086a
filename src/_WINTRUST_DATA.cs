using System;
using System.Runtime.InteropServices;

namespace Sydaro.Foundations.Refract.RefractM
{
	/// <summary>
	/// The WINTRUST_DATA structure that WinVerifyTrust takes: a file to verify by its embedded signature,
	/// or a member of a signed catalog. The WINTRUST_FILE_INFO or WINTRUST_CATALOG_INFO it points to is
	/// freed when the structure is collected.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class _WINTRUST_DATA
	{
		private const uint WTD_UI_NONE = 2;
		private const uint WTD_REVOKE_NONE = 0;
		private const uint WTD_REVOKE_WHOLECHAIN = 1;
		private const uint WTD_CHOICE_FILE = 1;
		private const uint WTD_CHOICE_CATALOG = 2;
		private const uint WTD_REVOCATION_CHECK_CHAIN = 0x40;
		private const uint WTD_CACHE_ONLY_URL_RETRIEVAL = 0x1000;

		[StructLayout(LayoutKind.Sequential)]
		private struct WINTRUST_FILE_INFO
		{
			public uint cbStruct;
			[MarshalAs(UnmanagedType.LPWStr)] public string pcwszFilePath;
			public IntPtr hFile;
			public IntPtr pgKnownSubject;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct WINTRUST_CATALOG_INFO
		{
			public uint cbStruct;
			public uint dwCatalogVersion;
			[MarshalAs(UnmanagedType.LPWStr)] public string pcwszCatalogFilePath;
			[MarshalAs(UnmanagedType.LPWStr)] public string pcwszMemberTag;
			[MarshalAs(UnmanagedType.LPWStr)] public string pcwszMemberFilePath;
			public IntPtr hMemberFile;
			public IntPtr pbCalculatedFileHash;
			public uint cbCalculatedFileHash;
			public IntPtr pcCatalogContext;
			public IntPtr hCatAdmin;
		}

		private uint cbStruct = (uint)Marshal.SizeOf(typeof(_WINTRUST_DATA));
		private IntPtr pPolicyCallbackData = IntPtr.Zero;
		private IntPtr pSIPClientData = IntPtr.Zero;
		private uint dwUIChoice = WTD_UI_NONE;
		private uint fdwRevocationChecks = WTD_REVOKE_NONE;
		private uint dwUnionChoice;
		private IntPtr pInfo;
		private uint dwStateAction = 0;
		private IntPtr hWVTStateData = IntPtr.Zero;
		private IntPtr pwszURLReference = IntPtr.Zero;
		private uint dwProvFlags = WTD_CACHE_ONLY_URL_RETRIEVAL;
		private uint dwUIContext = 0;
		private IntPtr pSignatureSettings = IntPtr.Zero;

		/// <summary>
		/// Verifies the signature embedded in a file; validateCert checks the revocation of the whole chain,
		/// otherwise nothing is checked or retrieved over the network.
		/// </summary>
		public _WINTRUST_DATA(string fileName, bool validateCert)
		{
			if (validateCert)
			{
				fdwRevocationChecks = WTD_REVOKE_WHOLECHAIN;
				dwProvFlags = WTD_REVOCATION_CHECK_CHAIN;
			}
			dwUnionChoice = WTD_CHOICE_FILE;
			pInfo = Allocate(new WINTRUST_FILE_INFO
			{
				cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)),
				pcwszFilePath = fileName
			});
		}

		/// <summary>
		/// Verifies a file through the catalog that lists it under memberTag.
		/// </summary>
		public _WINTRUST_DATA(string fileName, string catalogFile, string memberTag)
		{
			dwUnionChoice = WTD_CHOICE_CATALOG;
			pInfo = Allocate(new WINTRUST_CATALOG_INFO
			{
				cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_CATALOG_INFO)),
				pcwszCatalogFilePath = catalogFile,
				pcwszMemberTag = memberTag,
				pcwszMemberFilePath = fileName
			});
		}

		~_WINTRUST_DATA()
		{
			Marshal.DestroyStructure(pInfo, dwUnionChoice == WTD_CHOICE_FILE ? typeof(WINTRUST_FILE_INFO) : typeof(WINTRUST_CATALOG_INFO));
			Marshal.FreeHGlobal(pInfo);
		}

		private static IntPtr Allocate(object info)
		{
			var pointer = Marshal.AllocHGlobal(Marshal.SizeOf(info));
			Marshal.StructureToPtr(info, pointer, false);
			return pointer;
		}
	}
}
