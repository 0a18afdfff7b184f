/*
 * Code-behind for a MAUI view that sets pan, tilt, zoom and focus speeds with four sliders and
 * drives the selected camera with press and release buttons. Slider values are read from, and
 * written back to, App.currentSelectCamera.CameraProperty, and the movement methods pass those
 * stored speeds to App.cameraController with each command. Shared state is the static App fields
 * plus two flags: isInit blocks speed write-back and commands until a camera-change message has
 * refreshed the sliders, and isInit4Default is raised only while InitUIToDefault runs. Press
 * handlers send a move, release handlers send Stop, and each command family passes through one
 * gate method.
 */
using System;

using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Graphics.Text;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Layouts;

using quavoza.top0CameraTool.DeviceFunction.APP;

namespace quavoza.top0CameraTool.Views;

public partial class View_PTZControl : ContentView
{
	/// <summary>
	/// Stays false until the main-thread part of CameraChangeEvent has loaded the sliders; while
	/// false, both gate methods return false. The constructor never sets it, so no speed is written
	/// and no command is sent before the first handled CameraChange message.
	/// </summary>
	bool isInit = false;
	/// <summary>
	/// While true, CanSendControlCommand4PTZ shows no "select the camera" alert.
	/// </summary>
	bool isInit4Default = false;
	public View_PTZControl()
	{
		InitializeComponent();

		// Setting Value raises ValueChanged only when the value changes, which refreshes the label
		// text; nothing is written back here because isInit is still false.
		if(App.isConnect && App.currentSelectCamera != null && App.currentSelectCamera.CameraProperty != null){
			slider_PanSpeed.Value = App.currentSelectCamera.CameraProperty.Speed_Pan;
			slider_TiltSpeed.Value = App.currentSelectCamera.CameraProperty.Speed_Tilt;
			slider_ZoomSpeed.Value = App.currentSelectCamera.CameraProperty.Speed_Zoom;
			slider_FocusSpeed.Value = App.currentSelectCamera.CameraProperty.Speed_Focus;
		}else{
			//设置默认值
			slider_PanSpeed.Value = 12;
			slider_TiltSpeed.Value = 10;
			slider_ZoomSpeed.Value = 5;
			slider_FocusSpeed.Value = 1;
		}

		//注册到camera切换消息的监听
		TOP0CommonTools.TOP0CameraToolMessage.RegisterNotifyEvent(CameraChangeEvent, "CameraChange");

	}

	/// <summary>
	/// Uses the same defaults (12, 10, 5, 1) as the constructor and the Default button.
	/// </summary>
	private void InitUIToDefault(){
		//设置默认值
		isInit4Default = true;
		slider_PanSpeed.Value = 12;
		slider_TiltSpeed.Value = 10;
		slider_ZoomSpeed.Value = 5;
		slider_FocusSpeed.Value = 1;
		isInit4Default = false;
	}

	//相机切换消息监听
	void CameraChangeEvent(){
		// Cleared first, so the slider refresh below cannot copy stale slider values into the
		// newly selected camera's CameraProperty.
		isInit = false;
		if (App.isConnect == false || App.currentSelectCamera == null)
		{
			// Runs right away, even when the PTZ page is not shown, so the sliders never keep a
			// disconnected camera's speeds.
			InitUIToDefault();
		}
		// When another page is shown, isInit stays false and this view sends nothing until a later
		// CameraChange arrives while the PTZ page is current.
		if(App.currentShowEnum != App.ShowPageEnum.PTZ){
			return;
		}

		// The refresh and the final isInit = true are queued to the main thread, so commands stay
		// blocked until this queued work has run.
		MainThread.BeginInvokeOnMainThread(()=>{
		if(App.isConnect && App.currentSelectCamera != null && App.currentSelectCamera.CameraProperty != null){
			slider_PanSpeed.Value = App.currentSelectCamera.CameraProperty.Speed_Pan;
			slider_TiltSpeed.Value = App.currentSelectCamera.CameraProperty.Speed_Tilt;
			slider_ZoomSpeed.Value = App.currentSelectCamera.CameraProperty.Speed_Zoom;
			slider_FocusSpeed.Value = App.currentSelectCamera.CameraProperty.Speed_Focus;
		}else{
			//设置默认值
			slider_PanSpeed.Value = 12;
			slider_TiltSpeed.Value = 10;
			slider_ZoomSpeed.Value = 5;
			slider_FocusSpeed.Value = 1;
		}

		// Set only after every slider is loaded, so the ValueChanged events raised above do not
		// write back.
		isInit = true;
		});
	}

