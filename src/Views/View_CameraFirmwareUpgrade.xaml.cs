/*
 * Drives a camera firmware upgrade from a MAUI view: reads the connected camera's model and
 * SOC/ARM versions over TCP port 5555, asks a server whether newer firmware exists, then
 * downloads, MD5-checks and pushes the image to the camera. A version load must succeed before the
 * online check is allowed, and the online check must supply fileMD5 before an upgrade can start.
 * The download and the camera protocol run on a thread-pool thread, so every UI change goes
 * through the Dispatcher. Shared state lives in App (connection flag, selected camera and its
 * version info) plus this view's fields.
 */
using Microsoft.Maui.Storage;
using Newtonsoft.Json;
using System.Net.Sockets;
using System.Net;
using System.Security.Cryptography;
using quavoza.top0CameraTool.Models.Camera;
using quavoza.top0CameraTool.Models.Universal;
using quavoza.top0CameraTool.TOP0CommonTools;
using System.Text.RegularExpressions;

namespace quavoza.top0CameraTool.Views
{
    public partial class View_CameraFirmwareUpgrade : ContentView
    {
        //固件文件路径
        string firmwareFilePath = string.Empty;

        /// <summary>
        /// Expected MD5 of the online firmware, taken from the server reply; btn_Upgrade_Clicked
        /// refuses to run while it is empty, and the downloaded file must match it
        /// case-insensitively.
        /// </summary>
        string fileMD5 = string.Empty;
        /// <summary>
        /// True when the online SOC and ARM versions both equal the camera's current ones, so the
        /// confirmation text warns about flashing the same version.
        /// </summary>
        bool isSameVersion;
        /// <summary>
        /// Online versions normalised to start with 'v', used for the comparison that sets
        /// isSameVersion and shown in the confirmation dialog.
        /// </summary>
        string onlineSOCVersion = string.Empty;
        string onlineARMVersion = string.Empty;

        public View_CameraFirmwareUpgrade()
        {
            InitializeComponent();
            // Init runs again on every "CameraChange" notification, so switching or losing the
            // camera resets the page and reloads versions.
            TOP0CameraToolMessage.RegisterNotifyEvent(Init, "CameraChange");
            Init();
        }


        /// <summary>
        /// 将固件UI重置成初始状态
        /// </summary>
        private void InitUIToDefault()
        {
            // A gray, disabled Upgrade button marks it unavailable; btn_GetOnlineFirmware is only
            // re-enabled once a version load succeeds.
            btn_GetCameraVersion.IsEnabled = false;
            btn_GetOnlineFirmware.IsEnabled = false;
            btn_Upgrade.IsEnabled = false;
            btn_Upgrade.BackgroundColor = Colors.Gray;
            txt_CameraUpgradeState.Text = "The upgrade file has not been loaded yet...";

            // Clearing fileMD5 makes btn_Upgrade_Clicked refuse to start until an online check is
            // done again.
            firmwareFilePath = "";
            fileMD5 = string.Empty;
            txt_CameraIP.Text = string.Empty;
            txt_CameraName.Text = string.Empty;
            txt_CameraSOCVersion.Text = string.Empty;
            txt_CameraARMVersion.Text = string.Empty;
            progressBar_Upgrade.Progress = 0;
        }


        /// <summary>
        /// Resets the UI when no camera is connected, and queries versions only when the Upgrade
        /// page is the one shown.
        /// </summary>
        private void Init()
        {
            //没连接Camera UI重置成初始状态
            if (App.isConnect == false || App.currentSelectCamera == null)
            {
                // There is no return here; a disconnected call still goes on, and
                // LoadCameraVersionInfo then returns early on the same condition.
                InitUIToDefault();
            }
            //切页检测
            if (App.currentShowEnum != App.ShowPageEnum.Upgrade)
            {
                // Avoids opening a TCP connection to the camera while another page is visible.
                return;
            }
            //获取版本信息
            this.Dispatcher.Dispatch(() =>
            {
                // Dispatching puts the socket query and the control updates on the UI thread even
                // when the notification arrives from another thread.
                LoadCameraVersionInfo();
            });
        }


