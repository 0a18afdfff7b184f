/*
 * Holds one camera: the address, port and web user that CameraController uses for CGI, and the
 * version, network conf and PTZ speeds that InitConnection fills in once the camera answers.
 */
using quavoza.top0CameraTool.CameraApi.Preset;

namespace quavoza.top0CameraTool.Models.Camera
{
    /// <summary>
    /// A camera of the camera list, saved in the config file
    /// </summary>
    public class CameraInfo
    {
        public string CameraName { get; set; }
        public string CameraAddress { get; set; }
        public int CameraPort { get; set; }
        public string WebUIUid { get; set; }
        public string WebUIPwd { get; set; }

        public CameraVersionInfo CameraVersionInfo { get; set; }
        public CameraProperty CameraProperty { get; set; }
        public CameraTOPProperty TOPProperty { get; set; }
        public CameraNetInfo CameraNetInfo { get; set; }

        //Preset 0-50
        public CameraPositionInfo[] CameraPositionInfo { get; set; }
    }
}
