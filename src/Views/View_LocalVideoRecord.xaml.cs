/*
 * Starts and stops a local recording of the selected camera's stream. Start runs on a pool thread,
 * reading the camera's RTSP port and auth setting, building the address and calling
 * RTSPVideoRecordHelper.StartRecord. It then returns to the UI thread to keep the helper and start
 * a one-second timer showing the file size. recordHelper is set only after a successful start and
 * cleared on stop, so it marks whether a recording runs.
 */
using quavoza.top0CameraTool.TOP0CommonTools;

namespace quavoza.top0CameraTool.Views;

public partial class View_LocalVideoRecord : ContentView
{
    RTSPVideoRecordHelper recordHelper = null;
    IDispatcherTimer fileSizeTimer = null;

    public View_LocalVideoRecord()
    {
        InitializeComponent();
        picker_Stream.SelectedIndex = 0;
    }

    private void btn_StartRecord_Clicked(object sender, EventArgs e)
    {
        if (recordHelper != null)
        {
            TOP0CameraToolMessage.ShowAlert("The video is being recorded, please stop it first.");
            return;
        }
        if (!App.isConnect || App.currentSelectCamera == null)
        {
            TOP0CameraToolMessage.ShowAlert("Please select the camera first");
            return;
        }
        var camera = App.currentSelectCamera;
        // Index 1 picks stream 2; any other index picks stream 1.
        int streamNo = picker_Stream.SelectedIndex == 1 ? 2 : 1;
        // Disabled until the start attempt ends, so a second click can't start another.
        btn_StartRecord.IsEnabled = false;

        // StartRecord can block for seconds while connecting and sending requests, so this runs
        // off the UI thread.
        ThreadPool.QueueUserWorkItem((_) =>
        {
            // A null answer leaves isStarted false and the start fails.
            var netInfo = App.cameraController.GetCurrentCameraNetMsg(camera.CameraAddress, camera.CameraPort);
            var helper = new RTSPVideoRecordHelper();
            bool isStarted = false;
            // Named from the address, stream number and local time to the second, under the app
            // data folder.
            string filePath = Path.Combine(FileSystem.Current.AppDataDirectory, "VideoRecord", $"{camera.CameraAddress}_stream{streamNo}_{DateTime.Now:yyyyMMddHHmmss}.h264");
            if (netInfo != null)
            {
                //The RTSP address as the Livestream page builds it
                string rtspUrl = netInfo.rtsp_auth_en == 1
                    ? $"rtsp://{Uri.EscapeDataString(camera.WebUIUid)}:{Uri.EscapeDataString(camera.WebUIPwd)}@{camera.CameraAddress}:{netInfo.rtspport}/{streamNo}"
                    : $"rtsp://{camera.CameraAddress}:{netInfo.rtspport}/{streamNo}";
                isStarted = helper.StartRecord(rtspUrl, filePath);
            }
            // Back on the UI thread to touch controls and the view's fields.
            Dispatcher.Dispatch(() =>
            {
                btn_StartRecord.IsEnabled = true;
                if (!isStarted)
                {
                    TOP0CameraToolMessage.ShowAlert("Unable to record the video stream, please make sure the camera is connected and its RTSP settings are correct and try again.");
                    return;
                }
                recordHelper = helper;
                label_FilePath.Text = filePath;
                fileSizeTimer = Dispatcher.CreateTimer();
                fileSizeTimer.Interval = TimeSpan.FromSeconds(1);
                fileSizeTimer.Tick += (s, a) => ShowFileSize();
                fileSizeTimer.Start();
            });
        }, "");
    }

    private void btn_StopRecord_Clicked(object sender, EventArgs e)
    {
        if (recordHelper == null)
        {
            TOP0CameraToolMessage.ShowAlert("No video is being recorded.");
            return;
        }
        // The timer stops first; ShowFileSize then shows the final size once the file is closed.
        fileSizeTimer.Stop();
        recordHelper.StopRecord();
        ShowFileSize();
        TOP0CameraToolMessage.ShowAlert($"The video is saved to:\r\n{recordHelper.FilePath}");
        recordHelper = null;
    }

    void ShowFileSize()
    {
        // E.g. 1,572,864 bytes show as 1.50 MB.
        label_FileSize.Text = $"{recordHelper.RecordedSize / 1024.0 / 1024.0:F2} MB";
    }
}
