/*
 * Drives one connected camera through two channels: CGI over HTTP to read and write its conf, and
 * VISCA byte frames over a TCP link. InitConnection must succeed first, because it sets
 * currentCamera, which every CGI method checks and which SendViscaCommand needs to reopen a
 * dropped link. Each VISCA method builds a frame and passes it to SendViscaCommand. That method
 * sends one frame at a time under viscaLock, reads the replies in SendViscaOnce, and retries once
 * after reopening the link at a ptzport read fresh from the camera. GetCameraConf parses CGI
 * answers made of key="value" pairs into dictionaries, which are then turned into model objects.
 */
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using quavoza.top0CameraTool.CameraApi.OSD;
using quavoza.top0CameraTool.CameraApi.Preset;
using quavoza.top0CameraTool.Models.Camera;
using quavoza.top0CameraTool.TOP0CommonTools;

namespace quavoza.top0CameraTool.DeviceFunction.APP
{
    /// <summary>
    /// Drives the selected camera: its HTTP CGI with the camera's web user, and VISCA over TCP at its ptzport
    /// </summary>
    public class CameraController
    {
        /// <summary>
        /// Diagonal values set both a pan and a tilt direction in PanAndTiltControl; Stop leaves
        /// both stopped, and Home sends its own frame.
        /// </summary>
        public enum PanAndTiltControlType
        {
            Up,
            Down,
            Left,
            Right,
            UpLeft,
            UpRight,
            DownLeft,
            DownRight,
            Stop,
            Home,
        }

        public enum ZoomControlType
        {
            ZoomIn,
            ZoomOut,
            Stop,
        }

        public enum FocusControlType
        {
            FocusFar,
            FocusNear,
            FocusStop,
            FocusAuto,
            FocusManual,
        }

        /// <summary>
        /// Each value maps to one OSDCommand frame in OSDControl.
        /// </summary>
        public enum OSDControlType
        {
            OpenOSD,
            CloseOSD,
            OSDUp,
            OSDDown,
            OSDLeft,
            OSDRight,
            EnterOSD,
            ReturnOSD,
        }

        /// <summary>
        /// In SetImageValue the lowercased name is the CGI key, except Brightness, which becomes
        /// bright.
        /// </summary>
        public enum ImageSettingType
        {
            Brightness,
            Contrast,
            Saturation,
            Sharpness,
            Hue,
        }

        public bool isConnect = false;

        //The connected camera
        CameraInfo currentCamera = null;
        TcpClient viscaClient = null;
        readonly object viscaLock = new object();

        /// <summary>
        /// Read the camera's model and versions, open the VISCA link; false on any failure
        /// </summary>
        public bool InitConnection(ref CameraInfo camera)
        {
            // Cleared before the checks, so a failed attempt leaves no connected camera; CGI calls
            // then return null or false, and SendViscaCommand does not try to reconnect.
            currentCamera = null;
            // Any link to the former camera is closed before a new one is opened.
            CloseVisca();

            var deviceConf = GetCameraConf(camera, "get_device_conf", out _);
            // A camera that answers without device_model, or does not answer, is refused;
            // GetCameraConf returns an empty dictionary, not null, for an answer with no
            // key="value" pairs, so both checks are needed.
            if (deviceConf == null || !deviceConf.ContainsKey("device_model"))
            {
                return false;
            }
            var netInfo = GetCameraNetMsg(camera);
            // The network conf supplies the ptzport that the VISCA link opens at.
            if (netInfo == null || !OpenVisca(camera, netInfo))
            {
                return false;
            }

            camera.CameraVersionInfo = new CameraVersionInfo
            {
                CameraModel = deviceConf["device_model"],
                CameraSOCVersion = deviceConf.GetValueOrDefault("soc_version", string.Empty),
                CameraARMVersion = deviceConf.GetValueOrDefault("arm_version", string.Empty),
            };
            camera.CameraNetInfo = netInfo;
            // Speeds already loaded for the camera are kept; only a missing CameraProperty gets
            // the defaults.
            camera.CameraProperty ??= new CameraProperty();
            // Set last, so currentCamera only holds a camera whose checks all passed.
            currentCamera = camera;
            return true;
        }

        #region VISCA

