namespace quavoza.top0CameraTool.CameraApi.Preset
{
    /// <summary>
    /// VISCA commands of the camera's presets (camera address 1)
    /// </summary>
    public static class PresetCommand
    {
        //Store the current position as the preset
        public static byte[] SetPreset(int presetNo)
        {
            return new byte[] { 0x81, 0x01, 0x04, 0x3F, 0x01, (byte)presetNo, 0xFF };
        }

        //Move to the stored position of the preset
        public static byte[] CallPreset(int presetNo)
        {
            return new byte[] { 0x81, 0x01, 0x04, 0x3F, 0x02, (byte)presetNo, 0xFF };
        }
    }
}