        /// <summary>
        /// 获取版本信息
        /// </summary>
        private void LoadCameraVersionInfo()
        {
            // Without a selected camera there is nothing to query, and the current screen is left
            // untouched.
            if (App.currentSelectCamera == null || App.isConnect == false)
            {
                return;
            }
            try
            {
                // Same reset as InitUIToDefault, so values from an earlier camera never stay on
                // screen while the new query runs or if it fails.
                btn_GetCameraVersion.IsEnabled = false;
                btn_GetOnlineFirmware.IsEnabled = false;
                btn_Upgrade.IsEnabled = false;
                btn_Upgrade.BackgroundColor = Colors.Gray;
                txt_CameraUpgradeState.Text = "The upgrade file has not been loaded yet...";

                firmwareFilePath = "";
                fileMD5 = string.Empty;
                txt_CameraIP.Text = string.Empty;
                txt_CameraName.Text = string.Empty;
                txt_CameraSOCVersion.Text = string.Empty;
                txt_CameraARMVersion.Text = string.Empty;
                progressBar_Upgrade.Progress = 0;

                //提前检测
                if (App.isConnect == false || App.currentSelectCamera == null)
                {
                    TOP0CameraToolMessage.ShowAlert("Please select the camera first", "quavoza Camera Tool", "OK", "ShowAlert");
                    return;
                }
                // One 4096-byte buffer holds the single reply read below.
                byte[] databuf = new byte[4096];
                using TcpClient yunxiaTcpClient = new TcpClient();
                // IPAddress.Parse throws on anything that is not a literal IP, and Connect throws
                // if the camera is unreachable; both land in the catch that shows the network
                // alert.
                yunxiaTcpClient.Connect(new IPEndPoint(IPAddress.Parse(App.currentSelectCamera.CameraAddress), 5555));//指定服务器的IP及端口
                // With the three-second timeouts, a silent camera makes Receive throw instead of
                // blocking the UI thread indefinitely.
                yunxiaTcpClient.ReceiveTimeout = 3000;
                yunxiaTcpClient.SendTimeout = 3000;
                // Version query packet: command 'Q' with ack 10 and model 1; the camera answers
                // with a CameraUpgradePackage whose filename field carries the version text.
                var pack = new CameraUpgradePackage()
                {
                    cmd = 'Q',
                    ack = 10,
                    model = 1,
                };

                yunxiaTcpClient.Client.Send(ByteHelper.StructToBytes(pack));
                // A zero-length read (connection closed) skips the success path with no alert,
                // leaving the fields blank and only Get Camera Version enabled.
                if (yunxiaTcpClient.Client.Receive(databuf) > 0)
                {

                    var result = ByteHelper.BytesToStruct(databuf, typeof(CameraUpgradePackage));
                    if (result != null)
                    {
                        var res = (CameraUpgradePackage)result;
                        // Replies without the "MODEL" marker are ignored silently, the same as a
                        // failed decode.
                        if (res.filename.Contains("MODEL"))
                        {
                            // "(.+)" stops at a newline, so each value runs to the end of its own
                            // line: for "MODEL:A1\r\nSOC:v1.2\r\nARM:v3.4" the model is "A1" after
                            // Trim removes the "\r". A missing key gives an empty string, because
                            // the failed match's group value is empty.
                            Regex regM = new Regex(@"MODEL:(.+)");
                            var model = regM.Match(res.filename).Groups[1].Value.Trim();

                            Regex regS = new Regex(@"SOC:(.+)");
                            var soc = regS.Match(res.filename).Groups[1].Value.Trim();

                            Regex regA = new Regex(@"ARM:(.+)");
                            var arm = regA.Match(res.filename).Groups[1].Value.Trim();

                            // Stored on the shared App camera object; btn_GetOnlineFirmware,
                            // CameraUpgrade and the confirmation text all read these values later.
                            App.currentSelectCamera.CameraVersionInfo = new CameraVersionInfo()
                            {
                                CameraModel = model,
                                CameraARMVersion = arm,
                                CameraSOCVersion = soc,
                            };
                            txt_CameraIP.Text = App.currentSelectCamera.CameraAddress;
                            txt_CameraName.Text = App.currentSelectCamera.CameraName;
                            txt_CameraSOCVersion.Text = App.currentSelectCamera.CameraVersionInfo.CameraSOCVersion;
                            txt_CameraARMVersion.Text = App.currentSelectCamera.CameraVersionInfo.CameraARMVersion;
                            // Enabled only here, so the online check always has a model and a
                            // filled IP field to work with.
                            btn_GetOnlineFirmware.IsEnabled = true;
                            AppendLog("Camera version information loaded successfully.");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any socket, parse or decode failure disables further steps until a later version
                // load succeeds.
                btn_GetOnlineFirmware.IsEnabled = false;
                btn_Upgrade.IsEnabled = false;
                btn_Upgrade.BackgroundColor = Colors.Gray;
                AppendLog("Failed to get the camera version information, please check the network and try again..");
                TOP0CameraToolMessage.ShowAlert("Failed to get the camera version information, please check the network and try again..\r\n\r\nIf you have just completed the upgrade, please be patient for several reboots of the camera", "Failed to get the camera version information!", "OK", "ShowAlert");
            }
            finally
            {
                // Runs on success and failure alike, so the user can always retry the version
                // query.
                btn_GetCameraVersion.IsEnabled = true;
            }
        }



        /// <summary>
        /// 获取固件文件的md5码
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        string GetMD5HashFromFile(string fileName)
        {
            try
            {
                // FileMode.Open throws if the file is missing, which the catch turns into an empty
                // result.
                FileStream file = new FileStream(fileName, FileMode.Open);
                var md5 = MD5.Create();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();

                var sb = new System.Text.StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    // "x2" gives two lowercase hex digits per byte, so the 16-byte MD5 becomes a
                    // 32-character string.
                    sb.Append(retVal[i].ToString("x2"));
                }
                // Already lowercase from "x2"; callers compare with ignore-case anyway.
                return sb.ToString().ToLower();
            }
            catch (Exception)
            {
                // An empty hash never equals the non-empty fileMD5 required before an upgrade, so
                // an unreadable file is treated as a verification failure.
                return string.Empty;
            }
        }

        /// <summary>
        /// 升级失败
        /// </summary>
        /// <param name="reason"></param>
        void UpgradeFailure(string reason)
        {
            // Called from the worker thread during CameraUpgrade; AppendLog and the control
            // updates are dispatched, while the alert is raised directly through
            // TOP0CameraToolMessage.
            AppendLog(reason);
            this.Dispatcher.Dispatch(() =>
            {
                // Re-enables only Get Camera Version, so the user must reload versions and check
                // online again before another try.
                this.btn_GetCameraVersion.IsEnabled = true;
                progressBar_Upgrade.Progress = 0;
            });
            TOP0CameraToolMessage.ShowAlert(reason, "quavoza Camera Tool", "OK", "ShowAlert");
        }

        /// <summary>
        /// 相机升级
        /// </summary>
        /// <param name="firmwareStream"></param>
        /// <param name="firmwareMD5"></param>
        void CameraUpgrade(Stream firmwareStream, string firmwareMD5)
        {
            // Disabled first so the upgrade cannot be started twice while this method is still
            // running on the worker thread.
            this.Dispatcher.Dispatch(() =>
            {
                btn_Upgrade.IsEnabled = false;
                btn_Upgrade.BackgroundColor = Colors.Gray;
            });
            // databuf holds firmware chunks of up to 4096 bytes; rebuf receives camera replies and
            // is replaced before each read.
            byte[] databuf = new byte[4096];
            byte[] rebuf = new byte[4096];
            using TcpClient yunxiaTcpClient = new TcpClient();
            // The short timeouts apply only to the connect and compatibility query; they are
            // raised before the transfer.
            yunxiaTcpClient.ReceiveTimeout = 5000;
            yunxiaTcpClient.SendTimeout = 5000;
            CameraUpgradePackage res;
            var relen = 0;
            //连接Camera
            try
            {
                // The method exits through UpgradeFailure if it cannot connect or if the first
                // query gets no reply within the timeout.
                yunxiaTcpClient.Connect(new IPEndPoint(IPAddress.Parse(App.currentSelectCamera.CameraAddress), 5555));//指定服务器的IP及端口
                // Compatibility query: 'Q' with ack 9, whose reply filename must name the camera
                // model read earlier.
                var pack = new CameraUpgradePackage()
                {
                    cmd = 'Q',
                    ack = 9,
                };
                yunxiaTcpClient.Client.Send(ByteHelper.StructToBytes(pack));
                relen = yunxiaTcpClient.Client.Receive(rebuf);
            }
            catch (Exception)
            {
                UpgradeFailure("Upgrade failed, can't connect to camera, please try again.");
                return;
            }
            //查询返回数据
            if (relen > 0)
            {
                var result = ByteHelper.BytesToStruct(rebuf, typeof(CameraUpgradePackage));
                if (result != null)
                {
                    res = (CameraUpgradePackage)result;
                    // The reply's filename must contain the model stored by LoadCameraVersionInfo;
                    // otherwise the firmware is refused before any data is sent.
                    if (res.filename.Contains(App.currentSelectCamera.CameraVersionInfo.CameraModel) == false)
                    {
                        UpgradeFailure("Firmware not compatible. Please check the firmware file.");
                        return;
                    }
                }
                else
                {
                    UpgradeFailure("Upgrade failed, please try again.");
                    return;
                }
            }
            else
            {
                UpgradeFailure("Upgrade failed, please try again.");
                return;
            }
            AppendLog("Compatibility check passed...");
            AppendLog("Start upgrade request...");
            this.Dispatcher.Dispatch(() =>
            {
                progressBar_Upgrade.Progress = 0.3;
            });
            //开始升级
            yunxiaTcpClient.SendTimeout = 60000;
            // Sixty-second timeouts, because each Receive from here on waits while the camera
            // stores, verifies or installs the image.
            yunxiaTcpClient.ReceiveTimeout = 60000;
            //发送请求包
            try
            {
                // Upgrade request 'U' announcing the size and MD5 of the image; Convert.ToInt32
                // throws for a stream longer than int.MaxValue, and that is reported through the
                // catch as a failed upgrade.
                var pack = new CameraUpgradePackage()
                {
                    cmd = 'U',
                    model = 4,
                    ack = 9,
                    filename = "top0firmware.img",
                    filesize = Convert.ToInt32(firmwareStream.Length),
                    buf = firmwareMD5,
                };
                yunxiaTcpClient.Client.Send(ByteHelper.StructToBytes(pack));
                rebuf = new byte[4096];
                relen = yunxiaTcpClient.Client.Receive(rebuf);
            }
            catch (Exception)
            {
                UpgradeFailure("Upgrade failed, please try again.");
                return;
            }
            //检测是否准备好升级包包
            if (relen > 0)
            {
                var result = ByteHelper.BytesToStruct(rebuf, typeof(CameraUpgradePackage));
                if (result == null)
                {
                    UpgradeFailure("Upgrade failed, please try again.");
                    return;
                }
                res = (CameraUpgradePackage)result;
            }
            else
            {
                UpgradeFailure("Upgrade failed, please try again.");
                return;
            }
            // ack 0 means the camera is ready to receive, ack 1 means it lacks memory; any other
            // value aborts.
            switch (res.ack)
            {
                case 0:
                    AppendLog("Starts firmware transfer...");
                    this.Dispatcher.Dispatch(() =>
                    {
                        progressBar_Upgrade.Progress = 0.4;
                    });
                    break;
                case 1:
                    UpgradeFailure("Upgrade failed.Camera out of memory, please try again.");
                    return;
                default:
                    UpgradeFailure("Upgrade failed, please try again.");
                    return;
            }
            //传输固件
            try
            {
                // Streams the whole file before reading any reply; the camera is expected to take
                // exactly the announced filesize.
                int reslen = 0;
                do
                {
                    reslen = firmwareStream.Read(databuf, 0, databuf.Length);
                    if (reslen > 0)
                    {
                        // Only reslen bytes go out, so a short final chunk is sent without
                        // padding: a 10000-byte file goes as 4096, 4096 and 1808 bytes.
                        yunxiaTcpClient.Client.Send(databuf, reslen, SocketFlags.None);
                    }
                } while (reslen > 0);
                // First reply after the transfer; a timeout here is caught and reported as a
                // failed upgrade.
                rebuf = new byte[4096];
                relen = yunxiaTcpClient.Client.Receive(rebuf);
            }
            catch (Exception)
            {
                UpgradeFailure("Upgrade failed, please try again.");
                return;
            }

            //升级包传输完成检测
            int ackcc = 0;
            // ack 0 means "still working", so the loop keeps reading until a non-zero ack arrives;
            // 3 is the only value accepted as transfer complete.
            while (ackcc == 0)
            {
                if (relen > 0)
                {
                    var result = ByteHelper.BytesToStruct(rebuf, typeof(CameraUpgradePackage));
                    if (result == null)
                    {
                        UpgradeFailure("Upgrade failed, please try again.");
                        return;
                    }
                    res = (CameraUpgradePackage)result;
                    ackcc = res.ack;
                    if (res.ack == 0)
                    {
                        rebuf = new byte[4096];
                        // This Receive is outside any try, so a timeout throws out of
                        // CameraUpgrade to the caller's catch, which logs a generic error and
                        // re-enables the buttons.
                        relen = yunxiaTcpClient.Client.Receive(rebuf);
                    }
                }
                else
                {
                    UpgradeFailure("Upgrade failed, please try again.");
                    return;
                }
            }

            // res holds the last decoded reply, whose non-zero ack ended the loop above.
            if (res.ack == 3)
            {
                AppendLog("Firmware transfer complete...");
                AppendLog("Start firmware transfer verify...");
            }
            else
            {
                UpgradeFailure("Upgrade failed, please try again.");
                return;
            }
            try
            {//等待相机应答传输结果
                rebuf = new byte[4096];
                // Waits up to sixty seconds for the camera's verdict on the received image.
                relen = yunxiaTcpClient.Client.Receive(rebuf);
            }
            catch (Exception)
            {
                UpgradeFailure("Upgrade failed, please try again.");
                return;
            }
            //检测包是否完整
            ackcc = 0;
            // Same wait-on-zero pattern: 5 means verification passed, 6 means it failed, and
            // anything else aborts.
            while (ackcc == 0)
            {
                if (relen > 0)
                {
                    var result = ByteHelper.BytesToStruct(rebuf, typeof(CameraUpgradePackage));
                    if (result == null)
                    {
                        UpgradeFailure("Upgrade failed, please try again.");
                        return;
                    }
                    res = (CameraUpgradePackage)result;
                    ackcc = res.ack;
                    if (res.ack == 0)
                    {
                        rebuf = new byte[4096];
                        relen = yunxiaTcpClient.Client.Receive(rebuf);
                    }
                }
                else
                {
                    UpgradeFailure("Upgrade failed, please try again.");
                    return;
                }
            }
            // Only ack 5 continues to the install phase.
            switch (res.ack)
            {
                case 5:
                    AppendLog("Passed firmware transfer verify...");
                    AppendLog("Camera upgrading. . .");
                    Dispatcher.Dispatch(() =>
                    {
                        progressBar_Upgrade.Progress = 0.75;
                    });
                    break;
                case 6:
                    UpgradeFailure("Upgrade failed. " + "Firmware transfer verify failed, please try again.");
                    return;
                default:
                    UpgradeFailure("Upgrade failed, please try again.");
                    return;
            }
            //查询升级状态
            //Ends when the camera has not answered for ten minutes
            DateTime lastAnswerTime = DateTime.Now;
            // Each reply resets the ten-minute clock, so the loop ends only after ten minutes of
            // silence, not ten minutes in total.
            while (DateTime.Now - lastAnswerTime < TimeSpan.FromMinutes(10))
            {
                try
                {
                    // The camera can drop the connection while installing or rebooting, so the
                    // client reconnects before each read; a failed connect throws and is handled
                    // by the sleep in the catch.
                    if (yunxiaTcpClient.Connected == false)
                    {
                        yunxiaTcpClient.Connect(new IPEndPoint(IPAddress.Parse(App.currentSelectCamera.CameraAddress), 5555));//指定服务器的IP及端口
                    }
                    rebuf = new byte[4096];
                    // Blocks up to the sixty-second receive timeout; a timeout throws and counts
                    // as silence rather than failure.
                    relen = yunxiaTcpClient.Client.Receive(rebuf);
                    if (relen > 0)
                    {
                        // Only non-empty reads count as an answer, even when the bytes do not
                        // decode.
                        lastAnswerTime = DateTime.Now;
                        var result = ByteHelper.BytesToStruct(rebuf, typeof(CameraUpgradePackage));
                        if (result == null)
                        {
                            // Undecodable replies are skipped; the clock was already reset by the
                            // read above.
                            continue;
                        }
                        res = (CameraUpgradePackage)result;
                        switch (res.ack)
                        {
                            // 0 and 5 both mean the install is still in progress; only 7 ends with
                            // success and 8 or an unknown code with failure.
                            case 0:
                                continue;
                            case 7://升级成功
                                AppendLog("Firmware upgrade successful! ! !" + "\r\n\r\n" +
                                    "Next, camera may reboot several times, please do not disconnect the camera power, and please wait patiently.");
                                Dispatcher.Dispatch(() =>
                                {
                                    progressBar_Upgrade.Progress = 1;
                                    btn_GetOnlineFirmware.IsEnabled = false;
                                    btn_Upgrade.IsEnabled = false;
                                    btn_Upgrade.BackgroundColor = Colors.Gray;
                                    btn_GetCameraVersion.IsEnabled = true;
                                });
                                TOP0CameraToolMessage.ShowAlert("Firmware upgrade successful! ! !" + "\r\n\r\n" +
                                    "Next, camera may reboot several times, please do not disconnect the camera power, and please wait patiently.",
                                    "quavoza Camera Tool", "OK", "ShowAlert");

                                //The firmware file is written over below: close it first
                                firmwareStream.Dispose();
                                // Same path the download wrote to; the stream was disposed first
                                // because StreamWriter opens the path for writing.
                                string filePath = Path.Combine(FileSystem.Current.AppDataDirectory, "TOP0Data.quavoza");
                                if (File.Exists(filePath) == false)
                                {
                                    File.Create(filePath).Dispose();
                                }
                                using (StreamWriter writer = new StreamWriter(filePath))
                                {
                                    string data = "quavoza.example";
                                    writer.Write(data);
                                    writer.Flush();
                                }
                                // Leaves the connection through the using disposal; the buttons
                                // set above stay as they are until versions are loaded again.
                                return;
                            case 5://升级中
                                continue;
                            case 8://出错了
                                UpgradeFailure("Upgrade failed, please try again.");
                                return;
                            default:
                                UpgradeFailure("Upgrade failed, please try again.");
                                return;
                        }

                    }
                    else
                    {
                        // A zero-length read means the peer closed the connection; the pause keeps
                        // the loop from spinning before the reconnect check.
                        System.Threading.Thread.Sleep(3000);
                    }
                }
                catch (Exception)
                {
                    // Timeouts and connect errors only pause here; the loop continues until the
                    // ten-minute silence limit.
                    System.Threading.Thread.Sleep(3000);
                }

            }
            // Reached only after ten minutes without any reply during the install phase.
            UpgradeFailure("The camera stopped answering during the upgrade. Please wait for the camera to reboot, then check its version.");
        }


        void AppendLog(string log)
        {
            // Safe to call from any thread, because the text is changed only inside the dispatched
            // lambda.
            this.Dispatcher.Dispatch(() =>
            {
                // Newest entries go on top: the timestamp is taken when the UI thread runs the
                // lambda, giving for example "14:03:22:Start upgrade request..." followed by a
                // blank line and then the older log.
                string newLog = DateTime.Now.ToString("HH:mm:ss") + ":" + log + "\r\n\r\n" + txt_Log.Text;
                txt_Log.Text = newLog;
            });
        }






        private void btn_GetCameraVersion_Clicked(object sender, EventArgs e)
        {
            // Manual retry of the same query that Init runs on camera change.
            LoadCameraVersionInfo();
        }

        private void btn_GetOnlineFirmware_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Clears every result of an earlier online check, so a failed check always leaves
                // Upgrade disabled.
                isSameVersion = false;
                onlineSOCVersion = string.Empty;
                onlineARMVersion = string.Empty;
                progressBar_Upgrade.Progress = 0;
                fileMD5 = string.Empty;
                txt_CameraUpgradeState.Text = "The upgrade file has not been loaded yet...";
                btn_Upgrade.IsEnabled = false;
                btn_Upgrade.BackgroundColor = Colors.Gray;
                // txt_CameraIP is filled only by a successful version load, so an empty field
                // means no valid version data yet.
                if (App.currentSelectCamera == null || string.IsNullOrEmpty(App.currentSelectCamera.CameraVersionInfo.CameraModel) || string.IsNullOrEmpty(txt_CameraIP.Text))
                {
                    AppendLog("Please connect the camera before proceeding.");
                    TOP0CameraToolMessage.ShowAlert("Please connect the camera before proceeding.", "quavoza Camera Tool", "OK", "ShowAlert");
                    return;
                }
                // Returns JSON text describing the server's firmware for this model and versions;
                // an empty reply counts as not found.
                var firmwareMsgInfo = TOP0ServerHelper.GetFirmwareMsg(App.currentSelectCamera.CameraVersionInfo.CameraModel,
                    App.currentSelectCamera.CameraVersionInfo.CameraSOCVersion, App.currentSelectCamera.CameraVersionInfo.CameraARMVersion);
                if (string.IsNullOrEmpty(firmwareMsgInfo))
                {
                    AppendLog("Unable to find the firmware online, please try again.");
                    TOP0CameraToolMessage.ShowAlert("Unable to find the firmware online, please try again.", "quavoza Camera Tool", "OK", "ShowAlert");
                    return;
                }
                // A reply without an md5 is treated as "no firmware available", not as an error.
                var firmwareMsg = JsonConvert.DeserializeObject<TOP0FirmwareMsg>(firmwareMsgInfo);
                if (firmwareMsg == null || string.IsNullOrEmpty(firmwareMsg.md5))
                {
                    txt_CameraUpgradeState.Text = "No new firmware(online) found: \r\nSOC version:" + App.currentSelectCamera.CameraVersionInfo.CameraSOCVersion + " , " +
                    "ARM version:" + App.currentSelectCamera.CameraVersionInfo.CameraARMVersion;

                    AppendLog("No new firmware(online) found: \r\nSOC version:" + App.currentSelectCamera.CameraVersionInfo.CameraSOCVersion + " , " +
                        "ARM version:" + App.currentSelectCamera.CameraVersionInfo.CameraARMVersion);
                    btn_Upgrade.IsEnabled = false;
                    btn_Upgrade.BackgroundColor = Colors.Gray;
                    return;
                }
                // Guards against the server answering for a different model; the comparison
                // ignores case and the trailing spaces of the camera's model.
                if (string.Compare(firmwareMsg.model, App.currentSelectCamera.CameraVersionInfo.CameraModel.Trim(), true) != 0)
                {
                    AppendLog("Unable to find the firmware online.");
                    TOP0CameraToolMessage.ShowAlert("Unable to find the firmware online.", "quavoza Camera Tool", "OK", "ShowAlert");
                    return;
                }
                // Stored before the hasNewVersion check, so fileMD5 is set even when Upgrade stays
                // disabled.
                fileMD5 = firmwareMsg.md5;
                if (firmwareMsg.hasNewVersion == true)//固件有新版本
                {
                    txt_CameraUpgradeState.Text = "Have Firmware(online): \r\nSOC version:" + firmwareMsg.socVersion + " , " +
                    "ARM version:" + firmwareMsg.armVersion;
                    btn_Upgrade.IsEnabled = true;
                    btn_Upgrade.BackgroundColor = Color.FromArgb("FFBF40");
                    // Adds a leading 'v' when missing so the form matches the camera's: "1.2.3"
                    // becomes "v1.2.3" and "v1.2.3" stays as is. An empty version string throws
                    // here and is reported through the catch as "unable to find".
                    onlineSOCVersion = firmwareMsg.socVersion[0] == 'v' ? firmwareMsg.socVersion : ("v" + firmwareMsg.socVersion);
                    onlineARMVersion = firmwareMsg.armVersion[0] == 'v' ? firmwareMsg.armVersion : ("v" + firmwareMsg.armVersion);
                    // Both parts must match, ignoring case, to count as the same version; one
                    // differing part keeps isSameVersion false.
                    if (string.Compare(onlineSOCVersion, App.currentSelectCamera.CameraVersionInfo.CameraSOCVersion, true) == 0 &&
                        string.Compare(onlineARMVersion, App.currentSelectCamera.CameraVersionInfo.CameraARMVersion, true) == 0)
                    {
                        isSameVersion = true;
                    }
                    AppendLog("Have Firmware(online): \r\nSOC version:" + firmwareMsg.socVersion + " , " +
                        "ARM version:" + firmwareMsg.armVersion);
                }
                else//固件没有新版本
                {
                    // The server reports nothing newer, so Upgrade stays disabled even though
                    // fileMD5 is set.
                    txt_CameraUpgradeState.Text = "No new firmware(online): \r\nSOC version:" + App.currentSelectCamera.CameraVersionInfo.CameraSOCVersion + " , " +
                    "ARM version:" + App.currentSelectCamera.CameraVersionInfo.CameraARMVersion;
                    btn_Upgrade.IsEnabled = false;
                    btn_Upgrade.BackgroundColor = Colors.Gray;
                    AppendLog("No new firmware(online): \r\nSOC version:" + App.currentSelectCamera.CameraVersionInfo.CameraSOCVersion + " , " +
                        "ARM version:" + App.currentSelectCamera.CameraVersionInfo.CameraARMVersion);
                }
            }
            catch (Exception)
            {
                // Covers network errors, bad JSON and null version info alike.
                AppendLog("Unable to find the firmware online, please try again.");
                TOP0CameraToolMessage.ShowAlert("Unable to find the firmware online, please try again.", "quavoza Camera Tool", "OK", "ShowAlert");
            }
        }

