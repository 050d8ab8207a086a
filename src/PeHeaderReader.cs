using System.IO;

namespace Sydaro.Foundations.Refract.RefractM
{
	/// <summary>
	/// Reads the headers of a PE file (PE32 or PE32+) for its certificate table.
	/// </summary>
	public class PeHeaderReader
	{
		private const int CertificateTableEntry = 4;

		private readonly uint _certificateTableSize;

		public PeHeaderReader(string fileName)
		{
			using (var reader = new BinaryReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
			{
				// e_lfanew points at "PE\0\0"; the optional header starts 24 bytes after it
				reader.BaseStream.Seek(0x3C, SeekOrigin.Begin);
				long optionalHeader = reader.ReadUInt32() + 24;
				reader.BaseStream.Seek(optionalHeader, SeekOrigin.Begin);
				var dataDirectories = optionalHeader + (reader.ReadUInt16() == 0x20B ? 112 : 96);

				// each data directory is 8 bytes: address, then size
				reader.BaseStream.Seek(dataDirectories + CertificateTableEntry * 8 + 4, SeekOrigin.Begin);
				_certificateTableSize = reader.ReadUInt32();
			}
		}

		public bool PeCertificateTableIsEmpty()
		{
			return _certificateTableSize == 0;
		}
	}
}
