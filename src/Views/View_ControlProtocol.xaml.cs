/*
 * A MAUI content view that shows and edits a camera's control ports and ONVIF flags. On
 * construction and on each "CameraChange" notification, TOPInit checks that the control-protocol
 * page is showing and then runs InitUI on a thread-pool thread. InitUI clears the fields, reads
 * the camera's network info through App.cameraController, stores it on App.currentSelectCamera and
 * fills the controls through Dispatcher. Each save handler validates its input and posts form data
 * to the camera's param.cgi with the stored web credentials. It then re-reads the network info to
 * confirm the values and reboots the camera only on a match.
 */
using quavoza.top0CameraTool.TOP0CommonTools;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
namespace quavoza.top0CameraTool.Views;

public partial class View_ControlProtocol : ContentView
{
	public View_ControlProtocol()
	{
		InitializeComponent();
		// On iOS these pickers commit a selection only when the user finishes with the wheel, not
		// on every scroll step.
		picker_IsEnableONVIF.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
		picker_IsEnableONVIFAuth.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
		// Re-runs TOPInit on each "CameraChange" notification so the fields follow the selected
		// camera.
		TOP0CameraToolMessage.RegisterNotifyEvent(TOPInit, "CameraChange");
		TOPInit();
	}

	void TOPInit()
	{
		// Returns early when another page is showing, so a camera change never queries the camera
		// for a view that is not on screen.
		if(App.currentShowEnum!= App.ShowPageEnum.ControlProtocol)
		{
			return;
		}
		//initalize UI
		ThreadPool.QueueUserWorkItem((_) =>
		{
			// InitUI makes a blocking call to the camera, so it runs off the UI thread and sends
			// every control update through Dispatcher.
			InitUI();
		}, "");

	}

	void InitUI()
	{
		// Clears the fields first, so a skipped or failed load leaves them blank instead of
		// showing the previous camera's values.
		Dispatcher.Dispatch(()=> 
		{
			picker_IsEnableONVIF.SelectedIndex = -1;
			picker_IsEnableONVIFAuth.SelectedIndex = -1;
			label_ONVIFPort.Text = "--";
			txt_VISCATCPPort.Text = "";
			txt_VISCAUDPPort.Text = "";
			txt_SONYVISCAUDPPort.Text = "";
		});
		if (App.currentSelectCamera == null || App.isConnect == false)
		{
			return;
		}
		// The result is used only when it is non-null and its NetInfoString is non-empty;
		// otherwise the user gets an alert and the fields stay blank.
		var tempCameraNetInfo = App.cameraController.GetCurrentCameraNetMsg(App.currentSelectCamera.CameraAddress, App.currentSelectCamera.CameraPort);
		if (tempCameraNetInfo == null || string.IsNullOrEmpty(tempCameraNetInfo.NetInfoString))
		{
			TOP0CameraToolMessage.ShowAlert("Unable to get the configuration information of the camera, please make sure the camera is connected and configured correctly and try again.");
			return;
		}
		App.currentSelectCamera.CameraNetInfo = tempCameraNetInfo;
		Dispatcher.Dispatch(() =>
		{
			txt_VISCATCPPort.Text = tempCameraNetInfo.ptzport.ToString();
			txt_VISCAUDPPort.Text = tempCameraNetInfo.udpport.ToString();
            // The Sony VISCA UDP port here and the ONVIF port below are fixed text, not values
            // read from tempCameraNetInfo.
            txt_SONYVISCAUDPPort.Text = "52381";
			// The flag value is used directly as the picker index, so 0 selects the first item and
			// 1 the second.
			picker_IsEnableONVIF.SelectedIndex = tempCameraNetInfo.onvif_en;
            picker_IsEnableONVIFAuth.SelectedIndex = tempCameraNetInfo.onvif_auth_en;
            label_ONVIFPort.Text = "81";
        });
	}

	/// <summary>
	/// Shows an alert and returns false when there is no connection, no selected camera, or no
	/// CameraProperty on it.
	/// </summary>
	bool CanSendControlCommand()
	{
        if (App.isConnect==false || App.currentSelectCamera == null || App.currentSelectCamera.CameraProperty == null)
        {
			TOP0CameraToolMessage.ShowAlert("Please select the camera first");
			return false;
        }
		return true;
    }

	#region Control Protocol SettingEvent

