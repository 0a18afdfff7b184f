using quavoza.top0CameraTool.Models.Camera;

namespace quavoza.top0CameraTool.Models.Universal
{
    /// <summary>
    /// The config file of the app
    /// </summary>
    public class TOP0ConfigInfo
    {
        public List<CameraInfo> CameraList { get; set; }
    }
}
