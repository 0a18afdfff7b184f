namespace quavoza.top0CameraTool.CameraApi.Preset
{
    /// <summary>
    /// A preset of the camera, its name saved in the config file
    /// </summary>
    public class CameraPositionInfo
    {
        public string PositionName { get; set; }
    }
}
