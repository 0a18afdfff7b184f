/*
 * Shows and edits a connected camera's network streaming setup: RTMP push targets, the RTSP port
 * and authentication, and SRT settings. Loading runs on a thread-pool worker. It first blanks
 * every control, then reads the network and RTSP settings from App.cameraController, checks them
 * for risky values, and pushes the results to the controls through the Dispatcher. The save
 * handlers work the other way round. They post form values to the camera's param.cgi endpoint with
 * the stored web UI credentials, read the settings back to confirm they match, and only then cache
 * them on App.currentSelectCamera and reboot the camera. All state is shared through static
 * members of App.
 */
using System.Text;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using quavoza.top0CameraTool.Models.Camera;
using quavoza.top0CameraTool.TOP0CommonTools;

namespace quavoza.top0CameraTool.Views;

public partial class View_Livestream : ContentView
{
    public View_Livestream()
    {
        InitializeComponent();

        // On iOS these pickers commit SelectedIndex only when the user finishes choosing, not on
        // every wheel position passed while scrolling.
        picker_FirstStreamRTMPContent.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
        picker_SecondStreamRTMPContent.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
        picker_FirstStreamRTMPEnable.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
        picker_SecondStreamRTMPEnable.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
        picker_RTSPAuth.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
        picker_SRTEnable.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
        picker_SRTEncryption.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);

        // Hands TOPInit to the shared message helper under "CameraChange", so a camera switch can
        // reload this view.
        TOP0CameraToolMessage.RegisterNotifyEvent(TOPInit, "CameraChange");

