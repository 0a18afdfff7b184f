namespace quavoza.top0CameraTool.Models.CameraIPConfig
{
    /// <summary>
    /// A camera found by the network search, and the network settings sent to it
    /// </summary>
    public class CameraNetConfigInfo
    {
        public string MACAddress { get; set; }
        public string DeviceId { get; set; }
        public string ClientId { get; set; }
        public string CameraModel { get; set; }
        public string Version { get; set; }
        public bool IsDHCP { get; set; }
        public string IPAddress { get; set; }
        public string NetMask { get; set; }
        public string Gateway { get; set; }
        public string DNS { get; set; }
        public string IPRange { get; set; }

        //The address of the computer's network card that received the answer
        public string NICIPAddress { get; set; }
    }
}