        public bool PanAndTiltControl(PanAndTiltControlType controlType, int panSpeed, int tiltSpeed)
        {
            if (controlType == PanAndTiltControlType.Home)
            {
                return SendViscaCommand(new byte[] { 0x81, 0x01, 0x06, 0x04, 0xFF });
            }
            //0x01 left / up, 0x02 right / down, 0x03 stop
            byte pan = controlType switch
            {
                PanAndTiltControlType.Left or PanAndTiltControlType.UpLeft or PanAndTiltControlType.DownLeft => 0x01,
                PanAndTiltControlType.Right or PanAndTiltControlType.UpRight or PanAndTiltControlType.DownRight => 0x02,
                _ => 0x03,
            };
            byte tilt = controlType switch
            {
                PanAndTiltControlType.Up or PanAndTiltControlType.UpLeft or PanAndTiltControlType.UpRight => 0x01,
                PanAndTiltControlType.Down or PanAndTiltControlType.DownLeft or PanAndTiltControlType.DownRight => 0x02,
                _ => 0x03,
            };
            // Speeds are clamped to 1–24 for pan and 1–20 for tilt: a pan speed of 30 is sent as
            // 24, and 0 is sent as 1.
            return SendViscaCommand(new byte[] { 0x81, 0x01, 0x06, 0x01, (byte)Math.Clamp(panSpeed, 1, 0x18), (byte)Math.Clamp(tiltSpeed, 1, 0x14), pan, tilt, 0xFF });
        }

        public bool ZoomControl(ZoomControlType controlType, int speed)
        {
            // The speed, clamped to 0–7, fills the low four bits: ZoomIn at speed 5 gives 0x25,
            // and ZoomOut at 9 is clamped to 7 and gives 0x37; Stop sends 0x00.
            byte zoom = controlType switch
            {
                ZoomControlType.ZoomIn => (byte)(0x20 | Math.Clamp(speed, 0, 7)),
                ZoomControlType.ZoomOut => (byte)(0x30 | Math.Clamp(speed, 0, 7)),
                _ => 0x00,
            };
            return SendViscaCommand(new byte[] { 0x81, 0x01, 0x04, 0x07, zoom, 0xFF });
        }

        public bool FocusSetting(FocusControlType controlType, int speed)
        {
            // Far and near carry the speed in the low bits, as in ZoomControl; FocusStop falls to
            // the default arm, which sends 0x00.
            return controlType switch
            {
                FocusControlType.FocusAuto => SendViscaCommand(new byte[] { 0x81, 0x01, 0x04, 0x38, 0x02, 0xFF }),
                FocusControlType.FocusManual => SendViscaCommand(new byte[] { 0x81, 0x01, 0x04, 0x38, 0x03, 0xFF }),
                FocusControlType.FocusFar => SendViscaCommand(new byte[] { 0x81, 0x01, 0x04, 0x08, (byte)(0x20 | Math.Clamp(speed, 0, 7)), 0xFF }),
                FocusControlType.FocusNear => SendViscaCommand(new byte[] { 0x81, 0x01, 0x04, 0x08, (byte)(0x30 | Math.Clamp(speed, 0, 7)), 0xFF }),
                _ => SendViscaCommand(new byte[] { 0x81, 0x01, 0x04, 0x08, 0x00, 0xFF }),
            };
        }

        public bool PowerON()
        {
            return SendViscaCommand(new byte[] { 0x81, 0x01, 0x04, 0x00, 0x02, 0xFF });
        }

        public bool PowerOFF()
        {
            return SendViscaCommand(new byte[] { 0x81, 0x01, 0x04, 0x00, 0x03, 0xFF });
        }

        public bool OSDControl(OSDControlType controlType)
        {
            // The default arm covers ReturnOSD and any value outside the named ones.
            return SendViscaCommand(controlType switch
            {
                OSDControlType.OpenOSD => OSDCommand.OpenOSD,
                OSDControlType.CloseOSD => OSDCommand.CloseOSD,
                OSDControlType.OSDUp => OSDCommand.OSDUp,
                OSDControlType.OSDDown => OSDCommand.OSDDown,
                OSDControlType.OSDLeft => OSDCommand.OSDLeft,
                OSDControlType.OSDRight => OSDCommand.OSDRight,
                OSDControlType.EnterOSD => OSDCommand.EnterOSD,
                _ => OSDCommand.ReturnOSD,
            });
        }

        public bool SetPreset(int presetNo)
        {
            // PresetCommand puts presetNo into one byte of the frame, so the cast keeps only its
            // low 8 bits; CameraInfo keeps presets 0-50.
            return SendViscaCommand(PresetCommand.SetPreset(presetNo));
        }

        public bool CallPreset(int presetNo)
        {
            return SendViscaCommand(PresetCommand.CallPreset(presetNo));
        }

