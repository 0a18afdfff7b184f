using quavoza.top0CameraTool.DeviceFunction.APP;
using quavoza.top0CameraTool.TOP0CommonTools;

namespace quavoza.top0CameraTool.Views;

public partial class View_ImageSetting : ContentView
{
	//The sliders show the camera's values: they may be sent
	bool isInit = false;

	/// <summary>
	/// Registering for "CameraChange" makes the sliders reload from the newly selected camera.
	/// </summary>
	public View_ImageSetting()
	{
		InitializeComponent();
		TOP0CameraToolMessage.RegisterNotifyEvent(TOP0Init, "CameraChange");
		TOP0Init();
	}

	void TOP0Init()
	{
		// isInit is cleared before the page check, so while another page is shown or the values
		// are still loading, slider moves only update labels and are never sent to the camera.
		isInit = false;
		if (App.currentShowEnum != App.ShowPageEnum.Image)
		{
			return;
		}
		// The camera is queried off the UI thread. The sliders are then set through the
		// Dispatcher.
		ThreadPool.QueueUserWorkItem((_) =>
		{
			InitUI();
		}, "");
	}

	void InitUI()
	{
		if (App.currentSelectCamera == null || App.isConnect == false)
		{
			return;
		}
		var imageInfo = App.cameraController.GetCurrentCameraImageMsg();
		if (imageInfo == null)
		{
			TOP0CameraToolMessage.ShowAlert("Unable to get the image information of the camera, please make sure the camera is connected and configured correctly and try again.");
			return;
		}
		// The five assignments fire ValueChanged while isInit is still false. Values just read
		// from the camera are therefore not sent back; only later user moves are.
		Dispatcher.Dispatch(() =>
		{
			slider_Brightness.Value = imageInfo.bright;
			slider_Contrast.Value = imageInfo.contrast;
			slider_Saturation.Value = imageInfo.saturation;
			slider_Sharpness.Value = imageInfo.sharpness;
			slider_Hue.Value = imageInfo.hue;
			isInit = true;
		});
	}

	/// <summary>
	/// Show the slider's value, and send it to the camera when it changed
	/// </summary>
	void ImageValueChanged(CameraController.ImageSettingType settingType, Label label, ValueChangedEventArgs e)
	{
		int value = Convert.ToInt32(e.NewValue);
		label.Text = $"{settingType}:({value})";
		// Values are compared after rounding, so a drag from 6.6 to 7.2 (both 7) sends nothing.
		if (isInit == false || App.isConnect == false || App.currentSelectCamera == null || value == Convert.ToInt32(e.OldValue))
		{
			return;
		}
		if (!App.cameraController.SetImageValue(settingType, value))
		{
			TOP0CameraToolMessage.ShowAlert("Image setting failed!\r\nPlease make sure the camera is connected and configured correctly.");
		}
	}

	void slider_Brightness_ValueChanged(object sender, ValueChangedEventArgs e)
	{
		ImageValueChanged(CameraController.ImageSettingType.Brightness, txt_Brightness, e);
	}

	void slider_Contrast_ValueChanged(object sender, ValueChangedEventArgs e)
	{
		ImageValueChanged(CameraController.ImageSettingType.Contrast, txt_Contrast, e);
	}

	void slider_Saturation_ValueChanged(object sender, ValueChangedEventArgs e)
	{
		ImageValueChanged(CameraController.ImageSettingType.Saturation, txt_Saturation, e);
	}

	void slider_Sharpness_ValueChanged(object sender, ValueChangedEventArgs e)
	{
		ImageValueChanged(CameraController.ImageSettingType.Sharpness, txt_Sharpness, e);
	}

	void slider_Hue_ValueChanged(object sender, ValueChangedEventArgs e)
	{
		ImageValueChanged(CameraController.ImageSettingType.Hue, txt_Hue, e);
	}
}