	/// <summary>
	/// Silent gate for speed write-back and the power, reboot and default buttons; it requires a
	/// connection, a selected camera with a CameraProperty, and a completed refresh.
	/// </summary>
	private bool CanSendControlCommand(){
		if(App.isConnect == false || App.currentSelectCamera == null || App.currentSelectCamera.CameraProperty == null){
			return false;
		}
		if(isInit == false){
			return false;
		}
		return true;
	}

	/// <summary>
	/// Same checks as CanSendControlCommand, but a press with no camera shows an alert. A release
	/// (isKeyUp true) never shows one, so letting go of a button does not raise a second popup.
	/// </summary>
	private bool CanSendControlCommand4PTZ(bool isKeyUp){
		if(App.isConnect == false || App.currentSelectCamera == null || App.currentSelectCamera.CameraProperty == null){
			//按键抬起时不需要提示弹窗
			if(isInit4Default == false && isKeyUp == false){
				TOP0CommonTools.TOP0CameraToolMessage.ShowAlert("Please select the camera first","quavoza Camera Tool","OK");
			}
			return false;
		}
		if(isInit == false){
			return false;
		}
		return true;
	}

	void slider_PanSpeed_ValueChanged(Object sender, ValueChangedEventArgs e)
	{
		// Convert.ToInt32 rounds halves to even, so 12.5 becomes 12 and 13.5 becomes 14.
		int value = Convert.ToInt32(e.NewValue);
		txt_PanSpeed.Text = $"Pan Speed:({value})";//设置当前值

		//同步到协议
		if(CanSendControlCommand()){
			// The new speed is stored on the camera's property; later movement commands read it
			// from there.
			App.currentSelectCamera.CameraProperty.Speed_Pan = value;
		}
	}
	void slider_TiltSpeed_ValueChanged(Object sender, ValueChangedEventArgs e)
	{
		int value = Convert.ToInt32(e.NewValue);
		txt_TiltSpeed.Text = $"Tilt Speed:({value})";//设置当前值

		//同步到协议
		if(CanSendControlCommand()){
			App.currentSelectCamera.CameraProperty.Speed_Tilt = value;
		}
	}
	void slider_ZoomSpeed_ValueChanged(Object sender, ValueChangedEventArgs e)
	{
		int value = Convert.ToInt32(e.NewValue);
		txt_ZoomSpeed.Text = $"Zoom Speed:({value})";//设置当前值

		//同步到协议
		if(CanSendControlCommand()){
			App.currentSelectCamera.CameraProperty.Speed_Zoom = value;
		}
	}
	void slider_FocusSpeed_ValueChanged(Object sender, ValueChangedEventArgs e)
	{
		int value = Convert.ToInt32(e.NewValue);
		txt_FocusSpeed.Text = $"Manual Focus Speed:({value})";//设置当前值

		//同步到协议
		if(CanSendControlCommand()){
			App.currentSelectCamera.CameraProperty.Speed_Focus = value;
		}
	}

	void btn_DefaultButton_Clicked(object sender, EventArgs e)
	{
		//设置默认值
		if(CanSendControlCommand()){
			// The assignments below set the property even when a slider already held its default
			// and raised no ValueChanged.
			slider_PanSpeed.Value = 12;
			slider_TiltSpeed.Value = 10;
			slider_ZoomSpeed.Value = 5;
			slider_FocusSpeed.Value = 1;
			//同步到协议
			App.currentSelectCamera.CameraProperty.Speed_Pan = 12;
			App.currentSelectCamera.CameraProperty.Speed_Tilt = 10;
			App.currentSelectCamera.CameraProperty.Speed_Zoom = 5;
			App.currentSelectCamera.CameraProperty.Speed_Focus = 1;
		}
	}