        /// <summary>
        /// Send the command and read the camera's replies: true on its completion (or an acknowledge alone),
        /// false on an error or no reply
        /// </summary>
        bool SendViscaCommand(byte[] command)
        {
            // Sends one command at a time, so the replies to one send are not read by another; the
            // lock is reentrant, so OpenVisca can take it again from this thread without blocking.
            lock (viscaLock)
            {
                // null means the link is closed or has failed; false means the camera answered
                // with an error.
                bool? result = SendViscaOnce(command);
                //A reboot or a new VISCA port closes the link: open it again at the camera's ptzport and send once more
                if (result == null && currentCamera != null)
                {
                    // The ptzport is read again from the camera, because the former one may no
                    // longer hold.
                    var netInfo = GetCameraNetMsg(currentCamera);
                    if (netInfo != null && OpenVisca(currentCamera, netInfo))
                    {
                        result = SendViscaOnce(command);
                    }
                }
                // A second null, or a failed reopen, ends as false.
                return result == true;
            }
        }

        /// <summary>
        /// The camera's answer to one send, under viscaLock: null where the link is closed or gives no reply
        /// </summary>
        bool? SendViscaOnce(byte[] command)
        {
            try
            {
                // The link is not yet opened or has been closed by the peer, so the caller can
                // reopen it and retry.
                if (viscaClient == null || !viscaClient.Connected)
                {
                    return null;
                }
                var stream = viscaClient.GetStream();
                //Drop the replies that came late for an earlier command
                while (viscaClient.Available > 0)
                {
                    stream.ReadByte();
                }
                stream.Write(command, 0, command.Length);

                bool isAcknowledged = false;
                // Each pass reads one reply up to its 0xFF end byte; after an acknowledge, the
                // loop reads on for the next reply.
                while (true)
                {
                    List<byte> reply = new List<byte>();
                    int value;
                    try
                    {
                        // With the 1 s ReceiveTimeout set in OpenVisca, a silent camera makes
                        // ReadByte throw IOException, and a closed stream returns -1; both cases
                        // become -1.
                        while ((value = stream.ReadByte()) >= 0 && value != 0xFF)
                        {
                            reply.Add((byte)value);
                        }
                    }
                    catch (IOException)
                    {
                        value = -1;
                    }
                    if (value < 0)
                    {
                        // Silence after an acknowledge still counts as success; silence with no
                        // reply at all gives null, so SendViscaCommand may reopen the link.
                        return isAcknowledged ? true : null;
                    }
                    // A reply too short to hold a second byte is treated as an error.
                    if (reply.Count < 2)
                    {
                        return false;
                    }
                    // Only the upper four bits of the second byte decide: a second byte of 0x41
                    // masks to 0x40 and the loop reads on, 0x51 masks to 0x50 and returns true,
                    // and any other value returns false.
                    switch (reply[1] & 0xF0)
                    {
                        case 0x40:
                            isAcknowledged = true;
                            break;
                        case 0x50:
                            return true;
                        default:
                            return false;
                    }
                }
            }
            catch (Exception)
            {
                // Any other failure counts as a closed link, so the caller reopens it and retries.
                return null;
            }
        }

        bool OpenVisca(CameraInfo camera, CameraNetInfo netInfo)
        {
            var client = new TcpClient();
            try
            {
                // Waits at most 3 s for the connect; a failure inside ConnectAsync comes out of
                // Wait as an exception and lands in the catch.
                if (!client.ConnectAsync(camera.CameraAddress, netInfo.ptzport).Wait(3000))
                {
                    client.Dispose();
                    return false;
                }
                // These 1 s timeouts bound each ReadByte and Write in SendViscaOnce.
                client.ReceiveTimeout = 1000;
                client.SendTimeout = 1000;
                // The new client replaces the former one only after it has connected, so a failed
                // open leaves the former link in place.
                lock (viscaLock)
                {
                    viscaClient?.Dispose();
                    viscaClient = client;
                }
                return true;
            }
            catch (Exception)
            {
                client.Dispose();
                return false;
            }
        }

        void CloseVisca()
        {
            lock (viscaLock)
            {
                viscaClient?.Dispose();
                viscaClient = null;
            }
        }

        #endregion

        #region CGI

        public bool Reboot()
        {
            if (currentCamera == null)
            {
                return false;
            }
            // Any non-empty answer counts as success.
            return !string.IsNullOrEmpty(SendCgi(currentCamera, "post_reboot"));
        }

        /// <summary>
        /// The network conf of the camera at the address, read with the connected camera's web user; null on failure
        /// </summary>
        public CameraNetInfo GetCurrentCameraNetMsg(string cameraAddress, int cameraPort)
        {
            if (currentCamera == null)
            {
                return null;
            }
            // A temporary CameraInfo with the connected camera's web user lets another address be
            // queried without changing currentCamera.
            return GetCameraNetMsg(new CameraInfo { CameraAddress = cameraAddress, CameraPort = cameraPort, WebUIUid = currentCamera.WebUIUid, WebUIPwd = currentCamera.WebUIPwd });
        }

