namespace quavoza.top0CameraTool.Models.Camera
{
    /// <summary>
    /// Image values of the camera: the property names are the keys of param.cgi?get_image_conf
    /// </summary>
    public class CameraImageInfo
    {
        public int bright { get; set; }
        public int contrast { get; set; }
        public int saturation { get; set; }
        public int sharpness { get; set; }
        public int hue { get; set; }
    }
}
