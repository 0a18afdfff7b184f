/*
 * Drives the camera through CameraController and reads its state back from the Camera object in
 * StandIns. The tests confirm that a stored preset restores pan, tilt and zoom, and that image
 * settings can be read back. Both tests start with Connect, which asserts that InitConnection
 * succeeded.
 */
using quavoza.top0CameraTool.DeviceFunction.APP;
using Xunit;
using static quavoza.top0CameraTool.Tests.StandIns;

namespace quavoza.top0CameraTool.Tests
{
    public class PresetAndImageTests
    {
        [Fact]
        public void CallingAPresetBringsTheCameraBackToItsStoredPosition()
        {
            var controller = Connect(out _);
            // Moving DownLeft for a short sleep and then stopping leaves the camera at a position
            // that Home will change.
            Assert.True(controller.PanAndTiltControl(CameraController.PanAndTiltControlType.DownLeft, 20, 15));
            Thread.Sleep(20);
            Assert.True(controller.PanAndTiltControl(CameraController.PanAndTiltControlType.Stop, 20, 15));
            var stored = (Camera.PanPosition, Camera.TiltPosition, Camera.ZoomPosition);

            Assert.True(controller.SetPreset(50));
            Assert.True(controller.PanAndTiltControl(CameraController.PanAndTiltControlType.Home, 20, 15));
            // This guard gives the final equality its meaning: if Home did not move the camera,
            // CallPreset could pass without doing anything.
            Assert.NotEqual(stored, (Camera.PanPosition, Camera.TiltPosition, Camera.ZoomPosition));
            Assert.True(controller.CallPreset(50));

            Assert.Equal(stored, (Camera.PanPosition, Camera.TiltPosition, Camera.ZoomPosition));
        }

        [Fact]
        public void ImageValueSetIsReadBack()
        {
            var controller = Connect(out _);

            Assert.True(controller.SetImageValue(CameraController.ImageSettingType.Brightness, 11));
            Assert.True(controller.SetImageValue(CameraController.ImageSettingType.Hue, 3));
            // Sharpness 99 is expected to be refused, so sharpness keeps the value held in
            // ImageConf, which is what the read-back compares against.
            Assert.False(controller.SetImageValue(CameraController.ImageSettingType.Sharpness, 99));

            var image = controller.GetCurrentCameraImageMsg();
            Assert.Equal((11, 3, int.Parse(Camera.ImageConf["sharpness"])), (image.bright, image.hue, image.sharpness));
        }
    }
}
