/*
 * Lets the user find cameras on the local network, pick one, and change its IP settings. Search
 * and Save each build a new CameraNetConfigHelper, initialize its sockets and subscribe to its
 * RefreshCameraList event, which pushes the helper's cameraList into the list view on the UI
 * dispatcher. Selecting a list entry copies that camera's settings into the form and into
 * currentCameraNetInfo, which Save then edits and sends. The DHCP radio button decides whether the
 * static-address fields can be edited. A "PageChange" notification runs TOP0Dispose, which resets
 * the form unless a search is running and then closes the helper.
 */
using System.Collections.Generic;
using System.Net;
using quavoza.top0CameraTool.Models.CameraIPConfig;
using quavoza.top0CameraTool.TOP0CommonTools;

namespace quavoza.top0CameraTool.Views;

public partial class View_CameraIPConfig : ContentView
{
    /// <summary>
    /// Set to true at the start of btn_Search_Clicked so that TOP0Dispose leaves alone the list and
    /// form the search has just prepared.
    /// </summary>
    bool isSearch = false;
    /// <summary>
    /// Stays null until the first Search or Save; each of those closes any existing instance and
    /// replaces it with a new one.
    /// </summary>
    CameraNetConfigHelper cameraNetConfigHelper;
    /// <summary>
    /// Working copy of the selected camera's settings; Save treats an empty IPAddress here as "no
    /// camera selected".
    /// </summary>
    CameraNetConfigInfo currentCameraNetInfo = new CameraNetConfigInfo();

    public View_CameraIPConfig()
	{
		InitializeComponent();
        TOP0Init();

        // Runs TOP0Dispose whenever a "PageChange" notification is raised, so leaving the page
        // resets the form and closes the helper.
        TOP0CameraToolMessage.RegisterNotifyEvent(TOP0Dispose, "PageChange");
    }

    public void TOP0Init()
    {
        // A single placeholder row carries the message in MACAddress, so the list shows text
        // before any camera has answered.
        List<CameraNetConfigInfo> tempCameraList = new List<CameraNetConfigInfo> {
            new CameraNetConfigInfo(){MACAddress="No camera found yet" }
        };
        listView_SearchCameraList.ItemsSource = tempCameraList;
    }
    void InitUIToDefault()
    {
        List<CameraNetConfigInfo> tempCameraList = new List<CameraNetConfigInfo> {
            new CameraNetConfigInfo(){MACAddress="No camera found yet" }
        };
        // Both the list update and ClearUI go through the dispatcher, so the controls are changed
        // on the UI thread whatever thread calls this method.
        this.Dispatcher.Dispatch(() =>
        {
            listView_SearchCameraList.ItemsSource = tempCameraList;
            ClearUI();
        });
    }
    void TOP0Dispose()
    {
        // During a search the placeholder and cleared form are already in place, so only the
        // helper is closed.
        if (isSearch == false)
        {
            InitUIToDefault();
        }
        if (cameraNetConfigHelper != null)
        {
            cameraNetConfigHelper.CloseHelper();
        }
    }
    private void btn_Search_Clicked(object sender, EventArgs e)
    {
        // Steps run in this order: reset the form, list and selection, rebuild the helper, then
        // send the search; results arrive later through RefreshCameraList.
        isSearch = true;
        ClearUI();
        List<CameraNetConfigInfo> tempCameraList = new List<CameraNetConfigInfo> {
            new CameraNetConfigInfo(){MACAddress="No camera found yet" }
        };
        listView_SearchCameraList.ItemsSource = tempCameraList;
        currentCameraNetInfo = new CameraNetConfigInfo();

        if (cameraNetConfigHelper != null)
        {
            // Empties the old helper's list before the else branch below closes and replaces that
            // helper.
            cameraNetConfigHelper.ClearCameraList();
        }

        // Both branches end with a newly initialized helper subscribed to RefreshCameraList; the
        // else branch closes the previous helper before the new one runs InitSockets.
        if (cameraNetConfigHelper == null)
        {
            cameraNetConfigHelper = new CameraNetConfigHelper();

            if (!cameraNetConfigHelper.InitSockets())
            {

                // The failed instance stays in the field, so the next Search finds it non-null and
                // takes the else branch.
                cameraNetConfigHelper.CloseHelper();
                TOP0CameraToolMessage.ShowAlert("Unable to initialize the network, please close other brands of configuration tools to make sure the port is not occupied and retry.\r\nOr visit quavoza's knowledge base for more ways to configure the camera network.", "Network initialization failed!", "OK", "ShowAlert");
                return;
            }
            cameraNetConfigHelper.RefreshCameraList += CameraNetConfigHelper_RefreshCameraList;
        }
        else
        {
            cameraNetConfigHelper.CloseHelper();
            cameraNetConfigHelper = new CameraNetConfigHelper();
            if (!cameraNetConfigHelper.InitSockets())
            {
                cameraNetConfigHelper.CloseHelper();
                TOP0CameraToolMessage.ShowAlert("Unable to initialize the network, please close other brands of configuration tools to make sure the port is not occupied and retry.\r\nOr visit quavoza's knowledge base for more ways to configure the camera network.", "Network initialization failed!", "OK", "ShowAlert");
                return;
            }
            cameraNetConfigHelper.RefreshCameraList += CameraNetConfigHelper_RefreshCameraList;
        }

        if (!cameraNetConfigHelper.SearchCameras())
        {
            cameraNetConfigHelper.CloseHelper();
            TOP0CameraToolMessage.ShowAlert("Unable to initialize the network, please close other brands of configuration tools to make sure the port is not occupied and retry.\r\nOr visit quavoza's knowledge base for more ways to configure the camera network.", "Network Error!", "OK", "ShowAlert");
            return;
        }
        // Because isSearch is still true here, TOP0Dispose skips the UI reset and only calls
        // CloseHelper on the helper that sent the search.
        TOP0Dispose();
        isSearch = false;

    }

