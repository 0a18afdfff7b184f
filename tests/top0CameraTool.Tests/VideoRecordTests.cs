/*
 * Records the camera's RTSP stream to a temporary file with RTSPVideoRecordHelper and compares the
 * file's bytes with what CameraStandIn sends. RecordFirstStream connects, turns RTSP auth on
 * through the CGI endpoint, reads the RTSP port from the camera's network info, and then records
 * briefly. One recorder is reused for two recordings to check that each file starts again with the
 * parameter sets.
 */
using System.Text;
using quavoza.top0CameraTool.Stubs;
using quavoza.top0CameraTool.TOP0CommonTools;
using Xunit;
using static quavoza.top0CameraTool.Tests.StandIns;

namespace quavoza.top0CameraTool.Tests
{
    /// <summary>
    /// The Video Record page: the selected camera's RTSP stream, with the web user where RTSP auth is on
    /// </summary>
    public class VideoRecordTests
    {
        /// <summary>
        /// Annex B start code, written before every parameter set and NAL unit in the recorded
        /// file.
        /// </summary>
        static readonly byte[] startCode = { 0, 0, 0, 1 };

        static string RecordFirstStream(string webPassword, RTSPVideoRecordHelper recorder)
        {
            var controller = Connect(out var camera);
            // Auth is switched on before recording so the credentials in the URL are actually
            // checked. The post always logs in as admin:admin, whatever password the caller
            // passes.
            Http4AuthHelper.TOPPost($"http://127.0.0.1:{Camera.HttpPort}/cgi-bin/param.cgi?post_network_other_conf", "rtsp_auth_en=1", Encoding.UTF8, "admin", "admin");
            var netInfo = controller.GetCurrentCameraNetMsg(camera.CameraAddress, camera.CameraPort);
            string filePath = Path.Combine(Path.GetTempPath(), $"top0-record-{Guid.NewGuid()}.h264");

            // Recording happens only when StartRecord succeeds. Otherwise the path is returned
            // unused, and the wrong-password test relies on that.
            if (recorder.StartRecord($"rtsp://{camera.WebUIUid}:{webPassword}@{camera.CameraAddress}:{netInfo.rtspport}/1", filePath))
            {
                Thread.Sleep(300);
                recorder.StopRecord();
                // After StopRecord, RecordedSize must equal the bytes on disk, so the file is
                // complete once recording stops.
                Assert.Equal(new FileInfo(filePath).Length, recorder.RecordedSize);
            }
            return filePath;
        }

        [Fact]
        public void EachRecordingWritesTheParameterSetsThenTheNalUnitsSent()
        {
            // Expected file start: start code, SPS, start code, PPS, then the slices from
            // StreamSlices(1), each behind a start code.
            byte[] head = startCode.Concat(CameraStandIn.StreamSPS).Concat(startCode).Concat(CameraStandIn.StreamPPS).ToArray();
            byte[] sent = CameraStandIn.StreamSlices(1).SelectMany(slice => startCode.Concat(slice)).ToArray();
            var recorder = new RTSPVideoRecordHelper();
            foreach (string filePath in new[] { RecordFirstStream("admin", recorder), RecordFirstStream("admin", recorder) })
            {
                byte[] video = File.ReadAllBytes(filePath);
                // Only the prefix is compared, so bytes after the expected slices do not affect
                // the test.
                Assert.Equal(head, video[..head.Length]);
                Assert.Equal(sent, video[head.Length..(head.Length + sent.Length)]);
            }
        }

        [Fact]
        public void AWrongRTSPPasswordGivesNoFile()
        {
            // With the wrong password StartRecord is expected to fail, so no file is created at
            // the returned path.
            Assert.False(File.Exists(RecordFirstStream("wrong", new RTSPVideoRecordHelper())));
        }
    }
}
