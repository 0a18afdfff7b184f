using System.Runtime.InteropServices;

namespace quavoza.top0CameraTool.Models.Camera
{
    /// <summary>
    /// The package of the camera's upgrade port (TCP 5555), turned into bytes by ByteHelper
    /// cmd: 'Q' query, 'U' upgrade
    /// ack: 10 version query, 9 model query / upgrade request; camera answers 0 ready, 1 out of memory,
    ///      3 transfer complete, 5 verify passed, 6 verify failed, 7 upgrade successful, 8 upgrade error
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
    public struct CameraUpgradePackage
    {
        public char cmd;
        public int model;
        public int ack;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string filename;
        public int filesize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string buf;
    }
}
