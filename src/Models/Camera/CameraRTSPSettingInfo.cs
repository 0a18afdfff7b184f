namespace quavoza.top0CameraTool.Models.Camera
{
    /// <summary>
    /// Video stream conf of the camera (first and second stream)
    /// </summary>
    public class CameraRTSPSettingInfo
    {
        public string FirstStream_Protocol { get; set; }
        public string FirstStream_Resolution { get; set; }
        public string FirstStream_FPS { get; set; }
        public string FirstStream_BitRate { get; set; }

        public string SecondStream_Protocol { get; set; }
        public string SecondStream_Resolution { get; set; }
        public string SecondStream_FPS { get; set; }
        public string SecondStream_BitRate { get; set; }
    }
}