	void btn_PowerON_Clicked(object sender, EventArgs e)
	{
		//发送power on
		if(CanSendControlCommand()){
			// Uses the silent gate, so with no camera the click does nothing and shows no alert.
			App.cameraController.PowerON();
		}
	}
	void btn_PowerOFF_Clicked(object sender, EventArgs e)
	{
		//发送power off
		if(CanSendControlCommand()){
			App.cameraController.PowerOFF();
			// The notice is shown after the call whatever PowerOFF did, since its result is not
			// read.
			TOP0CommonTools.TOP0CameraToolMessage.ShowAlert("Please note that some models do not support this command.\r\nCamera will enter sleep mode and will not continue to output video.\r\nPlease note that, some models of cameras of Pan / Tilt may still be active.","quavoza Camera Tool","OK");
		}
	}
	void btn_Reboot_Clicked(object sender, EventArgs e)
	{
		if(CanSendControlCommand()){
			// The controller's return value decides which message is shown.
			if(App.cameraController.Reboot()){
				TOP0CommonTools.TOP0CameraToolMessage.ShowAlert("Reboot command was sent successfully.\r\nPlease note that some models do not support rebooting, so there will be no feedback.","quavoza Camera Tool","OK");
			}else{
				TOP0CommonTools.TOP0CameraToolMessage.ShowAlert("Failed to send reboot command.\r\nPlease make sure the camera is connected and configured correctly.","quavoza Camera Tool","OK");
			}
		}
    }
	/// <summary>
	/// Sends the direction together with the speeds stored in CameraProperty, not the slider
	/// positions, and returns the controller's result, or false when the gate refuses.
	/// </summary>
	private bool PanAndTiltControl(CameraController.PanAndTiltControlType controlType,bool isKeyUp = false){
		if(CanSendControlCommand4PTZ(isKeyUp)){
			return App.cameraController.PanAndTiltControl(controlType,App.currentSelectCamera.CameraProperty.Speed_Pan,App.currentSelectCamera.CameraProperty.Speed_Tilt);
		}
		return false;
	}

