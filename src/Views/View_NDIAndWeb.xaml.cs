/*
 * Activates NDI on the selected camera with a key the user enters. The requests run on a pool
 * thread: GetNDIMsg checks the key, and if its answer is non-empty and contains no "code",
 * GetNDIInfo is called with the camera's device and client ids. The returned text is shown as it
 * is, and an empty answer or an exception shows a network message.
 */
using quavoza.top0CameraTool.TOP0CommonTools;

namespace quavoza.top0CameraTool.Views;

public partial class View_NDIAndWeb : ContentView
{
    public View_NDIAndWeb()
    {
        InitializeComponent();
    }

    private void btn_ActivateNDI_Clicked(object sender, EventArgs e)
    {
        if (!App.isConnect || App.currentSelectCamera == null)
        {
            TOP0CameraToolMessage.ShowAlert("Please select the camera first");
            return;
        }
        string key = txt_NDIKey.Text?.Trim();
        if (string.IsNullOrEmpty(key))
        {
            TOP0CameraToolMessage.ShowAlert("Please enter the NDI key.");
            return;
        }
        // Disabled until the answer is shown.
        btn_ActivateNDI.IsEnabled = false;
        label_NDIResult.Text = "Activating...";

        ThreadPool.QueueUserWorkItem((_) =>
        {
            string answer;
            try
            {
                var deviceConf = App.cameraController.GetCurrentCameraDeviceMsg();
                answer = TOP0ServerHelper.GetNDIMsg(key);
                //The key is accepted: the NDI information of this camera
                if (deviceConf != null && !string.IsNullOrEmpty(answer) && !answer.Contains("code"))
                {
                    answer = TOP0ServerHelper.GetNDIInfo(key, deviceConf.GetValueOrDefault("device_id"), deviceConf.GetValueOrDefault("client_id"));
                }
            }
            catch (Exception)
            {
                // Any failure is shown as no answer from the server.
                answer = string.Empty;
            }
            Dispatcher.Dispatch(() =>
            {
                btn_ActivateNDI.IsEnabled = true;
                // An answer containing "code" is shown as the server sent it.
                label_NDIResult.Text = string.IsNullOrEmpty(answer) ? "No answer from the server, please check the network and try again." : answer;
            });
        }, "");
    }
}
