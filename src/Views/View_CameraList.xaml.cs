/*
 * Edits the app's saved camera list. The list shows a copy of App.cameraList, and picking an entry
 * copies its values into the fields and keeps it as selectedCamera. Add, save and delete change
 * App.cameraList, then SaveCameraList saves the config, notifies "RefreshingCameraList" callbacks
 * and resets the view. ReadCameraSetting checks every field before writing any, so a rejected
 * entry leaves the camera unchanged.
 */
using quavoza.top0CameraTool.CameraApi.Preset;
using quavoza.top0CameraTool.Models.Camera;
using quavoza.top0CameraTool.TOP0CommonTools;

namespace quavoza.top0CameraTool.Views;

public partial class View_CameraList : ContentView
{
    //The camera selected in the list
    CameraInfo selectedCamera = null;

    public View_CameraList()
    {
        InitializeComponent();
        RefreshCameraList();
    }

    void RefreshCameraList()
    {
        // A new list each time so the view shows changes made to App.cameraList.
        listView_CameraList.ItemsSource = new List<CameraInfo>(App.cameraList);
        listView_CameraList.SelectedItem = null;
        selectedCamera = null;
        txt_CameraName.Text = string.Empty;
        txt_CameraIP.Text = string.Empty;
        // Defaults for a new camera: HTTP port 80 and user admin.
        txt_CameraPort.Text = "80";
        txt_WebUIUid.Text = "admin";
        txt_WebUIPwd.Text = string.Empty;
    }

    private void listView_CameraList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        // Null when the selection is cleared, e.g. by RefreshCameraList; the fields are then left
        // as they are.
        selectedCamera = e.SelectedItem as CameraInfo;
        if (selectedCamera == null)
        {
            return;
        }
        txt_CameraName.Text = selectedCamera.CameraName;
        txt_CameraIP.Text = selectedCamera.CameraAddress;
        txt_CameraPort.Text = selectedCamera.CameraPort.ToString();
        txt_WebUIUid.Text = selectedCamera.WebUIUid;
        txt_WebUIPwd.Text = selectedCamera.WebUIPwd;
    }

    /// <summary>
    /// Check the entered values into the camera; false after an alert
    /// </summary>
    bool ReadCameraSetting(CameraInfo camera)
    {
        string cameraName = txt_CameraName.Text?.Trim(), cameraIP = txt_CameraIP.Text?.Trim(), webUIUid = txt_WebUIUid.Text?.Trim();
        if (string.IsNullOrEmpty(cameraName) || string.IsNullOrEmpty(cameraIP) || string.IsNullOrEmpty(webUIUid))
        {
            TOP0CameraToolMessage.ShowAlert("Please enter all the camera setting values before saving.");
            return false;
        }
        // Accepts only what NetInfoHelper.isIPv4Addr accepts.
        if (!NetInfoHelper.isIPv4Addr(cameraIP))
        {
            TOP0CameraToolMessage.ShowAlert("Please enter the standard IP address.");
            return false;
        }
        // E.g. "8080" passes; "0", "70000" or text fail.
        if (!int.TryParse(txt_CameraPort.Text?.Trim(), out int cameraPort) || cameraPort < 1 || cameraPort > 65535)
        {
            TOP0CameraToolMessage.ShowAlert("HTTP Port range from 1 to 65535 (Default 80), please try again!");
            return false;
        }
        camera.CameraName = cameraName;
        camera.CameraAddress = cameraIP;
        camera.CameraPort = cameraPort;
        camera.WebUIUid = webUIUid;
        // The password is not trimmed and may be empty.
        camera.WebUIPwd = txt_WebUIPwd.Text ?? string.Empty;
        return true;
    }

    /// <summary>
    /// Save the camera list and refresh the camera picker
    /// </summary>
    void SaveCameraList()
    {
        App.SaveConfig();
        TOP0CameraToolMessage.InvokeNotifyEvent("RefreshingCameraList");
        RefreshCameraList();
    }

    private void btn_AddCamera_Clicked(object sender, EventArgs e)
    {
        // Each new camera gets 51 presets named by their numbers, "0" to "50".
        var camera = new CameraInfo
        {
            //Preset 0-50, as App.LoadConfig gives them
            CameraPositionInfo = Enumerable.Range(0, 51).Select(i => new CameraPositionInfo { PositionName = i.ToString() }).ToArray()
        };
        if (ReadCameraSetting(camera))
        {
            // Added only once the entered values pass the checks.
            App.cameraList.Add(camera);
            SaveCameraList();
        }
    }

    private void btn_SaveCamera_Clicked(object sender, EventArgs e)
    {
        if (selectedCamera == null)
        {
            TOP0CameraToolMessage.ShowAlert("Please select a camera in the list first.");
            return;
        }
        if (ReadCameraSetting(selectedCamera))
        {
            SaveCameraList();
        }
    }

    private void btn_DeleteCamera_Clicked(object sender, EventArgs e)
    {
        if (selectedCamera == null)
        {
            TOP0CameraToolMessage.ShowAlert("Please select a camera in the list first.");
            return;
        }
        // Removed at once, with no confirmation.
        App.cameraList.Remove(selectedCamera);
        SaveCameraList();
    }
}