	// PTZ Control
	void btn_HOME_Clicked(object sender, EventArgs e)
	{
		//发送Home
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Home,false);
	}
	void btn_LeftUp_Pressed(object sender, EventArgs e)
	{
		//发送UpLeft speed
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.UpLeft,false);
	}
	/// <summary>
	/// Every release handler sends Stop with isKeyUp true, so releasing a button with no camera
	/// selected stays silent.
	/// </summary>
	void btn_LeftUp_Released(object sender, EventArgs e)
	{
		//发送stop
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Stop,true);
	}
	void btn_Up_Pressed(object sender, EventArgs e)
	{
		//发送Up speed
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Up,false);
	}
	void btn_Up_Released(object sender, EventArgs e)
	{
		//发送stop
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Stop,true);
	}
	void btn_RightUp_Pressed(object sender, EventArgs e)
	{
		//发送UpRight speed
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.UpRight,false);
	}
	void btn_RightUp_Released(object sender, EventArgs e)
	{
		//发送stop
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Stop,true);
	}
	void btn_Right_Pressed(object sender, EventArgs e)
	{
		//发送Right speed
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Right,false);
	}
	void btn_Right_Released(object sender, EventArgs e)
	{
		//发送stop
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Stop,true);
	}
	void btn_Left_Pressed(object sender, EventArgs e)
	{
		//发送Left speed
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Left,false);
	}
	void btn_Left_Released(object sender, EventArgs e)
	{
		//发送Stop PTZ
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Stop,true);
	}
	void btn_LeftDown_Pressed(object sender, EventArgs e)
	{
		//发送DownLeft speed
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.DownLeft,false);
	}
	void btn_LeftDown_Released(object sender, EventArgs e)
	{
		//发送stop
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Stop,true);
	}
	void btn_Down_Pressed(object sender, EventArgs e)
	{
		//发送Down speed
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Down,false);
	}
	void btn_Down_Released(object sender, EventArgs e)
	{
		//发送stop
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Stop,true);
	}
	void btn_RightDown_Pressed(object sender, EventArgs e)
	{
		//发送DownRight speed
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.DownRight,false);
	}
	void btn_RightDown_Released(object sender, EventArgs e)
	{
		//发送stop
		//按键抬起时不需要提示弹窗
		PanAndTiltControl(CameraController.PanAndTiltControlType.Stop,true);
	}
	/// <summary>
	/// Only Speed_Zoom is passed; the pan and tilt speeds do not affect zoom.
	/// </summary>
	private bool ZoomControl(CameraController.ZoomControlType controlType,bool isKeyUp = false){
		if(CanSendControlCommand4PTZ(isKeyUp)){
			return App.cameraController.ZoomControl(controlType,App.currentSelectCamera.CameraProperty.Speed_Zoom);
		}
		return false;
	}
	void btn_ZoomIn_Pressed(object sender, EventArgs e)
	{
		//发送ZoomIn speed
		//按键抬起时不需要提示弹窗
		ZoomControl(CameraController.ZoomControlType.ZoomIn,false);
	}
	void btn_ZoomIn_Released(object sender, EventArgs e)
	{
		//发送stop
		//按键抬起时不需要提示弹窗
		ZoomControl(CameraController.ZoomControlType.Stop,true);
	}
	void btn_ZoomOut_Pressed(object sender, EventArgs e)
	{
		//发送ZoomOut speed
		//按键抬起时不需要提示弹窗
		ZoomControl(CameraController.ZoomControlType.ZoomOut,false);
	}
	void btn_ZoomOut_Released(object sender, EventArgs e)
	{
		//发送stop
		//按键抬起时不需要提示弹窗
		ZoomControl(CameraController.ZoomControlType.Stop,true);
	}

	/// <summary>
	/// Speed_Focus is passed with every focus type, including Manual, Auto and Stop.
	/// </summary>
	private bool FocusSetting(CameraController.FocusControlType controlType,bool isKeyUp = false){
		if(CanSendControlCommand4PTZ(isKeyUp)){
			return App.cameraController.FocusSetting(controlType,App.currentSelectCamera.CameraProperty.Speed_Focus);
		}
		return false;
	}
	/// <summary>
	/// Manual focus is requested before FocusFar, and each of the two calls passes through the gate
	/// on its own.
	/// </summary>
	void btn_FocusFar_Pressed(object sender, EventArgs e)
	{
		//先手动对焦
		FocusSetting(CameraController.FocusControlType.FocusManual,false);
		//然后发送Focus Far
		//按键抬起时不需要提示弹窗
		FocusSetting(CameraController.FocusControlType.FocusFar,false);
	}
	void btn_FocusFar_Released(object sender, EventArgs e)
	{
		//发送FocusStop
		//按键抬起时不需要提示弹窗
		FocusSetting(CameraController.FocusControlType.FocusStop,true);
	}
	void btn_FocusNear_Pressed(object sender, EventArgs e)
	{
		//先手动对焦
		FocusSetting(CameraController.FocusControlType.FocusManual,false);
		//然后发送Focus Near
		//按键抬起时不需要提示弹窗
		FocusSetting(CameraController.FocusControlType.FocusNear,false);
	}
	void btn_FocusNear_Released(object sender, EventArgs e)
	{
		//发送FocusStop
		//按键抬起时不需要提示弹窗
		FocusSetting(CameraController.FocusControlType.FocusStop,true);
	}

	/// <summary>
	/// Sent on a single click; no release handler follows it.
	/// </summary>
	void btn_AutoFocus_Clicked(object sender, EventArgs e)
	{
		//发送FocusAuto
		FocusSetting(CameraController.FocusControlType.FocusAuto,false);
	}
}
