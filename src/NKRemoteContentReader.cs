using System;
using System.IO;
using System.Text;

namespace Updater
{
    /// <summary>
    /// Reads a Windows CE .bin image: the signature "B000FF\n", image start and length, then
    /// records of address, length, checksum and data, ended by a record at address 0 whose length
    /// is the entry address. The content is the flat image, each record's data at its address less
    /// the image start; bytes no record covers are 0.
    /// </summary>
    public class NKRemoteContentReader : RawRemoteContentReader
    {
        public const string binSignature = "B000FF\n";

        private RemoteContentInfo _contentInfo;

        public NKRemoteContentReader()
        {
            _contentInfo = new RemoteContentInfo();
        }

        public override void OpenContentReader(string fileName)
        {
            byte[] image;
            using (BinaryReader binReader = new BinaryReader(File.Open(fileName, FileMode.Open, FileAccess.Read)))
            {
                if (Encoding.ASCII.GetString(binReader.ReadBytes(binSignature.Length)) != binSignature)
                {
                    throw new UpdaterException(string.Format("The file {0} is not a bin image", fileName));
                }
                _contentInfo.ImageStart = binReader.ReadUInt32();
                _contentInfo.ImageLength = binReader.ReadUInt32();
                image = new byte[_contentInfo.ImageLength];
                while (true)
                {
                    UInt32 address = binReader.ReadUInt32();
                    UInt32 length = binReader.ReadUInt32();
                    binReader.ReadUInt32(); // checksum
                    if (address == 0)
                    {
                        _contentInfo.KernelStart = length;
                        break;
                    }
                    Array.Copy(binReader.ReadBytes((int)length), 0, image, address - _contentInfo.ImageStart, length);
                }
            }
            _reader = new BinaryReader(new MemoryStream(image));
        }

        public override RemoteContentInfo ReadContentInfo()
        {
            return _contentInfo;
        }
    }
}