	private void btn_SaveControlPorts_Clicked(object sender, EventArgs e)
	{
		if(CanSendControlCommand() == false)
		{
			return;
		}
		// If a control is null, the text is null, and the IsNullOrEmpty check below rejects it.
		string viscaTCPPort = txt_VISCATCPPort?.Text, viscaUDPPort = txt_VISCAUDPPort?.Text;
		if(string.IsNullOrEmpty(viscaTCPPort) ||string.IsNullOrEmpty(viscaUDPPort))
		{
			TOP0CameraToolMessage.ShowAlert("Please enter all the Control Ports setting values before saving.");
			return;
		}
		int viscaTCPPortValue = 0;
		int viscaUDPPortValue = 0;
		// For example, "80" parses but fails the 1025 lower bound, "70000" fails the upper bound,
		// and "abc" fails TryParse.
		if (!int.TryParse(viscaTCPPort, out viscaTCPPortValue) || viscaTCPPortValue < 1025 || viscaTCPPortValue > 65535)
		{
            TOP0CameraToolMessage.ShowAlert("TCP Port range from 1025 to 65535 (Default 5678), please try again!");
            return;
        }
        if (!int.TryParse(viscaUDPPort, out viscaUDPPortValue) || viscaUDPPortValue < 1025 || viscaUDPPortValue > 65535)
        {
            TOP0CameraToolMessage.ShowAlert("UDP Port range from 1025 to 65535 (Default 1259), please try again!");
			return;
        }
        // With the defaults this builds "ptzport=5678&udpport=1259".
        var postData = $"ptzport={viscaTCPPortValue}&udpport={viscaUDPPortValue}";
        var response = Http4AuthHelper.TOPPost($"http://{App.currentSelectCamera.CameraAddress}:{App.currentSelectCamera.CameraPort}/cgi-bin/param.cgi?post_network_other_conf", postData, System.Text.Encoding.UTF8, App.currentSelectCamera.WebUIUid, App.currentSelectCamera.WebUIPwd);
        // The post counts as accepted when the lowercased reply contains "refresh", or contains
        // both "result" and "success".
        if (response.ToLower().Contains("refresh") || (response.ToLower().Contains("result") && response.ToLower().Contains("success")))
        {
			var tempCameraNetInfo = App.cameraController.GetCurrentCameraNetMsg(App.currentSelectCamera.CameraAddress, App.currentSelectCamera.CameraPort);
			// The camera reboots only if a fresh read shows both ports equal to what was sent;
			// otherwise it reports failure and does not reboot.
			if(tempCameraNetInfo != null && tempCameraNetInfo.ptzport == viscaTCPPortValue && tempCameraNetInfo.udpport == viscaUDPPortValue)
			{
				App.currentSelectCamera.CameraNetInfo = tempCameraNetInfo;
                App.cameraController.Reboot();
                TOP0CameraToolMessage.ShowAlert("Saved successfully and the camera is rebooting!");
                return;
            }
            TOP0CameraToolMessage.ShowAlert("Save Failed!");
            return;
        }
        TOP0CameraToolMessage.ShowAlert("Save Failed!");
    }

    #endregion

    #region ONVIF SettingEvent

    private void btn_SaveONVIF_Clicked(object sender, EventArgs e)
    {
        if (CanSendControlCommand() == false)
        {
            return;
        }
        // An index of -1 means nothing is selected, which is also the state InitUI leaves when
        // loading fails.
        if (picker_IsEnableONVIF.SelectedIndex < 0 || picker_IsEnableONVIFAuth.SelectedIndex < 0)
        {
            TOP0CameraToolMessage.ShowAlert("Please enter all the ONVIF setting values before saving.");
			return;
        }
		// The picker index is sent as the flag value, the reverse of the mapping in InitUI.
		var onvif_en = picker_IsEnableONVIF.SelectedIndex;
        var onvif_auth_en = picker_IsEnableONVIFAuth.SelectedIndex;
        var postData = $"onvif_en={onvif_en}&onvif_auth_en={onvif_auth_en}";
        var response = Http4AuthHelper.TOPPost($"http://{App.currentSelectCamera.CameraAddress}:{App.currentSelectCamera.CameraPort}/cgi-bin/param.cgi?post_network_other_conf", postData, System.Text.Encoding.UTF8, App.currentSelectCamera.WebUIUid, App.currentSelectCamera.WebUIPwd);
        if (response.ToLower().Contains("refresh") || (response.ToLower().Contains("result") && response.ToLower().Contains("success")))
        {
            var tempCameraNetInfo = App.cameraController.GetCurrentCameraNetMsg(App.currentSelectCamera.CameraAddress, App.currentSelectCamera.CameraPort);
            // The same check as for the ports: both flags must read back as sent before the info
            // is stored and the camera reboots.
            if (tempCameraNetInfo != null && tempCameraNetInfo.onvif_en == onvif_en && tempCameraNetInfo.onvif_auth_en == onvif_auth_en)
            {
                App.currentSelectCamera.CameraNetInfo = tempCameraNetInfo;
                App.cameraController.Reboot();
                TOP0CameraToolMessage.ShowAlert("Saved successfully and the camera is rebooting!");
                return;
            }
            TOP0CameraToolMessage.ShowAlert("Save Failed!");
            return;
        }
        TOP0CameraToolMessage.ShowAlert("Save Failed!");
    }

    #endregion
}
