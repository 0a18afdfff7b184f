/*
 * Lets the user drive a connected camera's on-screen menu with buttons for open, close, up, down,
 * left, right, enter and back. Each click handler runs the same two steps. First,
 * CanSendControlCommand checks that a camera is connected and selected. Then the handler passes
 * one OSDControlType value to the shared App.cameraController. The controller reports success as a
 * bool, and a false result raises a failure alert.
 */
using quavoza.top0CameraTool.DeviceFunction.APP;
using quavoza.top0CameraTool.TOP0CommonTools;

namespace quavoza.top0CameraTool.Views;

public partial class View_OSDControl : ContentView
{
	public View_OSDControl ()
	{
		// Builds the buttons declared in the paired XAML file; until it runs, the page has no
		// controls to click.
		InitializeComponent ();
    }

    /// <summary>
    /// Both conditions must hold: being connected with no camera selected still fails. On failure
    /// the user is alerted here and false is returned, so callers only need to skip sending.
    /// </summary>
    private bool CanSendControlCommand()
    {
        // Checking isConnect first also means the camera selection is not consulted while
        // disconnected.
        if (!App.isConnect || App.currentSelectCamera == null)
        {
            TOP0CameraToolMessage.ShowAlert("Please select the camera first" , "quavoza Camera Tool" , "OK" , "ShowAlert");
            return false;
        }
        return true;
    }

    private void btn_OSDOpenMenu_Clicked(object sender, EventArgs e)
    {
        if (CanSendControlCommand())
        {
            // A false return shows the generic failure alert; nothing is retried and no state is
            // kept, so the user simply presses again.
            if (!App.cameraController.OSDControl(CameraController.OSDControlType.OpenOSD))
            {
                TOP0CameraToolMessage.ShowAlert("OSD control command sending failure!" , "quavoza Camera Tool" , "OK" , "ShowAlert");
            }
        }
    }

    private void btn_OSDCloseMenu_Clicked(object sender, EventArgs e)
    {
        if (CanSendControlCommand())
        {
            if (!App.cameraController.OSDControl(CameraController.OSDControlType.CloseOSD))
            {
                TOP0CameraToolMessage.ShowAlert("OSD control command sending failure!" , "quavoza Camera Tool" , "OK" , "ShowAlert");
            }
        }
    }
    /// <summary>
    /// The four direction handlers match the others and differ only in the OSDControlType value
    /// sent.
    /// </summary>
    private void btn_OSDUp_Clicked(object sender, EventArgs e)
    {
        if (CanSendControlCommand())
        {
            if (!App.cameraController.OSDControl(CameraController.OSDControlType.OSDUp))
            {
                TOP0CameraToolMessage.ShowAlert("OSD control command sending failure!" , "quavoza Camera Tool" , "OK" , "ShowAlert");
            }
        }
    }

    private void btn_OSDLeft_Clicked(object sender, EventArgs e)
    {
        if (CanSendControlCommand())
        {
            if (!App.cameraController.OSDControl(CameraController.OSDControlType.OSDLeft))
            {
                TOP0CameraToolMessage.ShowAlert("OSD control command sending failure!" , "quavoza Camera Tool" , "OK" , "ShowAlert");
            }
        }
    }

    private void btn_OSDRight_Clicked(object sender, EventArgs e)
    {
        if (CanSendControlCommand())
        {
            if (!App.cameraController.OSDControl(CameraController.OSDControlType.OSDRight))
            {
                TOP0CameraToolMessage.ShowAlert("OSD control command sending failure!" , "quavoza Camera Tool" , "OK" , "ShowAlert");
            }
        }
    }
    private void btn_OSDDown_Clicked(object sender, EventArgs e)
    {
        if (CanSendControlCommand())
        {
            if (!App.cameraController.OSDControl(CameraController.OSDControlType.OSDDown))
            {
                TOP0CameraToolMessage.ShowAlert("OSD control command sending failure!" , "quavoza Camera Tool" , "OK" , "ShowAlert");
            }
        }
    }
    private void btn_OSDEnter_Clicked(object sender, EventArgs e)
    {
        if (CanSendControlCommand())
        {
            // Enter sends EnterOSD.
            if (!App.cameraController.OSDControl(CameraController.OSDControlType.EnterOSD))
            {
                TOP0CameraToolMessage.ShowAlert("OSD control command sending failure!" , "quavoza Camera Tool" , "OK" , "ShowAlert");
            }
        }
    }
    private void btn_OSDBack_Clicked(object sender, EventArgs e)
    {
        if (CanSendControlCommand())
        {
            // The Back button sends ReturnOSD, not CloseOSD.
            if (!App.cameraController.OSDControl(CameraController.OSDControlType.ReturnOSD))
            {
                TOP0CameraToolMessage.ShowAlert("OSD control command sending failure!" , "quavoza Camera Tool" , "OK" , "ShowAlert");
            }
        }
    }
}
