using System.Runtime.InteropServices;

namespace Updater.Utils
{
    /// <summary>
    /// One 16-byte entry of the MBR partition table: boot indicator, first CHS, file system, last
    /// CHS, start sector and sector count.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PartEntry
    {
        public byte Part_BootInd;
        public byte Part_FirstHead;
        public byte Part_FirstSector;
        public byte Part_FirstTrack;
        public byte Part_FileSystem;
        public byte Part_LastHead;
        public byte Part_LastSector;
        public byte Part_LastTrack;
        public uint Part_StartSector;
        public uint Part_TotalSectors;

        /// <summary>
        /// An unused slot holds no sectors.
        /// </summary>
        public bool IsValid()
        {
            return Part_TotalSectors != 0;
        }

        public bool IsReadOnly()
        {
            return (Part_BootInd & MBRSupport.PART_IND_READ_ONLY) != 0;
        }

        public byte[] Serialize()
        {
            return MemUtils.Instance.RawSerialize(this);
        }
    }
}