    private void CameraNetConfigHelper_RefreshCameraList()
    {
        // Reads cameraList at once and only defers the assignment, so the list view gets whatever
        // list the helper held when the event fired.
        List<CameraNetConfigInfo> tempCameraList = cameraNetConfigHelper.cameraList;
        listView_SearchCameraList.Dispatcher.Dispatch(() =>
        {
            listView_SearchCameraList.ItemsSource = tempCameraList;
        });
    }

    private void listView_SearchCameraList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
    {
        ClearUI();
        // Entries without a DeviceId or IPAddress, such as the placeholder row, only clear the
        // form.
        if (e != null && e.SelectedItem != null)
        {
            CameraNetConfigInfo selectedCamera = e.SelectedItem as CameraNetConfigInfo;
            if (selectedCamera != null && !string.IsNullOrEmpty(selectedCamera.DeviceId) && !string.IsNullOrEmpty(selectedCamera.IPAddress))
            {
                rBTN_IPMode_StaticIP.IsChecked = !selectedCamera.IsDHCP;
                rBTN_IPMode_DHCP.IsChecked = selectedCamera.IsDHCP;
                txt_MAC.Text = selectedCamera.MACAddress;
                txt_IP.Text = selectedCamera.IPAddress;
                txt_NetMask.Text = selectedCamera.NetMask;
                txt_Gateway.Text = selectedCamera.Gateway;
                txt_DNS.Text = selectedCamera.DNS;

                // Builds a field-by-field copy, so the changes Save makes to currentCameraNetInfo
                // do not alter the object shown in the list.
                currentCameraNetInfo = new CameraNetConfigInfo() {
                    CameraModel = selectedCamera.CameraModel,
                    ClientId = selectedCamera.ClientId,
                    DeviceId = selectedCamera.DeviceId,
                    DNS = selectedCamera.DNS,
                    Gateway = selectedCamera.Gateway,
                    IPAddress = selectedCamera.IPAddress,
                    IsDHCP = selectedCamera.IsDHCP,
                    MACAddress = selectedCamera.MACAddress,
                    NetMask = selectedCamera.NetMask,
                    NICIPAddress = selectedCamera.NICIPAddress,
                    Version = selectedCamera.Version,
                    IPRange = selectedCamera.IPRange
                };
                // Matches the radio-button handler: DHCP disables the four address fields and
                // static mode enables them.
                if (currentCameraNetInfo.IsDHCP)
                {
                    txt_IP.IsEnabled = false;
                    txt_NetMask.IsEnabled = false;
                    txt_Gateway.IsEnabled = false;
                    txt_DNS.IsEnabled = false;
                }
                else
                {
                    txt_IP.IsEnabled = true;
                    txt_NetMask.IsEnabled = true;
                    txt_Gateway.IsEnabled = true;
                    txt_DNS.IsEnabled = true;
                }
                
            }
        }
    }
    void ClearUI()
    {
        // Resets only the values; whether each field is enabled is left as it was.
        rBTN_IPMode_DHCP.IsChecked = false;
        rBTN_IPMode_StaticIP.IsChecked = false;
        txt_IP.Text = string.Empty;
        txt_NetMask.Text = string.Empty;
        txt_Gateway.Text = string.Empty;
        txt_DNS.Text = string.Empty;
        txt_MAC.Text = string.Empty;
    }

