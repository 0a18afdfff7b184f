using System.Net.Sockets;
using System.Security.Cryptography;
using Newtonsoft.Json;
using quavoza.top0CameraTool.Models.Camera;
using quavoza.top0CameraTool.Models.Universal;
using quavoza.top0CameraTool.Stubs;
using quavoza.top0CameraTool.TOP0CommonTools;
using Xunit;
using static quavoza.top0CameraTool.Tests.StandIns;

namespace quavoza.top0CameraTool.Tests
{
    /// <summary>
    /// The Upgrade page: online firmware from the vendor server, then the camera's port 5555 as the page drives it
    /// </summary>
    public class FirmwareUpgradeTests
    {
        /// <summary>
        /// Takes one Receive call as one whole package and maps the start of the 4096-byte buffer
        /// onto CameraUpgradePackage. An empty read fails the test.
        /// </summary>
        static CameraUpgradePackage Receive(Socket socket)
        {
            byte[] buffer = new byte[4096];
            Assert.True(socket.Receive(buffer) > 0);
            return (CameraUpgradePackage)ByteHelper.BytesToStruct(buffer, typeof(CameraUpgradePackage));
        }

        static CameraUpgradePackage Exchange(Socket socket, CameraUpgradePackage package)
        {
            socket.Send(ByteHelper.StructToBytes(package));
            return Receive(socket);
        }

        static Socket Transfer(byte[] firmware, string firmwareMD5)
        {
            // The 5000 ms receive timeout makes a reply that never comes fail the test instead of
            // hanging it.
            var client = new TcpClient("127.0.0.1", CameraStandIn.UpgradePort) { ReceiveTimeout = 5000 };
            // The first query, cmd 'Q' with ack 9, must return a filename that contains the
            // camera's model.
            Assert.Contains("F53.HI", Exchange(client.Client, new CameraUpgradePackage { cmd = 'Q', ack = 9 }).filename);
            // The upload header carries the file name, the size in bytes and the MD5 text in buf.
            // Ack 0 is required before any of the body is sent.
            var ready = Exchange(client.Client, new CameraUpgradePackage { cmd = 'U', model = 4, ack = 9, filename = "top0firmware.img", filesize = firmware.Length, buf = firmwareMD5 });
            Assert.Equal(0, ready.ack);
            // The body is sent raw, not wrapped in a package. The reply that follows must carry
            // ack 3.
            client.Client.Send(firmware);
            Assert.Equal(3, Receive(client.Client).ack);
            return client.Client;
        }

        [Fact]
        public async Task OnlineFirmwareIsDownloadedCheckedAndUpgradesTheCamera()
        {
            Connect(out var camera);
            var version = camera.CameraVersionInfo;
            // For an unknown model the md5 must be empty or missing. The ?. handles a reply that
            // deserializes to null.
            Assert.Empty(JsonConvert.DeserializeObject<TOP0FirmwareMsg>(TOP0ServerHelper.GetFirmwareMsg("X99.UNKNOWN", "v1.0.0", "v1.0.0"))?.md5 ?? "");

            var firmwareMsg = JsonConvert.DeserializeObject<TOP0FirmwareMsg>(TOP0ServerHelper.GetFirmwareMsg(version.CameraModel, version.CameraSOCVersion, version.CameraARMVersion));
            Assert.Equal(("F53.HI", true), (firmwareMsg.model, firmwareMsg.hasNewVersion));
            // GetFirmwareFile gives the download address, which is fetched with a plain
            // HttpClient.
            byte[] firmware = await new HttpClient().GetByteArrayAsync(TOP0ServerHelper.GetFirmwareFile(version.CameraModel, firmwareMsg.md5, version.CameraSOCVersion, version.CameraARMVersion));
            // The downloaded bytes must hash to the md5 in the message, compared as lowercase hex.
            Assert.Equal(firmwareMsg.md5, Convert.ToHexString(MD5.HashData(firmware)).ToLower());

            var socket = Transfer(firmware, firmwareMsg.md5);
            // After the transfer, two more replies arrive without a request: ack 5, then ack 7.
            Assert.Equal(5, Receive(socket).ack);
            Assert.Equal(7, Receive(socket).ack);

            // A new query with ack 10 and model 1 must answer with SOC: and ARM: entries equal to
            // the firmware message's versions.
            var versionAnswer = Exchange(socket, new CameraUpgradePackage { cmd = 'Q', ack = 10, model = 1 });
            Assert.Contains($"SOC:{firmwareMsg.socVersion}", versionAnswer.filename);
            Assert.Contains($"ARM:{firmwareMsg.armVersion}", versionAnswer.filename);
        }
    }
}
