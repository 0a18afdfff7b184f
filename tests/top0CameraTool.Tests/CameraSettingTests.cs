using System.Text;
using quavoza.top0CameraTool.Stubs;
using quavoza.top0CameraTool.TOP0CommonTools;
using Xunit;
using static quavoza.top0CameraTool.Tests.StandIns;

namespace quavoza.top0CameraTool.Tests
{
    /// <summary>
    /// The Control Protocol and Livestream pages: post_network_other_conf as the pages post it, then read back
    /// </summary>
    public class CameraSettingTests
    {
        /// <summary>
        /// The user and password admin/admin are fixed. A reply counts as success when its
        /// lowercased text contains both "result" and "success", anywhere and in any order.
        /// </summary>
        internal static bool PostNetworkOtherConf(string postData)
        {
            string response = Http4AuthHelper.TOPPost($"http://127.0.0.1:{Camera.HttpPort}/cgi-bin/param.cgi?post_network_other_conf", postData, Encoding.UTF8, "admin", "admin");
            return response.ToLower().Contains("result") && response.ToLower().Contains("success");
        }

        [Fact]
        public void ControlPortsAndONVIFAreSavedAndTheCameraReboots()
        {
            var controller = Connect(out var camera);
            int viscaTCPPort = HttpStandIn.FreePort();

            // The settings go in two separate posts. The read-back must show all four values, so
            // the second post must not reset the fields of the first.
            Assert.True(PostNetworkOtherConf($"ptzport={viscaTCPPort}&udpport=1300"));
            Assert.True(PostNetworkOtherConf("onvif_en=0&onvif_auth_en=1"));
            var netInfo = controller.GetCurrentCameraNetMsg(camera.CameraAddress, camera.CameraPort);
            Assert.Equal((viscaTCPPort, 1300, 0, 1), (netInfo.ptzport, netInfo.udpport, netInfo.onvif_en, netInfo.onvif_auth_en));
            // Besides the parsed field, the raw NetInfoString must carry the port in quotes, as
            // ptzport="…".
            Assert.Contains($"ptzport=\"{viscaTCPPort}\"", netInfo.NetInfoString);

            // The reboot is counted relative to the value before the call, so reboots from other
            // tests do not affect the check.
            int reboots = Camera.RebootCount;
            Assert.True(controller.Reboot());
            Assert.Equal(reboots + 1, Camera.RebootCount);
        }

        [Fact]
        public void RTMPRTSPAndSRTSettingsAreSavedAndTheStreamsRead()
        {
            var controller = Connect(out var camera);
            int rtspPort = HttpStandIn.FreePort();

            Assert.True(PostNetworkOtherConf("rtmp1_en=1&rtmp1_mrl=rtmp://10.0.0.5/live/a&rtmp1_video_en=1&rtmp1_audio_en=1&rtmp2_en=0&rtmp2_mrl=rtmp://10.0.0.5/live/b&rtmp2_video_en=0&rtmp2_audio_en=1"));
            Assert.True(PostNetworkOtherConf($"rtspport={rtspPort}&rtsp_auth_en=1"));
            // srt_passsid is the field name as the camera uses it.
            Assert.True(PostNetworkOtherConf("srt_en=1&srt_port=9001&srt_passsid=2&srt_passstr=0123456789ab"));
            var netInfo = controller.GetCurrentCameraNetMsg(camera.CameraAddress, camera.CameraPort);
            Assert.Equal((1, "rtmp://10.0.0.5/live/a", 1, 1), (netInfo.rtmp1_en, netInfo.rtmp1_mrl, netInfo.rtmp1_video_en, netInfo.rtmp1_audio_en));
            Assert.Equal((0, "rtmp://10.0.0.5/live/b", 0, 1), (netInfo.rtmp2_en, netInfo.rtmp2_mrl, netInfo.rtmp2_video_en, netInfo.rtmp2_audio_en));
            Assert.Equal((rtspPort, 1), (netInfo.rtspport, netInfo.rtsp_auth_en));
            Assert.Equal((1, 9001, 2, "0123456789ab"), (netInfo.srt_en, netInfo.srt_port, netInfo.srt_passsid, netInfo.srt_passstr));
            Assert.True(controller.Reboot());

            // The streams are read after the reboot. The expected values are fixed in the
            // assertions, one tuple per stream: first stream 1920x1080, second 640x360.
            var streams = controller.GetCurrentCameraRTSPSettingMsg();
            Assert.Equal(("H264", "1920x1080", "30", "8192"), (streams.FirstStream_Protocol, streams.FirstStream_Resolution, streams.FirstStream_FPS, streams.FirstStream_BitRate));
            Assert.Equal(("H264", "640x360", "30", "1024"), (streams.SecondStream_Protocol, streams.SecondStream_Resolution, streams.SecondStream_FPS, streams.SecondStream_BitRate));
        }
    }
}
