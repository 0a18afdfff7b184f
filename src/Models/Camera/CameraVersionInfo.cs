/*
 * Filled by InitConnection from the device conf; missing versions become empty strings.
 */
namespace quavoza.top0CameraTool.Models.Camera
{
    public class CameraVersionInfo
    {
        public string CameraModel { get; set; }
        public string CameraSOCVersion { get; set; }
        public string CameraARMVersion { get; set; }
    }
}