        /// <summary>
        /// The first and second stream of the connected camera; null on failure
        /// </summary>
        public CameraRTSPSettingInfo GetCurrentCameraRTSPSettingMsg()
        {
            var videoConf = currentCamera == null ? null : GetCameraConf(currentCamera, "get_video_conf", out _);
            if (videoConf == null)
            {
                return null;
            }
            // Missing keys give null properties rather than a failure.
            return new CameraRTSPSettingInfo
            {
                FirstStream_Protocol = videoConf.GetValueOrDefault("stream1_codec"),
                FirstStream_Resolution = videoConf.GetValueOrDefault("stream1_resolution"),
                FirstStream_FPS = videoConf.GetValueOrDefault("stream1_fps"),
                FirstStream_BitRate = videoConf.GetValueOrDefault("stream1_bitrate"),
                SecondStream_Protocol = videoConf.GetValueOrDefault("stream2_codec"),
                SecondStream_Resolution = videoConf.GetValueOrDefault("stream2_resolution"),
                SecondStream_FPS = videoConf.GetValueOrDefault("stream2_fps"),
                SecondStream_BitRate = videoConf.GetValueOrDefault("stream2_bitrate"),
            };
        }

        /// <summary>
        /// The device conf of the connected camera (model, versions, device and client id); null on failure
        /// </summary>
        public Dictionary<string, string> GetCurrentCameraDeviceMsg()
        {
            return currentCamera == null ? null : GetCameraConf(currentCamera, "get_device_conf", out _);
        }

        /// <summary>
        /// The image values of the connected camera; null on failure
        /// </summary>
        public CameraImageInfo GetCurrentCameraImageMsg()
        {
            var imageConf = currentCamera == null ? null : GetCameraConf(currentCamera, "get_image_conf", out _);
            try
            {
                // The dictionary's string values are converted to the int properties of
                // CameraImageInfo; a value that is not a number throws, and the method returns
                // null.
                return imageConf == null ? null : JObject.FromObject(imageConf).ToObject<CameraImageInfo>();
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool SetImageValue(ImageSettingType settingType, int value)
        {
            if (currentCamera == null)
            {
                return false;
            }
            //The keys of the camera's CGI
            string mode = settingType == ImageSettingType.Brightness ? "bright" : settingType.ToString().ToLower();
            // Setting Contrast to 8 sends post_image_value&contrast&8.
            string response = SendCgi(currentCamera, $"post_image_value&{mode}&{value}");
            // A failed request gives an empty string, which does not contain success, so the
            // method returns false.
            return response.ToLower().Contains("success");
        }

        CameraNetInfo GetCameraNetMsg(CameraInfo camera)
        {
            var netConf = GetCameraConf(camera, "get_network_conf", out string netInfoString);
            if (netConf == null)
            {
                return null;
            }
            try
            {
                // String values become the int properties of CameraNetInfo; a value that is not a
                // number throws, and the method returns null.
                var netInfo = JObject.FromObject(netConf).ToObject<CameraNetInfo>();
                netInfo.NetInfoString = netInfoString;
                return netInfo;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The key="value" lines of a CGI answer; null where the camera does not answer
        /// </summary>
        static Dictionary<string, string> GetCameraConf(CameraInfo camera, string command, out string answer)
        {
            answer = SendCgi(camera, command);
            if (string.IsNullOrEmpty(answer))
            {
                return null;
            }
            var conf = new Dictionary<string, string>();
            // Each key="value" pair anywhere in the answer becomes an entry, so ptzport="1" gives
            // ptzport → 1; a repeated key keeps its last value, and text with no pairs gives an
            // empty dictionary.
            foreach (Match match in Regex.Matches(answer, "(\\w+)=\"([^\"]*)\""))
            {
                conf[match.Groups[1].Value] = match.Groups[2].Value;
            }
            return conf;
        }

        /// <summary>
        /// The camera's answer to the CGI command, with its web user; an empty string on failure
        /// </summary>
        static string SendCgi(CameraInfo camera, string command)
        {
            return Http4AuthHelper.TOPGet($"http://{camera.CameraAddress}:{camera.CameraPort}/cgi-bin/param.cgi?{command}", Encoding.UTF8, camera.WebUIUid, camera.WebUIPwd);
        }

        #endregion
    }
}
