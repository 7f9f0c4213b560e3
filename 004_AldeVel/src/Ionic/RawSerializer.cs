/*
 * Converts a fixed-layout type T to and from its marshalled bytes by copying through a temporary
 * unmanaged buffer sized by Marshal.SizeOf.
 */
using System;

using System.Runtime.InteropServices;

namespace Ionic
{
    internal class RawSerializer<T>
    {
        public T RawDeserialize(byte[] rawData) {
            return RawDeserialize(rawData, 0);
        }

        public T RawDeserialize(byte[] rawData, int position)
        {
            int rawsize = Marshal.SizeOf(typeof(T));
            // Too few bytes after position gives default(T) instead of reading past the array,
            // e.g. an 8-byte T at position 4 of a 10-byte array.
            if (rawsize > rawData.Length - position)
                return default(T);
            IntPtr buffer = Marshal.AllocHGlobal(rawsize);
            Marshal.Copy(rawData, position, buffer, rawsize);
            T retobj = (T)Marshal.PtrToStructure(buffer, typeof(T));
            Marshal.FreeHGlobal(buffer);
            return retobj;
        }

        public byte[] RawSerialize(T item) {
            int rawSize = Marshal.SizeOf(typeof(T));
            IntPtr buffer = Marshal.AllocHGlobal(rawSize);
            // fDeleteOld is false because the freshly allocated buffer holds no earlier structure.
            Marshal.StructureToPtr(item, buffer, false);
            byte[] rawDatas = new byte[rawSize];
            Marshal.Copy(buffer, rawDatas, 0, rawSize);
            Marshal.FreeHGlobal(buffer);
            return rawDatas;
        }
    }
}
