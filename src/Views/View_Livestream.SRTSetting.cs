/*
 * Validates the SRT form, posts it to the selected camera's CGI endpoint with the camera's web UI
 * credentials, then reads the camera's network settings back to confirm that all four submitted
 * values took effect. Only when the read-back matches does it store the new network info, reboot
 * the camera and rebuild the displayed SRT caller URL. RTSP video settings read before the save
 * are used to warn when encryption is on and the first stream's bit rate exceeds 8192 kbps.
 */
using quavoza.top0CameraTool.TOP0CommonTools;
using Camera = quavoza.top0CameraTool.Models.Camera;

namespace quavoza.top0CameraTool.Views;

public partial class View_Livestream : ContentView
{
	private void btn_SaveSRTSetting_Clicked(object sender, EventArgs e)
	{
        if (!CanSendControlCommand())
        {
            return;
        }

        // The picker indexes are sent as srt_en and srt_passsid, so -1 (nothing selected) must be
        // rejected before any request is built.
        if ( picker_SRTEnable.SelectedIndex < 0 || picker_SRTEncryption.SelectedIndex < 0 )
        {
            TOP0CameraToolMessage.ShowAlert("Please enter all the SRT setting values before saving.", "quavoza Camera Tool", "OK", "ShowAlert");
            return;
        }

        int srt_en = picker_SRTEnable.SelectedIndex;
        int srt_passsid = picker_SRTEncryption.SelectedIndex;
        string srt_port = txt_SRTPort?.Text;
        string srt_passstr = txt_SRTPassword?.Text;

        // The null-conditional reads give null if a text field is missing, and that case is
        // rejected here together with empty text.
        if (string.IsNullOrEmpty(srt_port) || string.IsNullOrEmpty(srt_passstr) )
        {
            TOP0CameraToolMessage.ShowAlert("Please enter all the SRT setting values before saving.", "quavoza Camera Tool", "OK", "ShowAlert");
            return ;
        }

        if (srt_passstr.Length < 10)
        {
            TOP0CameraToolMessage.ShowAlert("SRT Password At Least Ten Characters.", "quavoza Camera Tool", "OK", "ShowAlert");
            return;
        }

        int srt_port_int = 0;
        // For example, "abc" fails TryParse and "80" parses but is below 1025, so both show the
        // range alert.
        if (!int.TryParse(srt_port, out srt_port_int) || srt_port_int < 1025 || srt_port_int > 65535)
        {
            TOP0CameraToolMessage.ShowAlert("SRT Port range from 1025 to 65535, please try again!", "quavoza Camera Tool", "OK", "ShowAlert");
            return;
        }

        // Only the password is escaped, because it is free text that may contain & or =, which
        // would split the form body. The other values are integers.
        string myparameters = $"srt_en={srt_en}&srt_port={srt_port_int}&srt_passsid={srt_passsid}&srt_passstr={Uri.EscapeDataString(srt_passstr)}";

        string responseResult = Http4AuthHelper.TOPPost($"http://{App.currentSelectCamera.CameraAddress}:{App.currentSelectCamera.CameraPort}/cgi-bin/param.cgi?post_network_other_conf", myparameters, System.Text.Encoding.UTF8, App.currentSelectCamera.WebUIUid, App.currentSelectCamera.WebUIPwd, null);

        // This is read once, before the reboot, and is used only by the bit-rate warning further
        // down.
        Camera.CameraRTSPSettingInfo videoInfo = App.cameraController.GetCurrentCameraRTSPSettingMsg();

        // The response counts as success if its lower-cased text contains "refresh", or contains
        // both "result" and "success".
        if (responseResult.ToLower().Contains("refresh") || (responseResult.ToLower().Contains("result") && responseResult.ToLower().Contains("success")))
        {
            //post successful , get current netinfo on the camera again
            Camera.CameraNetInfo curCameraNetInfo = App.cameraController.GetCurrentCameraNetMsg(App.currentSelectCamera.CameraAddress , App.currentSelectCamera.CameraPort);

            //post successful 
            if(curCameraNetInfo != null && curCameraNetInfo.srt_en == srt_en 
                && curCameraNetInfo.srt_port == srt_port_int 
                && curCameraNetInfo.srt_passsid == srt_passsid 
                && string.Compare(curCameraNetInfo.srt_passstr, srt_passstr) == 0 )
            {
                //update the info to app.currentSelectCamera
                App.currentSelectCamera.CameraNetInfo = curCameraNetInfo;

                //reboot the camera
                App.cameraController.Reboot();

                TOP0CameraToolMessage.ShowAlert("Saved successfully and the camera is rebooting!", "quavoza Camera Tool", "OK", "ShowAlert");

                // The displayed URL is built from the read-back values, not from the form, so it
                // reflects what the camera actually stored.
                if (curCameraNetInfo.srt_en == 1)
                {
                    // When the encryption index is 0, the passphrase is left out of the URL.
                    // Otherwise the stored password is inserted into the URL unescaped.
                    if(curCameraNetInfo.srt_passsid == 0)
                    {
                        txt_SRTStreamURL.Text = $"srt://{App.currentSelectCamera.CameraAddress}:{curCameraNetInfo.srt_port}?mode=caller&latency={curCameraNetInfo.srt_latency}";
                    }
                    else
                    {
                        txt_SRTStreamURL.Text = $"srt://{App.currentSelectCamera.CameraAddress}:{curCameraNetInfo.srt_port}?mode=caller&passphrase={curCameraNetInfo.srt_passstr}&latency={curCameraNetInfo.srt_latency}";
                    }                    
                }
                else
                {
                    txt_SRTStreamURL.Text = "None";
                }

                int firststream_bit_rate = 0;
                // If the bit rate does not parse, no warning is shown. With encryption on, a rate
                // of 10000 warns, while 8192 does not.
                if(videoInfo != null && curCameraNetInfo.srt_en == 1 && curCameraNetInfo.srt_passsid != 0 
                    && int.TryParse(videoInfo.FirstStream_BitRate , out firststream_bit_rate) && firststream_bit_rate > 8192 )
                {
                    TOP0CameraToolMessage.ShowAlert("\r\n//When SRT is turned on with \"SRT Encryption\", the bit rate of the first network video stream must be less than or equal to 8192 kbps.\r\n\r\n" 
                        + "//When the camera reboot is complete. You can click the \"Go To Camera's Web Page\" button to change the settings of the network video stream, or turn off " 
                        +"the \"SRT Encryption\" of SRT.",
                        "SRT function may not work properly!", "OK", "ShowAlert");                 
                }
                

            }
            else
            {
                // A null or mismatching read-back leaves CameraNetInfo unchanged and does not
                // reboot the camera.
                TOP0CameraToolMessage.ShowAlert("Save Failed!", "quavoza Camera Tool", "OK", "ShowAlert");
            }           

           

        }
        else
        {
            TOP0CameraToolMessage.ShowAlert("Save Failed!", "quavoza Camera Tool", "OK", "ShowAlert");
        }
    }

}
