/*
 * Copies a struct to and from the bytes of its marshalled layout through a buffer of unmanaged
 * memory, which is freed in finally on both paths. The layout comes from the struct's StructLayout
 * and MarshalAs attributes: CameraUpgradePackage, with Pack = 1 and an Ansi char, takes 1 + 4 + 4
 * + 256 + 4 + 64 = 333 bytes.
 */
using System.Runtime.InteropServices;

namespace quavoza.top0CameraTool.TOP0CommonTools
{
    /// <summary>
    /// Turns a struct into the bytes of its layout and back
    /// </summary>
    public static class ByteHelper
    {
        public static byte[] StructToBytes(object structObj)
        {
            int size = Marshal.SizeOf(structObj);
            byte[] bytes = new byte[size];
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            try
            {
                // false, because the fresh buffer holds no earlier struct to free.
                Marshal.StructureToPtr(structObj, structPtr, false);
                Marshal.Copy(structPtr, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(structPtr);
            }
            return bytes;
        }

        /// <summary>
        /// null where the bytes are fewer than the struct's size
        /// </summary>
        public static object BytesToStruct(byte[] bytes, Type type)
        {
            int size = Marshal.SizeOf(type);
            // Bytes past the struct's size are ignored.
            if (bytes == null || size > bytes.Length)
            {
                return null;
            }
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(bytes, 0, structPtr, size);
                return Marshal.PtrToStructure(structPtr, type);
            }
            finally
            {
                Marshal.FreeHGlobal(structPtr);
            }
        }
    }
}