        private void btn_Upgrade_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The bar is reset before the checks so a failed earlier run does not show stale
                // progress.
                progressBar_Upgrade.Progress = 0;
                // fileMD5 is set only by a successful online check, so this blocks upgrading
                // before one has been done.
                if (string.IsNullOrEmpty(fileMD5))
                {
                    AppendLog("Please load the firmware before upgrading.");
                    TOP0CameraToolMessage.ShowAlert("Please load the firmware before upgrading.", "quavoza Camera Tool", "OK", "ShowAlert");
                    return;
                }
                string msg = "";
                // Both texts show current -> online versions; only the warning wording differs.
                if (isSameVersion)
                {
                    msg = $"The current version of the camera is already the latest version, are you sure to flash the same version of the firmware?\r\n\r\n" +
                    $"SOC Version: {App.currentSelectCamera.CameraVersionInfo.CameraSOCVersion} -> {onlineSOCVersion}\r\n" +
                    $"ARM Version: {App.currentSelectCamera.CameraVersionInfo.CameraARMVersion} -> {onlineARMVersion}";
                }
                else
                {
                    msg = $"Are you sure to flash the firmware?\r\n\r\n" +
                    $"SOC Version: {App.currentSelectCamera.CameraVersionInfo.CameraSOCVersion} -> {onlineSOCVersion}\r\n" +
                    $"ARM Version: {App.currentSelectCamera.CameraVersionInfo.CameraARMVersion} -> {onlineARMVersion}";
                }


