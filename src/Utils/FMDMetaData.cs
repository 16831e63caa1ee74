using System.IO;
using System.Runtime.InteropServices;

namespace Updater.Utils
{
    /// <summary>
    /// The 8 bytes of metadata of a NAND sector, laid out as Windows CE's SectorInfo. A new one is
    /// erased: every bit set.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public class FMDMetaData
    {
        public uint reserved1 = 0xFFFFFFFF;
        public byte oemReserved = 0xFF;
        public byte badBlock = 0xFF;
        public ushort reserved2 = 0xFFFF;

        public void ExportToBinaryStream(BinaryWriter writer)
        {
            writer.Write(reserved1);
            writer.Write(oemReserved);
            writer.Write(badBlock);
            writer.Write(reserved2);
        }

        public byte[] GetBytes()
        {
            MemoryStream stream = new MemoryStream();
            ExportToBinaryStream(new BinaryWriter(stream));
            return stream.ToArray();
        }
    }
}