    private void btn_Save_Clicked(object sender, EventArgs e)
    {
        // The order is: check for a selection, validate the input, rebuild the helper, send
        // NetConfigUpdate, then drop the selection.
        if (currentCameraNetInfo == null || string.IsNullOrEmpty(currentCameraNetInfo.IPAddress))
        {
            TOP0CameraToolMessage.ShowAlert("Please select the camera before setting", "quavoza Camera Tool", "OK", "ShowAlert");
            return;
        }
        // The mode is taken from the radio button, not from the stored value, so a mode the user
        // just switched to is what gets sent.
        currentCameraNetInfo.IsDHCP = rBTN_IPMode_DHCP.IsChecked;

        string tempMac = txt_MAC.Text?.Trim();
        // The MAC address is checked and stored in both DHCP and static mode.
        if (!NetInfoHelper.isMACAddr(tempMac))
        {
            TOP0CameraToolMessage.ShowAlert("Please enter the standard MAC address.", "quavoza Camera Tool", "OK", "ShowAlert");
            return;
        }
        currentCameraNetInfo.MACAddress = tempMac;

        // In DHCP mode the address fields are neither read nor checked, and the addresses copied
        // at selection are sent unchanged.
        if (!currentCameraNetInfo.IsDHCP)
        {
            string tempIP = txt_IP.Text?.Trim();
            string tempGateway = txt_Gateway.Text?.Trim();
            string tempNetMask = txt_NetMask.Text?.Trim();
            string tempDNS = txt_DNS.Text?.Trim();
            // The checks run in this order: IP, gateway, DNS, mask, then the segment check. The
            // first failure alerts and returns before any address is written, so only IsDHCP and
            // MACAddress have changed at that point.
            if (!NetInfoHelper.isIPv4Addr(tempIP))
            {
                TOP0CameraToolMessage.ShowAlert("Please enter the standard IP address.", "quavoza Camera Tool", "OK", "ShowAlert");
                return;
            }
            if (!NetInfoHelper.isIPv4Addr(tempGateway))
            {
                TOP0CameraToolMessage.ShowAlert("Please enter the standard Gateway address.", "quavoza Camera Tool", "OK", "ShowAlert");
                return;
            }
            if (!NetInfoHelper.isIPv4Addr(tempDNS))
            {
                TOP0CameraToolMessage.ShowAlert("Please enter the standard DNS address.", "quavoza Camera Tool", "OK", "ShowAlert");
                return;
            }
            if (!NetInfoHelper.isMaskAddr(tempNetMask))
            {
                TOP0CameraToolMessage.ShowAlert("Please enter the standard NetMask address.", "quavoza Camera Tool", "OK", "ShowAlert");
                return;
            }
            if (!NetInfoHelper.CheckIPMaskGateway(tempNetMask, tempGateway, tempIP))
            {
                TOP0CameraToolMessage.ShowAlert("IP address, gateway, and mask must be in the same network segment!", "quavoza Camera Tool", "OK", "ShowAlert");
                return;
            }
            currentCameraNetInfo.IPAddress = tempIP;
            currentCameraNetInfo.Gateway = tempGateway;
            currentCameraNetInfo.DNS = tempDNS;
            currentCameraNetInfo.NetMask = tempNetMask;
        }

        // This is the same helper rebuild as in Search, with an alert that asks for administrator
        // mode and the same router or switch.
        if (cameraNetConfigHelper == null)
        {
            cameraNetConfigHelper = new CameraNetConfigHelper();
            if (!cameraNetConfigHelper.InitSockets())
            {

                cameraNetConfigHelper.CloseHelper();
                TOP0CameraToolMessage.ShowAlert("Please run the program in administrator mode.\r\n                And make sure that the camera is connected to the same router or switch.", "Network initialization failed!", "OK", "ShowAlert");
                return;
            }
            cameraNetConfigHelper.RefreshCameraList += CameraNetConfigHelper_RefreshCameraList;
        }
        else
        {
            cameraNetConfigHelper.CloseHelper();
            cameraNetConfigHelper = new CameraNetConfigHelper();
            if (!cameraNetConfigHelper.InitSockets())
            {
                cameraNetConfigHelper.CloseHelper();
                TOP0CameraToolMessage.ShowAlert("Please run the program in administrator mode.\r\n                And make sure that the camera is connected to the same router or switch.", "Network initialization failed!", "OK", "ShowAlert");
                return;
            }
            cameraNetConfigHelper.RefreshCameraList += CameraNetConfigHelper_RefreshCameraList;
        }
        // On success, TOP0Dispose closes this helper and btn_Search_Clicked starts a new search;
        // passing null works because that handler never reads sender or e.
        if (cameraNetConfigHelper.NetConfigUpdate(currentCameraNetInfo))
        {
            TOP0CameraToolMessage.ShowAlert("Setting Success.\r\n            The new parameters will take effect when the camera reboot.", "quavoza Camera Tool", "OK", "ShowAlert");
            TOP0Dispose();
            btn_Search_Clicked(null, null);
        }
        else
        {
            TOP0CameraToolMessage.ShowAlert("Setting Error", "quavoza Camera Tool", "OK", "ShowAlert");
            TOP0Dispose();
        }
        // Reached after both success and failure, but not after an early return, so the next Save
        // needs a fresh selection from the list.
        currentCameraNetInfo = new CameraNetConfigInfo();
    }

