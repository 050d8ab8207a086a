using System.Runtime.InteropServices;

namespace Sydaro.Foundations.Refract.RefractM
{
	/// <summary>
	/// The CATALOG_INFO structure that CryptCATCatalogInfoFromContext fills with the path of a catalog file.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	public struct CATALOG_INFO
	{
		public uint cbStruct;

		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
		public string wszCatalogFile;
	}
}
