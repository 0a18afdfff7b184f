/*
 * CameraController builds this from the key="value" pairs of the network conf, matching each pair
 * by property name, so a renamed property would no longer be filled; numeric keys are converted
 * from text.
 */
namespace quavoza.top0CameraTool.Models.Camera
{
    /// <summary>
    /// Network conf of the camera: the property names are the keys of param.cgi?get_network_conf
    /// </summary>
    public class CameraNetInfo
    {
        //The raw answer of the camera
        public string NetInfoString { get; set; }

        /// <summary>
        /// The TCP port where CameraController opens the VISCA link; it is read again whenever that
        /// link drops.
        /// </summary>
        public int ptzport { get; set; }
        public int udpport { get; set; }
        public int onvif_en { get; set; }
        public int onvif_auth_en { get; set; }

        public int rtspport { get; set; }
        public int rtsp_auth_en { get; set; }

        public int rtmp1_en { get; set; }
        public string rtmp1_mrl { get; set; }
        public int rtmp1_video_en { get; set; }
        public int rtmp1_audio_en { get; set; }
        public int rtmp2_en { get; set; }
        public string rtmp2_mrl { get; set; }
        public int rtmp2_video_en { get; set; }
        public int rtmp2_audio_en { get; set; }

        public int srt_en { get; set; }
        public int srt_port { get; set; }
        public int srt_passsid { get; set; }
        public string srt_passstr { get; set; }
        public int srt_latency { get; set; }
    }
}
