/*
 * Calls, sets and renames the presets of the selected camera. The picker lists the camera's
 * CameraPositionInfo, and its index is the preset number passed to CallPreset and SetPreset. The
 * view refreshes when built and whenever "CameraChange" is notified. TOP0Init dispatches to the UI
 * thread because notify callbacks run on the caller's thread. Renaming changes only the stored
 * name and saves the config.
 */
using quavoza.top0CameraTool.TOP0CommonTools;

namespace quavoza.top0CameraTool.Views;

public partial class View_Preset : ContentView
{
    public View_Preset()
    {
        InitializeComponent();
        // Each view instance registers its own callback.
        TOP0CameraToolMessage.RegisterNotifyEvent(TOP0Init, "CameraChange");
        TOP0Init();
    }

    void TOP0Init()
    {
        // Selects preset 0 after each camera change.
        Dispatcher.Dispatch(() => RefreshPresetList(0));
    }

    /// <summary>
    /// The presets 0-50 of the selected camera by their names
    /// </summary>
    void RefreshPresetList(int selectedIndex)
    {
        // Clears the picker when no camera is connected or it has no presets.
        if (!App.isConnect || App.currentSelectCamera == null || App.currentSelectCamera.CameraPositionInfo == null)
        {
            picker_Preset.ItemsSource = null;
            txt_PresetName.Text = string.Empty;
            return;
        }
        // Items such as "3 : 3" for an unrenamed preset 3, so the picker index equals the preset
        // number.
        picker_Preset.ItemsSource = App.currentSelectCamera.CameraPositionInfo.Select((position, i) => $"{i} : {position.PositionName}").ToList();
        // Setting the index fires SelectedIndexChanged, which fills the name field.
        picker_Preset.SelectedIndex = selectedIndex;
    }

    bool CanSendControlCommand()
    {
        if (!App.isConnect || App.currentSelectCamera == null)
        {
            TOP0CameraToolMessage.ShowAlert("Please select the camera first", "quavoza Camera Tool", "OK", "ShowAlert");
            return false;
        }
        // -1 means nothing is picked.
        if (picker_Preset.SelectedIndex < 0)
        {
            TOP0CameraToolMessage.ShowAlert("Please select the preset first", "quavoza Camera Tool", "OK", "ShowAlert");
            return false;
        }
        return true;
    }

    private void picker_Preset_SelectedIndexChanged(object sender, EventArgs e)
    {
        if (picker_Preset.SelectedIndex >= 0 && App.currentSelectCamera?.CameraPositionInfo != null)
        {
            txt_PresetName.Text = App.currentSelectCamera.CameraPositionInfo[picker_Preset.SelectedIndex].PositionName;
        }
    }

    private void btn_CallPreset_Clicked(object sender, EventArgs e)
    {
        // The camera call runs only after the checks pass; a false return means sending failed.
        if (CanSendControlCommand() && !App.cameraController.CallPreset(picker_Preset.SelectedIndex))
        {
            TOP0CameraToolMessage.ShowAlert("Preset control command sending failure!", "quavoza Camera Tool", "OK", "ShowAlert");
        }
    }

    private void btn_SetPreset_Clicked(object sender, EventArgs e)
    {
        if (CanSendControlCommand() && !App.cameraController.SetPreset(picker_Preset.SelectedIndex))
        {
            TOP0CameraToolMessage.ShowAlert("Preset control command sending failure!", "quavoza Camera Tool", "OK", "ShowAlert");
        }
    }

    private void btn_RenamePreset_Clicked(object sender, EventArgs e)
    {
        if (!CanSendControlCommand())
        {
            return;
        }
        string presetName = txt_PresetName.Text?.Trim();
        if (string.IsNullOrEmpty(presetName))
        {
            TOP0CameraToolMessage.ShowAlert("Please enter the preset name", "quavoza Camera Tool", "OK", "ShowAlert");
            return;
        }
        int presetIndex = picker_Preset.SelectedIndex;
        // The name is kept only in the app's config; no command goes to the camera.
        App.currentSelectCamera.CameraPositionInfo[presetIndex].PositionName = presetName;
        App.SaveConfig();
        // Rebuilt to show the new name while keeping the same preset selected.
        RefreshPresetList(presetIndex);
    }
}
