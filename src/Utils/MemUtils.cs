/*
 * Stateless byte-array helpers shared through a singleton: element-wise comparison, range filling,
 * and conversion between byte arrays and marshalable structures through a temporary unmanaged
 * buffer.
 */
using System;
using System.Runtime.InteropServices;
namespace Updater.Utils
{
    public class MemUtils
    {

        static MemUtils _instance = new MemUtils();
        public static MemUtils Instance
        {
            get { return _instance; }
        }
        public bool ByteArrayCompare(byte[] a1, byte[] a2)
        {
            // Arrays of different length are unequal without looking at their content; a null
            // argument throws here.
            if (a1.Length != a2.Length)
            {
                 return false;
            }
            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i])
                {
                    return false;
                }
            }
         
            return true;
        }

        /// <summary>
        /// Fills a1[offset] through a1[offset+length-1]; the indexer throws if that range leaves
        /// the array, and the result is always true.
        /// </summary>
        public bool FillArray(byte[] a1, int offset, int length, byte value)
        {
            for (int i = 0; i < length; i++)
            {
                a1[i + offset] = value;
            }
            return true;
        }

        public object RawDeserialize(byte[] rawData, int position, Type anyType)
        {
            int rawsize = Marshal.SizeOf(anyType);
            // Returns null instead of reading past the end when fewer bytes than the structure's
            // marshaled size remain after position.
            if (rawsize > rawData.Length - position)
                return null;
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(rawData, position, buffer, rawsize);
            object retobj = Marshal.PtrToStructure(buffer, anyType);
            Marshal.FreeHGlobal(buffer);
            return retobj;
        }

        public byte[] RawSerialize(object anything)
        {
            int rawSize = Marshal.SizeOf(anything);
            IntPtr buffer = Marshal.AllocHGlobal(rawSize);
            // Passes false because the freshly allocated buffer holds no earlier structure to
            // release.
            Marshal.StructureToPtr(anything, buffer, false);
            byte[] rawDatas = new byte[rawSize];
            Marshal.Copy(buffer, rawDatas, 0, rawSize);
            Marshal.FreeHGlobal(buffer);
            return rawDatas;
        }

    }
}
