/*
 * Plain holder for image and kernel start and length as unsigned 32-bit values; the constructor
 * leaves all four fields zero.
 */
using System;

namespace Updater
{
        public class RemoteContentInfo
        {
                public UInt32 ImageStart;
                public UInt32 ImageLength;
                public UInt32 KernelStart;
                public UInt32 KernelLength;
                public RemoteContentInfo()
                {
                }
        }
}