                // The continuation is not tied to the UI thread, so every control change inside it
                // goes through the Dispatcher.
                TOP0CameraToolMessage.ShowAlert_HaveReturn(msg, "ShowAlertHaveReturn", "Upgrade confirmation!")
                    .ContinueWith((a) =>
                    {
                        // A declined confirmation does nothing further; the buttons keep their
                        // state.
                        if (a.Result == true)
                        {
                            try
                            {
                                // Locks all three buttons for the whole download and upgrade;
                                // success, failure or an exception re-enables them in different
                                // combinations.
                                this.Dispatcher.Dispatch(() =>
                                {
                                    btn_Upgrade.IsEnabled = false;
                                    btn_Upgrade.BackgroundColor = Colors.Gray;
                                    btn_GetCameraVersion.IsEnabled = false;
                                    btn_GetOnlineFirmware.IsEnabled = false;
                                });
                                // The download target lives in the app data directory, and the
                                // same path is written over after a successful upgrade.
                                firmwareFilePath = Path.Combine(FileSystem.Current.AppDataDirectory, "TOP0Data.quavoza");
                                if (File.Exists(firmwareFilePath) == false)
                                {
                                    File.Create(firmwareFilePath).Dispose();
                                }
                                // Asks the server for the download address of the firmware that
                                // matches the model, expected MD5 and current versions; null means
                                // no file is offered.
                                Uri? url = TOP0ServerHelper.GetFirmwareFile(App.currentSelectCamera.CameraVersionInfo.CameraModel, fileMD5,
                                App.currentSelectCamera.CameraVersionInfo.CameraSOCVersion,
                                App.currentSelectCamera.CameraVersionInfo.CameraARMVersion);
                                if (url == null)
                                {
                                    AppendLog("Firmware download failed. Please try again!");
                                    this.Dispatcher.Dispatch(() =>
                                    {
                                        progressBar_Upgrade.Progress = 0;
                                    });
                                    TOP0CameraToolMessage.ShowAlert("Firmware download failed. Please try again!", "quavoza Camera Tool", "OK", "ShowAlert");
                                    return;
                                }
                                // AddRange(0) requests the range starting at byte 0, which is the
                                // whole file.
                                var hwr = (HttpWebRequest)WebRequest.Create(url);
                                hwr.AddRange(0);
                                AppendLog("Start downloading the firmware file...");
                                this.Dispatcher.Dispatch(() =>
                                {
                                    progressBar_Upgrade.Progress = 0.1;
                                });
                                // The download, hash check and camera protocol all block, so they
                                // run on a pool thread instead of the UI thread.
                                ThreadPool.QueueUserWorkItem((b) =>
                                {
                                    try
                                    {
                                        using (Stream ss = hwr.GetResponse().GetResponseStream())
                                        {
                                            using (FileStream ssFile = new FileStream(firmwareFilePath, FileMode.Create, FileAccess.ReadWrite))
                                            {
                                                var tempbs = new byte[20480];
                                                int reslen = 1;
                                                while (reslen > 0)
                                                {
                                                    // Reads at most 10240 bytes into the larger buffer;
                                                    // the final read returns 0, which ends the loop
                                                    // after a zero-length write.
                                                    reslen = ss.Read(tempbs, 0, 10240);
                                                    // FileMode.Create truncates any earlier content, so
                                                    // leftovers from an older, longer file cannot
                                                    // remain.
                                                    ssFile.Write(tempbs, 0, reslen);
                                                    ssFile.Flush();
                                                }
                                            }
                                        }
                                        AppendLog("Firmware file download complete.");
                                        this.Dispatcher.Dispatch(() =>
                                        {
                                            progressBar_Upgrade.Progress = 0.2;
                                        });
                                        // The hash is taken from the file on disk after the writer
                                        // is closed, so it covers exactly what CameraUpgrade will
                                        // send.
                                        var md5 = GetMD5HashFromFile(firmwareFilePath);
                                        // Compared ignoring case, so uppercase hex from the server
                                        // still matches.
                                        if (string.Compare(md5, fileMD5, true) != 0)
                                        {
                                            AppendLog("Firmware verification failed.");
                                            this.Dispatcher.Dispatch(() =>
                                            {
                                                progressBar_Upgrade.Progress = 0;
                                            });
                                            TOP0CameraToolMessage.ShowAlert("Firmware verification failed.", "quavoza Camera Tool", "OK", "ShowAlert");
                                            return;
                                        }
                                        // Kept disabled for the camera phase, since CameraUpgrade
                                        // only turns Get Camera Version back on.
                                        this.Dispatcher.Dispatch(() =>
                                        {
                                            btn_GetCameraVersion.IsEnabled = false;
                                            btn_GetOnlineFirmware.IsEnabled = false;
                                        });
                                        // CameraUpgrade runs synchronously on this pool thread;
                                        // exceptions it does not catch itself arrive at the catch
                                        // below.
                                        using (Stream s = new FileStream(firmwareFilePath, FileMode.Open))
                                        {
                                            CameraUpgrade(s, md5);
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Unlike UpgradeFailure, this path also re-enables the
                                        // online check, so a new attempt can start without
                                        // reloading versions.
                                        AppendLog("An error occurred during the upgrade process, please try again.");
                                        this.Dispatcher.Dispatch(() =>
                                        {
                                            progressBar_Upgrade.Progress = 0;
                                            btn_GetCameraVersion.IsEnabled = true;
                                            btn_GetOnlineFirmware.IsEnabled = true;
                                            btn_Upgrade.IsEnabled = false;
                                            btn_Upgrade.BackgroundColor = Colors.Gray;
                                        });
                                        TOP0CameraToolMessage.ShowAlert("An error occurred during the upgrade process, please try again.",
                                            "quavoza Camera Tool", "OK", "ShowAlert");
                                    }
                                }, "");
                            }
                            catch (Exception)
                            {
                                // Handles failures raised before the pool work item is queued,
                                // such as the server lookup or request creation.
                                AppendLog("An error occurred during the upgrade process, please try again.");
                                this.Dispatcher.Dispatch(() =>
                                {
                                    progressBar_Upgrade.Progress = 0;
                                    btn_GetCameraVersion.IsEnabled = true;
                                    btn_GetOnlineFirmware.IsEnabled = true;
                                    btn_Upgrade.IsEnabled = false;
                                    btn_Upgrade.BackgroundColor = Colors.Gray;
                                });
                                TOP0CameraToolMessage.ShowAlert("An error occurred during the upgrade process, please try again.", "quavoza Camera Tool", "OK", "ShowAlert");
                            }
                        }
                    });
            }
            catch (Exception)
            {
                // Handles failures while building the confirmation, for example when the camera's
                // version info is missing.
                AppendLog("An error occurred during the upgrade process, please try again.");
                this.Dispatcher.Dispatch(() =>
                {
                    progressBar_Upgrade.Progress = 0;
                    btn_GetCameraVersion.IsEnabled = true;
                    btn_GetOnlineFirmware.IsEnabled = true;
                    btn_Upgrade.IsEnabled = false;
                    btn_Upgrade.BackgroundColor = Colors.Gray;
                });
                TOP0CameraToolMessage.ShowAlert("An error occurred during the upgrade process, please try again.",
                    "quavoza Camera Tool", "OK", "ShowAlert");
            }
        }
    }
}
