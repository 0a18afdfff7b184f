using quavoza.top0CameraTool.DeviceFunction.APP;
using quavoza.top0CameraTool.Stubs;
using Xunit;
using static quavoza.top0CameraTool.Tests.StandIns;

namespace quavoza.top0CameraTool.Tests
{
    public class CameraControlTests
    {
        [Fact]
        public void ConnectReadsModelAndVersions()
        {
            Connect(out var camera);

            Assert.Equal(("F53.HI", Camera.DeviceConf["soc_version"], Camera.DeviceConf["arm_version"]),
                (camera.CameraVersionInfo.CameraModel, camera.CameraVersionInfo.CameraSOCVersion, camera.CameraVersionInfo.CameraARMVersion));
            Assert.Equal((12, 10, 5, 1), (camera.CameraProperty.Speed_Pan, camera.CameraProperty.Speed_Tilt, camera.CameraProperty.Speed_Zoom, camera.CameraProperty.Speed_Focus));
        }

        [Fact]
        public void ConnectWithAWrongPasswordIsRefused()
        {
            var camera = CameraInfo("wrong");

            // A refused login must return false and must also leave CameraVersionInfo null.
            Assert.False(new CameraController().InitConnection(ref camera));
            Assert.Null(camera.CameraVersionInfo);
        }

        [Fact]
        public void PanTiltZoomAndFocusReachTheCamera()
        {
            var controller = Connect(out var camera);
            var speeds = camera.CameraProperty;
            // Pan and tilt are captured before moving because the later check only requires that
            // they grew, not that they reached a fixed value.
            var (pan, tilt) = (Camera.PanPosition, Camera.TiltPosition);

            Assert.True(controller.PanAndTiltControl(CameraController.PanAndTiltControlType.UpRight, speeds.Speed_Pan, speeds.Speed_Tilt));
            // UpRight is expected to arrive as pan and tilt direction 1, with the speeds as they
            // were passed.
            Assert.Equal((1, 1, 12, 10), (Camera.PanDirection, Camera.TiltDirection, Camera.PanSpeed, Camera.TiltSpeed));
            Thread.Sleep(20);
            Assert.True(controller.PanAndTiltControl(CameraController.PanAndTiltControlType.Stop, speeds.Speed_Pan, speeds.Speed_Tilt));
            Assert.Equal((0, 0), (Camera.PanDirection, Camera.TiltDirection));
            Assert.True(Camera.PanPosition > pan && Camera.TiltPosition > tilt);
            Assert.True(controller.PanAndTiltControl(CameraController.PanAndTiltControlType.Home, speeds.Speed_Pan, speeds.Speed_Tilt));
            Assert.Equal((0.0, 0.0), (Camera.PanPosition, Camera.TiltPosition));

            double zoom = Camera.ZoomPosition;
            Assert.True(controller.ZoomControl(CameraController.ZoomControlType.ZoomIn, speeds.Speed_Zoom));
            Assert.Equal((1, 5), (Camera.ZoomDirection, Camera.ZoomSpeed));
            Thread.Sleep(20);
            Assert.True(controller.ZoomControl(CameraController.ZoomControlType.Stop, speeds.Speed_Zoom));
            Assert.True(Camera.ZoomPosition > zoom && Camera.ZoomDirection == 0);

            // FocusNear is sent only after FocusManual. It is expected to turn auto focus off and
            // drive focus at direction -1 with speed 1.
            Assert.True(controller.FocusSetting(CameraController.FocusControlType.FocusManual, speeds.Speed_Focus));
            Assert.True(controller.FocusSetting(CameraController.FocusControlType.FocusNear, speeds.Speed_Focus));
            Assert.Equal((false, -1, 1), (Camera.AutoFocus, Camera.FocusDirection, Camera.FocusSpeed));
            Assert.True(controller.FocusSetting(CameraController.FocusControlType.FocusStop, speeds.Speed_Focus));
            // FocusAuto must turn auto focus back on and leave focus with no direction.
            Assert.True(controller.FocusSetting(CameraController.FocusControlType.FocusAuto, speeds.Speed_Focus));
            Assert.Equal((true, 0), (Camera.AutoFocus, Camera.FocusDirection));
        }