        // Loads once at construction; TOPInit itself skips the load unless this page is the one
        // being shown.
        TOPInit();
    }

    private void TOPInit()
    {
        // Reloads only while the livestream page is current, so a camera change while another page
        // is shown does not query the camera for this view.
        if (App.currentShowEnum != App.ShowPageEnum.Livestream)
        {
            return;
        }

        // Runs InitUI off the UI thread because it makes blocking calls to the camera; InitUI
        // marshals its own control updates back through the Dispatcher.
        ThreadPool.QueueUserWorkItem((a) =>
        {
            InitUI();
        }, "");
    }

    private void InitUI()
    {
        // Blanking is queued ahead of the fill-in dispatch further down, so values from a previous
        // camera never stay visible. If the camera is missing, disconnected or unreadable, the
        // method returns and the controls stay blank.
        Dispatcher.Dispatch(() =>
        {
            picker_FirstStreamRTMPContent.SelectedIndex = -1;
            picker_SecondStreamRTMPContent.SelectedIndex = -1;
            picker_FirstStreamRTMPEnable.SelectedIndex = -1;
            picker_SecondStreamRTMPEnable.SelectedIndex = -1;
            picker_RTSPAuth.SelectedIndex = -1;
            picker_SRTEnable.SelectedIndex = -1;
            picker_SRTEncryption.SelectedIndex = -1;

            label_SettingStatus.Text = "--";
            label_SettingStatus.TextColor = Colors.Black;
            label_FirstStreamEncode.Text = "";
            label_FirstStreamEncode.TextColor = Colors.Black;
            label_FirstStreamResolution.Text = "";
            label_FirstStreamFPS.Text = "";
            label_FirstStreamBitRate.Text = "";
            label_FirstStreamBitRate.TextColor = Colors.Black;
            label_SecondStreamEncode.Text = "";
            label_SecondStreamEncode.TextColor = Colors.Black;
            label_SecondStreamResolution.Text = "";
            label_SecondStreamFPS.Text = "";
            label_SecondStreamBitRate.Text = "";
            label_SecondStreamBitRate.TextColor = Colors.Black;
            txt_FirstStreamRTMPMRL.Text = "";
            txt_SecondStreamRTMPMRL.Text = "";
            txt_RTSPPort.Text = "";
            txt_FirstStreamRTSPUrl.Text = "";
            txt_SecondStreamRTSPUrl.Text = "";
            label_SRTMode.Text = "";
            txt_SRTPort.Text = "";
            txt_SRTPassword.Text = "";
            txt_SRTStreamURL.Text = "";
        });

        if (App.currentSelectCamera == null || !App.isConnect)
        {
            return;
        }

        // Both reads must succeed and the net info must carry a non-empty NetInfoString; otherwise
        // an alert is shown and nothing is filled in.
        CameraNetInfo tempCameraNetInfo = App.cameraController.GetCurrentCameraNetMsg(App.currentSelectCamera.CameraAddress, App.currentSelectCamera.CameraPort);
        CameraRTSPSettingInfo tempCameraRTSPSetting = App.cameraController.GetCurrentCameraRTSPSettingMsg();

        if (tempCameraNetInfo == null || tempCameraRTSPSetting == null || string.IsNullOrEmpty(tempCameraNetInfo.NetInfoString))
        {
            TOP0CameraToolMessage.ShowAlert("Unable to get the configuration information of the camera, please make sure the camera is connected and configured correctly and try again.");
            return;
        }

        // Caches the fresh net info on the selected camera so other code reading
        // App.currentSelectCamera sees current values.
        App.currentSelectCamera.CameraNetInfo = tempCameraNetInfo;
        // Starts at "Normal". Each of the three checks below can switch it to "Warning", and each
        // also raises its own alert, so one load can show several alerts.
        string settingStatus = "Normal";

        // The comparison ignores case, so "h265" also triggers the warning.
        if (string.Compare("H265", tempCameraRTSPSetting.FirstStream_Protocol, true) == 0 || string.Compare("H265", tempCameraRTSPSetting.SecondStream_Protocol, true) == 0)
        {
            settingStatus = "Warning";
            TOP0CameraToolMessage.ShowAlert("\r\nSome project environments are not compatible with H.265, so network video stream may not work perfectly.\r\n\r\nYou can click the \"Go To Camera's Web Page\" button to change the settings of the network video stream.", "Recommend to use H.264 encoding!");
        }

        // Only a bitrate that parses as an integer is checked. For example "20000" warns, but
        // "16384" does not.
        if (int.TryParse(tempCameraRTSPSetting.FirstStream_BitRate, out int firstStream_BitRate) && firstStream_BitRate > 16384)
        {
            settingStatus = "Warning";
            TOP0CameraToolMessage.ShowAlert("\r\nHigh bitrate network video streaming requires high bandwidth support, we recommend setting the bitrate to 16384 kbps or less.", "The Bit Rate may be too large!");

            // Tints the label in its own dispatch; the later fill-in only sets the bitrate text,
            // so the orange stays until the next reset.
            Dispatcher.Dispatch(() =>
            {
                label_FirstStreamBitRate.TextColor = Colors.Orange;
            });
        }

        // Applies a stricter limit when SRT is on with encryption (srt_passsid nonzero). For
        // example, 12000 kbps passes the 16384 check but triggers this one.
        if (tempCameraNetInfo.srt_en == 1 && tempCameraNetInfo.srt_passsid != 0 && int.TryParse(tempCameraRTSPSetting.FirstStream_BitRate, out int firstStreamBitRate) && firstStreamBitRate > 8192)
        {
            settingStatus = "Warning";
            TOP0CameraToolMessage.ShowAlert("\r\nWhen SRT is turned on with \"SRT Encryption\", the bit rate of the first network video stream must be less than or equal to 8192 kbps.\r\n\r\nYou can click the \"Go To Camera's Web Page\" button to change the settings of the network video stream, or turn off the \"SRT Encryption\" of SRT.", "SRT function may not work properly!");
        }

        Dispatcher.Dispatch(() =>
        {
            //状态
            label_SettingStatus.Text = settingStatus;

            // Green only for "Normal"; any warning shows OrangeRed.
            if (string.Compare("Normal", settingStatus, true) == 0)
            {
                label_SettingStatus.TextColor = Colors.Green;
            }
            else
            {
                label_SettingStatus.TextColor = Colors.OrangeRed;
            }

            //第一路视频预览流
            label_FirstStreamEncode.Text = tempCameraRTSPSetting.FirstStream_Protocol;

            if (string.Compare("H265", tempCameraRTSPSetting.FirstStream_Protocol, true) == 0)
            {
                label_FirstStreamEncode.TextColor = Colors.OrangeRed;
            }

            label_FirstStreamResolution.Text = tempCameraRTSPSetting.FirstStream_Resolution;
            label_FirstStreamFPS.Text = tempCameraRTSPSetting.FirstStream_FPS;
            label_FirstStreamBitRate.Text = tempCameraRTSPSetting.FirstStream_BitRate + " kbps";

            //第二路视频预览流
            label_SecondStreamEncode.Text = tempCameraRTSPSetting.SecondStream_Protocol;

            if (string.Compare("H265", tempCameraRTSPSetting.SecondStream_Protocol, true) == 0)
            {
                label_SecondStreamEncode.TextColor = Colors.OrangeRed;
            }

            label_SecondStreamResolution.Text = tempCameraRTSPSetting.SecondStream_Resolution;
            label_SecondStreamFPS.Text = tempCameraRTSPSetting.SecondStream_FPS;
            label_SecondStreamBitRate.Text = tempCameraRTSPSetting.SecondStream_BitRate + " kbps";

            //第一路RTMP网络视频流
            picker_FirstStreamRTMPEnable.SelectedIndex = tempCameraNetInfo.rtmp1_en;
            // The enable picker index is taken straight from the rtmp1_en flag, so the picker's
            // item order must match the camera's flag values.
            txt_FirstStreamRTMPMRL.Text = tempCameraNetInfo.rtmp1_mrl;

            // Maps the two flags to a content index as video + 2 × audio: 0 means neither, 1 video
            // only, 2 audio only, 3 both. The save handler decodes the same mapping.
            if (tempCameraNetInfo.rtmp1_video_en == 0)
            {
                if (tempCameraNetInfo.rtmp1_audio_en == 0)
                {
                    picker_FirstStreamRTMPContent.SelectedIndex = 0;
                }
                else
                {
                    picker_FirstStreamRTMPContent.SelectedIndex = 2;
                }
            }
            else
            {
                if (tempCameraNetInfo.rtmp1_audio_en == 0)
                {
                    picker_FirstStreamRTMPContent.SelectedIndex = 1;
                }
                else
                {
                    picker_FirstStreamRTMPContent.SelectedIndex = 3;
                }
            }

            //第二路RTMP网络视频流
            picker_SecondStreamRTMPEnable.SelectedIndex = tempCameraNetInfo.rtmp2_en;
            txt_SecondStreamRTMPMRL.Text = tempCameraNetInfo.rtmp2_mrl;

            // Same video + 2 × audio mapping as the first RTMP stream.
            if (tempCameraNetInfo.rtmp2_video_en == 0)
            {
                if (tempCameraNetInfo.rtmp2_audio_en == 0)
                {
                    picker_SecondStreamRTMPContent.SelectedIndex = 0;
                }
                else
                {
                    picker_SecondStreamRTMPContent.SelectedIndex = 2;
                }
            }
            else
            {
                if (tempCameraNetInfo.rtmp2_audio_en == 0)
                {
                    picker_SecondStreamRTMPContent.SelectedIndex = 1;
                }
                else
                {
                    picker_SecondStreamRTMPContent.SelectedIndex = 3;
                }
            }

            //RTSP视频流
            picker_RTSPAuth.SelectedIndex = tempCameraNetInfo.rtsp_auth_en;
            txt_RTSPPort.Text = tempCameraNetInfo.rtspport.ToString();

            // With authentication on, the web UI user and password are embedded in the URL. Paths
            // /1 and /2 select the first and second stream; for example port 554 yields ...:554/1.
            if (tempCameraNetInfo.rtsp_auth_en == 1)
            {
                txt_FirstStreamRTSPUrl.Text = $"rtsp://{App.currentSelectCamera.WebUIUid}:{App.currentSelectCamera.WebUIPwd}@{App.currentSelectCamera.CameraAddress}:{tempCameraNetInfo.rtspport}/1";
                txt_SecondStreamRTSPUrl.Text = $"rtsp://{App.currentSelectCamera.WebUIUid}:{App.currentSelectCamera.WebUIPwd}@{App.currentSelectCamera.CameraAddress}:{tempCameraNetInfo.rtspport}/2";
            }
            else
            {
                txt_FirstStreamRTSPUrl.Text = $"rtsp://{App.currentSelectCamera.CameraAddress}:{tempCameraNetInfo.rtspport}/1";
                txt_SecondStreamRTSPUrl.Text = $"rtsp://{App.currentSelectCamera.CameraAddress}:{tempCameraNetInfo.rtspport}/2";
            }

            //SRT管理
            label_SRTMode.Text = "Listener";
            picker_SRTEnable.SelectedIndex = tempCameraNetInfo.srt_en;
            txt_SRTPort.Text = tempCameraNetInfo.srt_port.ToString();
            picker_SRTEncryption.SelectedIndex = tempCameraNetInfo.srt_passsid;
            txt_SRTPassword.Text = tempCameraNetInfo.srt_passstr;

            // The passphrase goes into the URL only when encryption is selected (nonzero index). A
            // disabled SRT shows "None" instead of a URL.
            if (tempCameraNetInfo.srt_en == 1)
            {
                if (tempCameraNetInfo.srt_passsid == 0)
                {
                    txt_SRTStreamURL.Text = $"srt://{App.currentSelectCamera.CameraAddress}:{tempCameraNetInfo.srt_port}?mode=caller&latency={tempCameraNetInfo.srt_latency}";
                }
                else
                {
                    txt_SRTStreamURL.Text = $"srt://{App.currentSelectCamera.CameraAddress}:{tempCameraNetInfo.srt_port}?mode=caller&passphrase={tempCameraNetInfo.srt_passstr}&latency={tempCameraNetInfo.srt_latency}";
                }
            }
            else
            {
                txt_SRTStreamURL.Text = "None";
            }
        });
    }

    #region 控制命令（内部方法）
    /// <summary>
    /// Gatekeeper for every command button: requires a live connection, a selected camera and its
    /// CameraProperty. Otherwise it alerts and returns false.
    /// </summary>
    bool CanSendControlCommand()
    {
        if (!App.isConnect || App.currentSelectCamera == null || App.currentSelectCamera.CameraProperty == null)
        {
            TOP0CameraToolMessage.ShowAlert("Please select the camera first");
            return false;
        }

        return true;
    }
    #endregion

    #region 页面控件操作
    /// <summary>
    /// Manual reload; it follows the same page check and background load as the constructor.
    /// </summary>
    private void btn_CheckSettingStatus_Clicked(object sender, EventArgs e)
    {
        TOPInit();
    }

    private void btn_Reboot_Clicked(object sender, EventArgs e)
    {
        if (!CanSendControlCommand())
        {
            return;
        }

        // A true result means only that the command was sent; some models give no feedback even
        // then.
        if (App.cameraController.Reboot())
        {
            TOP0CameraToolMessage.ShowAlert("Reboot command was sent successfully.\r\nPlease note that some models do not support rebooting, so there will be no feedback.");
        }
        else
        {
            TOP0CameraToolMessage.ShowAlert("Failed to send reboot command.\r\nPlease make sure the camera is connected and configured correctly.");
        }
    }

    private void btn_GotoCamerasWeb_Clicked(object sender, EventArgs e)
    {
        if (!CanSendControlCommand())
        {
            return;
        }

        // Builds the camera's web address from the stored address and port, and shows it in an
        // alert for the user to open manually.
        string url = $"http://{App.currentSelectCamera.CameraAddress}:{App.currentSelectCamera.CameraPort}";
        TOP0CameraToolMessage.ShowAlert($"The browser cannot be opened. Please enter the URL of the camera's administration page in your browser manually. URL is : \r\n{url}" +
            "\r\nPlease note that the camera must be rebooted after any settings are submitted to take effect" +
            "\r\nReminder: The default login account and password are: " +
            $"\r\nadmin");
    }

    private void btn_SaveRTMPSetting_Clicked(object sender, EventArgs e)
    {
        if (!CanSendControlCommand())
        {
            return;
        }

        // All four pickers must have a choice. After InitUI's reset, the index is -1 until the
        // camera's values have been loaded or the user picks one.
        if (picker_FirstStreamRTMPEnable.SelectedIndex < 0 || picker_SecondStreamRTMPEnable.SelectedIndex < 0 || picker_FirstStreamRTMPContent.SelectedIndex < 0 || picker_SecondStreamRTMPContent.SelectedIndex < 0)
        {
            TOP0CameraToolMessage.ShowAlert("Please enter all the RTMP setting values before saving.");
            return;
        }

        int rTMP1_En = picker_FirstStreamRTMPEnable.SelectedIndex;
        string rTMP1_mrl = txt_FirstStreamRTMPMRL?.Text;
        // Decodes the content picker back into flags. Index 1 or 3 enables video and 2 or 3
        // enables audio, so index 3 gives video=1, audio=1 and index 0 gives both 0.
        int firstStreamVideo_En = (picker_FirstStreamRTMPContent.SelectedIndex == 1 || picker_FirstStreamRTMPContent.SelectedIndex == 3) ? 1 : 0;
        int firstStreamAudio_En = (picker_FirstStreamRTMPContent.SelectedIndex == 2 || picker_FirstStreamRTMPContent.SelectedIndex == 3) ? 1 : 0;

        int rTMP2_En = picker_SecondStreamRTMPEnable.SelectedIndex;
        string rTMP2_mrl = txt_SecondStreamRTMPMRL?.Text;
        int secondStreamVideo_En = (picker_SecondStreamRTMPContent.SelectedIndex == 1 || picker_SecondStreamRTMPContent.SelectedIndex == 3) ? 1 : 0;
        int secondStreamAudio_En = (picker_SecondStreamRTMPContent.SelectedIndex == 2 || picker_SecondStreamRTMPContent.SelectedIndex == 3) ? 1 : 0;

        // Both MRLs are required even if a stream is disabled.
        if (string.IsNullOrEmpty(rTMP1_mrl) || string.IsNullOrEmpty(rTMP2_mrl))
        {
            TOP0CameraToolMessage.ShowAlert("Please enter all the RTMP setting values before saving.");
            return;
        }

        // Each MRL is percent-encoded so characters such as '&' or '=' inside a URL cannot split
        // the form fields.
        string parm = $"rtmp1_en={rTMP1_En}&rtmp1_mrl={Uri.EscapeDataString(rTMP1_mrl)}&rtmp1_video_en={firstStreamVideo_En}&rtmp1_audio_en={firstStreamAudio_En}&rtmp2_en={rTMP2_En}&rtmp2_mrl={Uri.EscapeDataString(rTMP2_mrl)}&rtmp2_video_en={secondStreamVideo_En}&rtmp2_audio_en={secondStreamAudio_En}";
        string result = Http4AuthHelper.TOPPost($"http://{App.currentSelectCamera.CameraAddress}:{App.currentSelectCamera.CameraPort}/cgi-bin/param.cgi?post_network_other_conf", parm, Encoding.UTF8, App.currentSelectCamera.WebUIUid, App.currentSelectCamera.WebUIPwd);

        // Treats the reply as accepted if it contains "refresh", or both "result" and "success",
        // ignoring case. Acceptance alone is not enough; the settings are read back next.
        if (result.ToLower().Contains("refresh") || (result.ToLower().Contains("result") && result.ToLower().Contains("success")))
        {
            CameraNetInfo tempCameraNetInfo = App.cameraController.GetCurrentCameraNetMsg(App.currentSelectCamera.CameraAddress, App.currentSelectCamera.CameraPort);

            // Every posted value must match the read-back config. MRLs are compared ignoring case,
            // so a change only in letter case counts as saved.
            if (tempCameraNetInfo != null && tempCameraNetInfo.rtmp1_en == rTMP1_En && string.Compare(tempCameraNetInfo.rtmp1_mrl, rTMP1_mrl, true) == 0 && tempCameraNetInfo.rtmp1_video_en == firstStreamVideo_En && tempCameraNetInfo.rtmp1_audio_en == firstStreamAudio_En && tempCameraNetInfo.rtmp2_en == rTMP2_En && string.Compare(tempCameraNetInfo.rtmp2_mrl, rTMP2_mrl, true) == 0 && tempCameraNetInfo.rtmp2_video_en == secondStreamVideo_En && tempCameraNetInfo.rtmp2_audio_en == secondStreamAudio_En)
            {
                App.currentSelectCamera.CameraNetInfo = tempCameraNetInfo;
                // The reboot's result is not checked; the success alert is shown either way.
                App.cameraController.Reboot();
                TOP0CameraToolMessage.ShowAlert("Saved successfully and the camera is rebooting!");
            }
            else
            {
                TOP0CameraToolMessage.ShowAlert("Save Failed!");
            }
        }
        else
        {
            TOP0CameraToolMessage.ShowAlert("Save Failed!");
        }
    }

    private void btn_SaveRTSPSetting_Clicked(object sender, EventArgs e)
    {
        if (!CanSendControlCommand())
        {
            return;
        }

        // A picker index of -1 means no value, so saving is refused.
        if (picker_RTSPAuth.SelectedIndex < 0)
        {
            TOP0CameraToolMessage.ShowAlert("Please enter all the RTSP setting values before saving.");
            return;
        }

        int rtspAuth = picker_RTSPAuth.SelectedIndex;
        string rtspPortString = txt_RTSPPort?.Text;

        if (string.IsNullOrEmpty(rtspPortString))
        {
            TOP0CameraToolMessage.ShowAlert("Please enter all the RTSP setting values before saving.");
            return;
        }

        int rtspPort = 0;

        // Allows 554 or 1025–65535. For example 80 and 70000 are rejected, 554 and 8554 are
        // accepted, and non-numeric text fails parsing.
        if (!int.TryParse(rtspPortString, out rtspPort) || (rtspPort != 554 && (rtspPort < 1025 || rtspPort > 65535)))
        {
            TOP0CameraToolMessage.ShowAlert("RTSP Port range from 1025 to 65535 or 554, please try again!");
            return;
        }

        // Only the port and the auth flag are sent; the camera's other settings are left as they
        // are.
        string parm = $"rtspport={rtspPort}&rtsp_auth_en={rtspAuth}";
        string result = Http4AuthHelper.TOPPost($"http://{App.currentSelectCamera.CameraAddress}:{App.currentSelectCamera.CameraPort}/cgi-bin/param.cgi?post_network_other_conf", parm, Encoding.UTF8, App.currentSelectCamera.WebUIUid, App.currentSelectCamera.WebUIPwd);

        // Uses the same acceptance test and read-back check as the RTMP save.
        if (result.ToLower().Contains("refresh") || (result.ToLower().Contains("result") && result.ToLower().Contains("success")))
        {
            CameraNetInfo tempCameraNetInfo = App.cameraController.GetCurrentCameraNetMsg(App.currentSelectCamera.CameraAddress, App.currentSelectCamera.CameraPort);

            if (tempCameraNetInfo != null && tempCameraNetInfo.rtspport == rtspPort && tempCameraNetInfo.rtsp_auth_en == rtspAuth)
            {
                App.currentSelectCamera.CameraNetInfo = tempCameraNetInfo;
                App.cameraController.Reboot();
                TOP0CameraToolMessage.ShowAlert("Saved successfully and the camera is rebooting!");

                // Rebuilds the displayed RTSP URLs from the confirmed values, using the same rules
                // as InitUI. The handler runs on the UI thread, so the controls are set directly.
                if (tempCameraNetInfo.rtsp_auth_en == 1)
                {
                    txt_FirstStreamRTSPUrl.Text = $"rtsp://{App.currentSelectCamera.WebUIUid}:{App.currentSelectCamera.WebUIPwd}@{App.currentSelectCamera.CameraAddress}:{tempCameraNetInfo.rtspport}/1";
                    txt_SecondStreamRTSPUrl.Text = $"rtsp://{App.currentSelectCamera.WebUIUid}:{App.currentSelectCamera.WebUIPwd}@{App.currentSelectCamera.CameraAddress}:{tempCameraNetInfo.rtspport}/2";
                }
                else
                {
                    txt_FirstStreamRTSPUrl.Text = $"rtsp://{App.currentSelectCamera.CameraAddress}:{tempCameraNetInfo.rtspport}/1";
                    txt_SecondStreamRTSPUrl.Text = $"rtsp://{App.currentSelectCamera.CameraAddress}:{tempCameraNetInfo.rtspport}/2";
                }
            }
            else
            {
                TOP0CameraToolMessage.ShowAlert("Save Failed!");
            }
        }
        else
        {
            TOP0CameraToolMessage.ShowAlert("Save Failed!");
        }
    }
#endregion
}
