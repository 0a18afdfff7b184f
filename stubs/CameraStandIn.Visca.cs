// Stand-in for the camera: its VISCA over TCP (camera address 1). It decodes the power, pan/tilt, home, zoom, focus
// preset and OSD menu commands, keeps their state, and answers acknowledge and completion, or an error for what it does not know.
using System.Diagnostics;
using System.Net.Sockets;

namespace quavoza.top0CameraTool.Stubs
{
    public partial class CameraStandIn
    {
        static readonly byte[] Completion = { 0x90, 0x41, 0xFF, 0x90, 0x51, 0xFF };
        static readonly byte[] SyntaxError = { 0x90, 0x60, 0x02, 0xFF };
        static readonly byte[] NotExecutable = { 0x90, 0x61, 0x41, 0xFF };

        public bool PowerOn { get; private set; } = true;

        //-1 left / down, 1 right / up, 0 stopped; positions in steps
        public int PanDirection { get; private set; }
        public int TiltDirection { get; private set; }
        public int PanSpeed { get; private set; }
        public int TiltSpeed { get; private set; }
        public double PanPosition { get; private set; }
        public double TiltPosition { get; private set; }

        //-1 wide / near, 1 tele / far, 0 stopped
        public int ZoomDirection { get; private set; }
        public int ZoomSpeed { get; private set; }
        public double ZoomPosition { get; private set; }
        public bool AutoFocus { get; private set; } = true;
        public int FocusDirection { get; private set; }
        public int FocusSpeed { get; private set; }
        public double FocusPosition { get; private set; }

        public bool MenuOpen { get; private set; }
        public int MenuLevel { get; private set; }
        public int MenuRow { get; private set; }
        public int MenuColumn { get; private set; }

        //Preset number: pan, tilt, zoom
        readonly Dictionary<int, (double, double, double)> presets = new();

        readonly Stopwatch motionClock = Stopwatch.StartNew();

        void ServeVisca(TcpClient client)
        {
            var stream = client.GetStream();
            var command = new List<byte>();
            int value;
            while ((value = stream.ReadByte()) >= 0)
            {
                command.Add((byte)value);
                if (value == 0xFF)
                {
                    byte[] reply = HandleVisca(command.ToArray());
                    stream.Write(reply, 0, reply.Length);
                    command.Clear();
                }
            }
        }

        byte[] HandleVisca(byte[] command)
        {
            // Only commands with second byte 01 sent to address 1 are taken. An inquiry such as 81
            // 09 04 00 FF gets a syntax error from this stub, whereas a VISCA camera answers
            // inquiries with its state.
            if (command.Length < 4 || command[0] != 0x81 || command[1] != 0x01)
            {
                return SyntaxError;
            }
            lock (stateLock)
            {
                UpdateMotion();
                // Acknowledge and completion go out together in one reply, right after the state
                // change, and always for socket 1. A VISCA camera sends the completion only once
                // the action has finished.
                return Execute(command[2..^1]) ?? Completion;
            }
        }

        /// <summary>
        /// Carry out the command (the bytes between 8x 01 and FF); null when done, else the error to answer
        /// </summary>
        byte[] Execute(byte[] message)
        {
            switch (message)
            {
                case [0x04, 0x00, 0x02]:
                    PowerOn = true;
                    return null;
                case [0x04, 0x00, 0x03]:
                    PowerOn = false;
                    MenuOpen = false;
                    PanDirection = TiltDirection = ZoomDirection = FocusDirection = 0;
                    return null;
            }
            if (!PowerOn)
            {
                return NotExecutable;
            }
            switch (message)
            {
                case [0x06, 0x01, var panSpeed, var tiltSpeed, var pan and >= 1 and <= 3, var tilt and >= 1 and <= 3]:
                    if (MenuOpen)
                    {
                        MenuColumn += pan == 1 ? -1 : pan == 2 ? 1 : 0;
                        MenuRow += tilt == 1 ? -1 : tilt == 2 ? 1 : 0;
                        return null;
                    }
                    if (panSpeed < 1 || panSpeed > 0x18 || tiltSpeed < 1 || tiltSpeed > 0x14)
                    {
                        return SyntaxError;
                    }
                    (PanSpeed, TiltSpeed) = (panSpeed, tiltSpeed);
                    PanDirection = pan == 1 ? -1 : pan == 2 ? 1 : 0;
                    TiltDirection = tilt == 1 ? 1 : tilt == 2 ? -1 : 0;
                    return null;
                case [0x06, 0x04]:
                    PanDirection = TiltDirection = 0;
                    // Home resets pan and tilt to zero at once instead of driving the head back
                    // over time.
                    PanPosition = TiltPosition = 0;
                    return null;
                case [0x04, 0x07, var zoom] when zoom == 0 || (zoom & 0xF0) is 0x20 or 0x30:
                    ZoomDirection = zoom == 0 ? 0 : (zoom & 0xF0) == 0x20 ? 1 : -1;
                    ZoomSpeed = zoom & 0x0F;
                    return null;
                case [0x04, 0x08, var focus] when focus == 0 || (focus & 0xF0) is 0x20 or 0x30:
                    if (AutoFocus)
                    {
                        return NotExecutable;
                    }
                    FocusDirection = focus == 0 ? 0 : (focus & 0xF0) == 0x20 ? 1 : -1;
                    FocusSpeed = focus & 0x0F;
                    return null;
                case [0x04, 0x3F, var presetAction and (0x01 or 0x02), var presetNo and < 0x80]:
                    if (presetAction == 0x01)
                    {
                        presets[presetNo] = (PanPosition, TiltPosition, ZoomPosition);
                    }
                    else if (presets.TryGetValue(presetNo, out var position))
                    {
                        // A recalled preset takes effect at once, with no travel time, unlike the
                        // movement a camera makes to reach it.
                        PanDirection = TiltDirection = ZoomDirection = 0;
                        (PanPosition, TiltPosition, ZoomPosition) = position;
                    }
                    return null;
                case [0x04, 0x38, var mode and (0x02 or 0x03)]:
                    AutoFocus = mode == 0x02;
                    FocusDirection = 0;
                    return null;
                case [0x06, 0x06, var menu and (0x02 or 0x03)]:
                    MenuOpen = menu == 0x02;
                    MenuLevel = MenuRow = MenuColumn = 0;
                    return null;
                case [0x7E, 0x01, 0x02, 0x00, var key and (0x00 or 0x01)]:
                    if (!MenuOpen)
                    {
                        return NotExecutable;
                    }
                    if (key == 0x01)
                    {
                        MenuLevel++;
                        MenuRow = MenuColumn = 0;
                    }
                    else if (MenuLevel > 0)
                    {
                        MenuLevel--;
                    }
                    else
                    {
                        MenuOpen = false;
                    }
                    return null;
            }
            return SyntaxError;
        }

        /// <summary>
        /// Move pan/tilt, zoom and focus for the time passed since the last command
        /// </summary>
        void UpdateMotion()
        {
            double seconds = motionClock.Elapsed.TotalSeconds;
            motionClock.Restart();
            PanPosition += PanDirection * PanSpeed * seconds * 100;
            TiltPosition += TiltDirection * TiltSpeed * seconds * 100;
            ZoomPosition = Math.Clamp(ZoomPosition + ZoomDirection * (ZoomSpeed + 1) * seconds * 1000, 0, 0x4000);
            FocusPosition = Math.Clamp(FocusPosition + FocusDirection * (FocusSpeed + 1) * seconds * 1000, 0, 0x4000);
        }
    }
}
