namespace quavoza.top0CameraTool.Models.Universal
{
    /// <summary>
    /// The online firmware of a camera model (TOP0ServerHelper.GetFirmwareMsg)
    /// </summary>
    public class TOP0FirmwareMsg
    {
        public string model { get; set; }
        public string md5 { get; set; }
        public string socVersion { get; set; }
        public string armVersion { get; set; }
        public bool hasNewVersion { get; set; }
    }
}