        [Fact]
        public void CommandsTheCameraRefusesReturnFalse()
        {
            var controller = Connect(out _);

            // Refusals must come back as false, not as an exception; FocusFar is sent here without
            // switching to manual focus first.
            Assert.False(controller.FocusSetting(CameraController.FocusControlType.FocusFar, 1)); // auto focus on
            Assert.True(controller.PowerOFF());
            // While the camera is powered off, a movement command is expected to fail.
            Assert.False(controller.PanAndTiltControl(CameraController.PanAndTiltControlType.Left, 12, 10));
            Assert.True(controller.PowerON());
            // Stop succeeding after PowerON shows that the camera accepts commands again once it
            // is back on.
            Assert.True(controller.PanAndTiltControl(CameraController.PanAndTiltControlType.Stop, 12, 10));
        }

        [Fact]
        public void PanReachesTheCameraAfterARebootAndOnANewVISCAPort()
        {
            var controller = Connect(out _);

            // After a reboot the controller must still reach the camera: Left arriving as pan
            // direction -1 proves it.
            Assert.True(controller.Reboot());
            Assert.True(controller.PanAndTiltControl(CameraController.PanAndTiltControlType.Left, 12, 10));
            Assert.Equal(-1, Camera.PanDirection);

            // Moves the VISCA TCP port with the same post the settings page makes, then reboots.
            // The Stop that follows must still reach the camera, now on the new port.
            Assert.True(CameraSettingTests.PostNetworkOtherConf($"ptzport={HttpStandIn.FreePort()}"));
            Assert.True(controller.Reboot());
            Assert.True(controller.PanAndTiltControl(CameraController.PanAndTiltControlType.Stop, 12, 10));
            Assert.Equal(0, Camera.PanDirection);
        }

        [Fact]
        public void OSDMenuOpensMovesEntersGoesBackAndCloses()
        {
            var controller = Connect(out _);
            // Captured so the test can check that moving through the menu leaves the pan position
            // alone.
            double pan = Camera.PanPosition;

            Assert.True(controller.OSDControl(CameraController.OSDControlType.OpenOSD));
            Assert.True(controller.OSDControl(CameraController.OSDControlType.OSDDown));
            Assert.True(controller.OSDControl(CameraController.OSDControlType.OSDDown));
            Assert.True(controller.OSDControl(CameraController.OSDControlType.OSDUp));
            Assert.True(controller.OSDControl(CameraController.OSDControlType.OSDRight));
            // Trace: Down, Down, Up leaves row 1; Right then gives column 1, and pan is still the
            // captured value.
            Assert.Equal((true, 1, 1, pan), (Camera.MenuOpen, Camera.MenuRow, Camera.MenuColumn, Camera.PanPosition));
            Assert.True(controller.OSDControl(CameraController.OSDControlType.OSDLeft));
            Assert.True(controller.OSDControl(CameraController.OSDControlType.EnterOSD));
            // Entering is expected to open level 1 and start it at row 0.
            Assert.Equal((1, 0), (Camera.MenuLevel, Camera.MenuRow));
            Assert.True(controller.OSDControl(CameraController.OSDControlType.ReturnOSD));
            // Return goes back one level, to level 0, without closing the menu.
            Assert.Equal((true, 0), (Camera.MenuOpen, Camera.MenuLevel));
            Assert.True(controller.OSDControl(CameraController.OSDControlType.CloseOSD));
            Assert.False(Camera.MenuOpen);
            // Once the menu is closed, Enter is refused and returns false.
            Assert.False(controller.OSDControl(CameraController.OSDControlType.EnterOSD));
        }
    }
}
