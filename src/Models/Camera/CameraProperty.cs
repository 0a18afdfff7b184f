namespace quavoza.top0CameraTool.Models.Camera
{
    /// <summary>
    /// PTZ speeds of the camera
    /// </summary>
    public class CameraProperty
    {
        public int Speed_Pan { get; set; } = 12;
        public int Speed_Tilt { get; set; } = 10;
        public int Speed_Zoom { get; set; } = 5;
        public int Speed_Focus { get; set; } = 1;
    }
}
