using System;
using System.IO;

namespace Updater
{
    /// <summary>
    /// A block-sized buffer of data and its per-sector metadata. Length tells how much of the
    /// data buffer the last read filled.
    /// </summary>
    public class ChunkData
    {
        private byte[] _dataBuffer;
        private byte[] _metaDataBuffer;
        private UInt32 _length;

        public ChunkData(UInt32 dataLength, UInt32 metaDataLength)
        {
            _dataBuffer = new byte[dataLength];
            _metaDataBuffer = new byte[metaDataLength];
            _length = 0;
        }

        public UInt32 AllocatedLength
        {
            get { return (UInt32)_dataBuffer.Length; }
        }

        public UInt32 Length
        {
            get { return _length; }
            set { _length = value; }
        }

        public byte[] DataBuffer
        {
            get { return _dataBuffer; }
        }

        public byte[] MetaDataBuffer
        {
            get { return _metaDataBuffer; }
        }
    }

    /// <summary>
    /// Reads the content of a source file chunk by chunk, as it is to be stored on the flash.
    /// </summary>
    public abstract class RemoteContentReader
    {
        protected BinaryReader _reader;
        protected bool _eofReached;

        public abstract void OpenContentReader(string fileName);
        public abstract void ReadChunkData(ChunkData data, long length);
        public abstract RemoteContentInfo ReadContentInfo();

        /// <summary>
        /// Reads as much as the chunk holds.
        /// </summary>
        public void ReadChunkData(ChunkData data)
        {
            ReadChunkData(data, data.AllocatedLength);
        }

        public bool IsEOFReached()
        {
            return _eofReached;
        }

        public void Close()
        {
            if (_reader != null)
            {
                _reader.Close();
                _reader = null;
            }
        }
    }
}
