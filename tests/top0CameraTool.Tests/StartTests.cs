/*
 * Sends the saved camera list through ConfigHelper.SaveConfig and LoadConfig using a fresh data
 * folder. It checks that name, address, port, web login, a camera property and a named position
 * all come back unchanged.
 */
using quavoza.top0CameraTool.CameraApi.Preset;
using quavoza.top0CameraTool.Models.Camera;
using quavoza.top0CameraTool.Models.Universal;
using quavoza.top0CameraTool.TOP0CommonTools;
using Xunit;

namespace quavoza.top0CameraTool.Tests
{
    public class StartTests
    {
        [Fact]
        public void SavedCameraListComesBackWholeOnTheNextLoad()
        {
            //The app's data folder: under XDG_DATA_HOME on Linux, under HOME on a Mac
            string dataFolder = Path.Combine(Path.GetTempPath(), "top0-config-" + Guid.NewGuid());
            // Both variables point at the same new folder, so the test starts from an empty
            // location on either platform. They stay set for the rest of the process.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            Environment.SetEnvironmentVariable("HOME", dataFolder);
            // The new folder holds no saved config, so LoadConfig must return null, which shows no
            // earlier config is being read.
            Assert.Null(ConfigHelper.LoadConfig());

            ConfigHelper.SaveConfig(new TOP0ConfigInfo
            {
                CameraList = new List<CameraInfo>
                {
                    new CameraInfo
                    {
                        CameraName = "Hall", CameraAddress = "192.168.100.88", CameraPort = 80, WebUIUid = "admin", WebUIPwd = "secret",
                        CameraProperty = new CameraProperty { Speed_Pan = 20 },
                        CameraPositionInfo = new[] { new CameraPositionInfo { PositionName = "Stage" } }
                    }
                }
            });

            // Assert.Single fails if the load drops or duplicates cameras, and it returns the one
            // camera for the field checks.
            var camera = Assert.Single(ConfigHelper.LoadConfig().CameraList);
            Assert.Equal(("Hall", "192.168.100.88", 80, "admin", "secret"), (camera.CameraName, camera.CameraAddress, camera.CameraPort, camera.WebUIUid, camera.WebUIPwd));
            Assert.Equal(20, camera.CameraProperty.Speed_Pan);
            Assert.Equal("Stage", Assert.Single(camera.CameraPositionInfo).PositionName);
        }
    }
}
