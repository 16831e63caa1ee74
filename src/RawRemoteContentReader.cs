/*
 * Reads a source file as plain bytes into ChunkData buffers with no header parsing.
 * ReadContentInfo returns a RemoteContentInfo whose fields stay zero.
 */
using System;
using System.IO;

namespace Updater
{
        public class RawRemoteContentReader : RemoteContentReader
        {
                private RemoteContentInfo _contentInfo;
                public RawRemoteContentReader()
                {
                        _contentInfo = new RemoteContentInfo();
                }
                /// <summary>
                /// Files shorter than 3 bytes are refused, though the message calls them empty.
                /// Otherwise the stream is rewound so reading starts at byte 0.
                /// </summary>
                public override void OpenContentReader(string fileName)
                {
                        _reader = new BinaryReader(File.OpenRead(fileName));
                        byte[] magicString = new byte[3];
                        int c = _reader.Read(magicString, 0, 3);
                        if (c != 3)
                        {
                                throw new UpdaterException(string.Format("The file {0} is empty", fileName));
                        }
                        _reader.BaseStream.Seek(0, SeekOrigin.Begin);
                }
                /// <summary>
                /// Reads at most the smaller of length and the chunk's allocated size. Only a read
                /// that returns fewer bytes than asked sets the EOF flag. A file that is an exact
                /// multiple of the request therefore needs one more read, returning 0 bytes, before
                /// the flag is set.
                /// </summary>
                public override void ReadChunkData(ChunkData data, long length)
                {
                        long realLength = 0;
                        if (length < data.AllocatedLength)
                        {
                                realLength = length;
                        }
                        else
                        {
                                realLength = data.AllocatedLength;
                        }
                        data.Length = (UInt32)_reader.Read(data.DataBuffer, 0, (int)(realLength));
                        if (data.Length < realLength)
                        {
                                _eofReached = true;
                        }
                }
                public override RemoteContentInfo ReadContentInfo()
                {
                        return _contentInfo;
                }
        }
}