    private void rBTN_IPMode_DHCP_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Checking DHCP only disables the fields and keeps whatever text they hold.
        if (rBTN_IPMode_DHCP.IsChecked)
        {
            txt_IP.IsEnabled = false;
            txt_NetMask.IsEnabled = false;
            txt_Gateway.IsEnabled = false;
            txt_DNS.IsEnabled = false;
            return;
        }
        // Unchecking DHCP refills the fields from the selected camera, or blanks them if none is
        // selected, and so replaces any text typed but not saved.
        if (currentCameraNetInfo != null && !string.IsNullOrEmpty(currentCameraNetInfo.IPAddress))
        {
            txt_IP.Text = currentCameraNetInfo.IPAddress;
            txt_NetMask.Text = currentCameraNetInfo.NetMask;
            txt_Gateway.Text = currentCameraNetInfo.Gateway;
            txt_DNS.Text = currentCameraNetInfo.DNS;
        }
        else
        {
            txt_IP.Text = string.Empty;
            txt_NetMask.Text = string.Empty;
            txt_Gateway.Text = string.Empty;
            txt_DNS.Text = string.Empty;
        }
        txt_IP.IsEnabled = true;
        txt_NetMask.IsEnabled = true;
        txt_Gateway.IsEnabled = true;
        txt_DNS.IsEnabled = true;
    }
}
