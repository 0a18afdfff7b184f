using quavoza.top0CameraTool.Models.CameraIPConfig;
using quavoza.top0CameraTool.TOP0CommonTools;
using Xunit;
using static quavoza.top0CameraTool.Tests.StandIns;

namespace quavoza.top0CameraTool.Tests
{
    /// <summary>
    /// The Camera IP Config page: search, then set (TOP0_SEARCH_ADDRESS is 127.0.0.1)
    /// </summary>
    public class CameraIPConfigTests
    {
        /// <summary>
        /// InitSockets must succeed before SearchCameras. The handler is attached between the two
        /// calls, so every refresh raised by the search is counted.
        /// </summary>
        static List<CameraNetConfigInfo> Search()
        {
            var helper = new CameraNetConfigHelper();
            int refreshes = 0;
            Assert.True(helper.InitSockets());
            helper.RefreshCameraList += () => refreshes++;
            Assert.True(helper.SearchCameras());
            helper.CloseHelper();
            Assert.Equal(helper.cameraList.Count, refreshes);
            return helper.cameraList;
        }

        [Fact]
        public void SearchFindsTheCameraWithItsValues()
        {
            var camera = Assert.Single(Search());

            Assert.Equal((Camera.SearchInfo["MACAddress"], Camera.DeviceConf["device_id"], Camera.DeviceConf["client_id"], "F53.HI"), (camera.MACAddress, camera.DeviceId, camera.ClientId, camera.CameraModel));
            Assert.Equal((Camera.SearchInfo["IPAddress"], Camera.SearchInfo["NetMask"], Camera.SearchInfo["Gateway"], Camera.SearchInfo["DNS"], false),
                (camera.IPAddress, camera.NetMask, camera.Gateway, camera.DNS, camera.IsDHCP));
        }

        [Fact]
        public void StaticIPSetShowsInTheNextSearchAndAnotherMACIsNotConfirmed()
        {
            var camera = Assert.Single(Search());
            camera.IPAddress = "192.168.100.88";
            camera.NetMask = "255.255.255.0";
            camera.Gateway = "192.168.100.1";
            camera.DNS = "8.8.8.8";

            var helper = new CameraNetConfigHelper();
            Assert.True(helper.InitSockets());
            Assert.True(helper.NetConfigUpdate(camera));
            camera.MACAddress = "DC:6D:B2:00:00:01";
            // With a MAC no camera has, NetConfigUpdate must return false. So a true result means
            // the addressed camera confirmed the change.
            Assert.False(helper.NetConfigUpdate(camera));
            helper.CloseHelper();

            // The new values are read back through a new helper and a new search.
            var found = Assert.Single(Search());
            Assert.Equal(("192.168.100.88", "255.255.255.0", "192.168.100.1", "8.8.8.8"), (found.IPAddress, found.NetMask, found.Gateway, found.DNS));
        }
    }
}
