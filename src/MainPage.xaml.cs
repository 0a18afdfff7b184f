/*
 * Hosts the main screen: a camera picker, a navigation menu and a bordered area whose content is
 * swapped among page views built once in the constructor. State is shared with the rest of the app
 * through static fields on App (camera list, selected camera, connection flag, current page).
 * Other code reaches this page through TOP0CameraToolMessage: named callbacks registered here show
 * alerts and rebuild the camera list. Selecting a camera tries to connect and then broadcasts
 * "CameraChange". Choosing a menu entry records the page and broadcasts "CameraChange" then
 * "PageChange". A background check for a newer app version runs three seconds after start-up.
 */
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific;
using quavoza.top0CameraTool.Models.Camera;
using quavoza.top0CameraTool.Models.Universal;
using quavoza.top0CameraTool.TOP0CommonTools;
using quavoza.top0CameraTool.Views;

namespace quavoza.top0CameraTool
{
    public partial class MainPage : ContentPage
    {
        /// <summary>
        /// Shown in the update prompts and compared, ignoring case, with the latest version the
        /// server reports.
        /// </summary>
        static readonly string top0CameraToolVersion = "7.07.001";




        /// <summary>
        /// Each view is created once and reused, so a view keeps its state when the user navigates
        /// away and back; ShowPageEnum.None has no entry.
        /// </summary>
        Dictionary<App.ShowPageEnum, ContentView> pageViewsDict = new Dictionary<App.ShowPageEnum, ContentView>();

        public MainPage()
        {
            InitializeComponent();

            App.Current.UserAppTheme = AppTheme.Light;

            // On iOS the picker reports a selection only when the user finishes with it, so
            // scrolling the wheel does not start a connection at each step.
            picker_SelectCamera.On<iOS>().SetUpdateMode(UpdateMode.WhenFinished);
            // Fills the picker with the placeholder entry before any camera is chosen.
            RefreshingCameraList();
            // RadioButton_CheckedChanged matches the lowercased menu text against fixed strings,
            // so renaming an entry here needs the matching case changed there.
            cView_NavigationItems.ItemsSource = new List<Models.APP.NavigationItemModel>
            {
                    new Models.APP.NavigationItemModel { Icon="\ue687",Text="PTZ"},
                    new Models.APP.NavigationItemModel { Icon="\ue638",Text="Preset"},
                    new Models.APP.NavigationItemModel { Icon="\ue67a",Text="OSD"},
                    new Models.APP.NavigationItemModel { Icon="\ue886",Text="Image"},
                    new Models.APP.NavigationItemModel { Icon="\ue612",Text="Camera List"},
                    new Models.APP.NavigationItemModel { Icon="\ue63b",Text="Camera IP Config"},
                    new Models.APP.NavigationItemModel { Icon="\ue629",Text="Livestream"},
                    new Models.APP.NavigationItemModel { Icon="\uee36",Text="Control Protocol"},
                    new Models.APP.NavigationItemModel { Icon="\uea3a",Text="Video Record"},
                    new Models.APP.NavigationItemModel { Icon="\ue62d",Text="NDI"},
                    new Models.APP.NavigationItemModel { Icon="\ue643",Text="Upgrade"},
                    new Models.APP.NavigationItemModel { Icon="\ue626",Text="Support"},
            };

            pageViewsDict.Add(App.ShowPageEnum.PTZ, new View_PTZControl());
            pageViewsDict.Add(App.ShowPageEnum.Preset, new View_Preset());
            pageViewsDict.Add(App.ShowPageEnum.OSD, new View_OSDControl());
            pageViewsDict.Add(App.ShowPageEnum.Image, new View_ImageSetting());
            pageViewsDict.Add(App.ShowPageEnum.CameraList, new View_CameraList());
            pageViewsDict.Add(App.ShowPageEnum.CameraIPConfig, new View_CameraIPConfig());
            pageViewsDict.Add(App.ShowPageEnum.Upgrade, new View_CameraFirmwareUpgrade());
            // The menu entry "NDI" leads to this view.
            pageViewsDict.Add(App.ShowPageEnum.NdiAndWeb, new View_NDIAndWeb());
            pageViewsDict.Add(App.ShowPageEnum.VideoRecord, new View_LocalVideoRecord());
            pageViewsDict.Add(App.ShowPageEnum.Support, new View_Support());
            pageViewsDict.Add(App.ShowPageEnum.Livestream, new View_Livestream());
            pageViewsDict.Add(App.ShowPageEnum.ControlProtocol, new View_ControlProtocol());

            //Add message display callback position
            TOP0CameraToolMessage.RegisterAlert(ShowMessage, "ShowAlert");
            // The string keys are the names other code uses to reach these callbacks through
            // TOP0CameraToolMessage.
            TOP0CameraToolMessage.RegisterAlert_HaveReturn(ShowMessage_HaveReturn, "ShowAlertHaveReturn");
            TOP0CameraToolMessage.RegisterNotifyEvent(RefreshingCameraList, "RefreshingCameraList");

            //Check for version updates
            ThreadPool.QueueUserWorkItem(a => {
                // CheckTOP0UpdateMsg blocks with sleeps and network calls, so it runs on a pool
                // thread after a delay rather than on the UI thread.
                Thread.Sleep(3000);
                CheckTOP0UpdateMsg();
            }, "a");

        }

        /// <summary>
        /// Refresh the drop-down list of the camera list.
        /// In multi-thread mode, use the queue operation of the control to refresh
        /// </summary>
        void RefreshingCameraList()
        {
            //Disconnect
            App.currentSelectCamera = null;
            // The list is about to change, so any existing connection is dropped first; picker
            // indexes would otherwise point at the wrong cameras.
            App.isConnect = false;

            // The list can be refreshed from any thread through the notify event, so the picker is
            // only touched on the UI dispatcher.
            this.Dispatcher.Dispatch(() =>
            {
                // Index 0 is a placeholder and camera i sits at index i + 1; with two cameras the
                // picker has three items.
                var items = new List<string> { "Please select camera" };
                if (App.cameraList != null && App.cameraList.Count > 0)
                {
                    foreach (var item in App.cameraList)
                    {
                        items.Add($"{item.CameraName} [ip:{item.CameraAddress}]");
                    }
                }

                picker_SelectCamera.ItemsSource = items;
                // If this changes the selection, the selection handler runs with index 0, so it
                // only clears the connection and broadcasts "CameraChange".
                picker_SelectCamera.SelectedIndex = 0;
            });
        }


        /// <summary>
        /// DisplayAlert returns true when OK is pressed and false for Cancel.
        /// </summary>
        async Task<bool> ShowMessage_HaveReturn(string title, string msg)
        {
            return await DisplayAlert(title, msg, "OK", "Cancel");
        }
        async void ShowMessage(string title, string msg, string btn)
        {
            await DisplayAlert(title, msg, btn);
        }

        private void RadioButton_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            // CheckedChanged fires both for the button being checked and for the one losing its
            // check; only the checked one acts.
            if (e.Value)
            {
                if (sender is RadioButton rb)
                {
                    //Nav Button Check Change
                    var pageEnum = App.ShowPageEnum.None;
                    switch (rb.Content.ToString().ToLower())
                    {
                        case "ptz":
                            pageEnum = App.ShowPageEnum.PTZ; break;
                        case "preset":
                            pageEnum = App.ShowPageEnum.Preset; break;
                        case "osd":
                            pageEnum = App.ShowPageEnum.OSD; break;
                        case "image":
                            pageEnum = App.ShowPageEnum.Image; break;
                        case "camera list":
                            pageEnum = App.ShowPageEnum.CameraList; break;
                        case "camera ip config":
                            pageEnum = App.ShowPageEnum.CameraIPConfig; break;
                        case "upgrade":
                            pageEnum = App.ShowPageEnum.Upgrade; break;
                        case "livestream":
                            pageEnum = App.ShowPageEnum.Livestream; break;
                        case "ndi":
                            pageEnum = App.ShowPageEnum.NdiAndWeb; break;
                        case "video record":
                            pageEnum = App.ShowPageEnum.VideoRecord; break;
                        case "control protocol":
                            pageEnum = App.ShowPageEnum.ControlProtocol; break;
                        case "support":
                            pageEnum = App.ShowPageEnum.Support; break;
                        default:
                            // Unknown text falls back to the PTZ page.
                            pageEnum = App.ShowPageEnum.PTZ; break;
                    }

                    App.currentShowEnum = pageEnum;

                    // The border keeps its current content when no view exists for the page.
                    if (pageViewsDict.ContainsKey(pageEnum))
                    {
                        mainBorder.Content = pageViewsDict[pageEnum];
                    }

                    //Message for Change: Used to notify the page of the camera information change
                    TOP0CameraToolMessage.InvokeNotifyEvent("CameraChange");

                    //Message for Page Change: 
                    TOP0CameraToolMessage.InvokeNotifyEvent("PageChange");
                }
            }
        }


        /// <summary>
        /// Tries up to three times, 500 ms apart, and blocks the calling thread meanwhile; only the
        /// alerts and the browser launch are sent to the main thread.
        /// </summary>
        public void CheckTOP0UpdateMsg()
        {
            //Version information for obtaining files
            var versionInfo = TOP0ServerHelper.GetVersionMsg();
            if (versionInfo == null)
            {
                Thread.Sleep(500);
                versionInfo = TOP0ServerHelper.GetVersionMsg();
                if (versionInfo == null)
                {
                    Thread.Sleep(500);
                    versionInfo = TOP0ServerHelper.GetVersionMsg();
                }
            }

            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (versionInfo != null)
                {
                    // When the server says an update is needed, the alert warns that functions are
                    // disabled and the download page is opened.
                    if (versionInfo.NeedUpdate)
                    {
                        TOP0CameraToolMessage.ShowAlert($"New version found : {versionInfo.LatestVersion}\r\nCurrent version : {top0CameraToolVersion}\r\n\r\nPlease note that the current version has expired and some functions are disabled.\r\n\r\nPlease go to https://www.vendor.example to download the latest version of this APP.", "quavoza Camera Tool", "OK", "ShowAlert");

                        //Open the Download Page
                        Uri uri = new Uri("https://www.vendor.example/Download");
                        // Not awaited, so the browser opens while the alert is still showing.
                        Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                    }
                    else
                    {
                        // Any difference prompts, not only a higher server version; a matching
                        // version shows nothing.
                        if (String.Compare(versionInfo.LatestVersion, top0CameraToolVersion, true) != 0)
                        {
                            //Download available prompt
                            TOP0CameraToolMessage.ShowAlert($"New version found:{versionInfo.LatestVersion}\r\nCurrent version : {top0CameraToolVersion}\r\n\r\nPlease go to https://www.vendor.example to download the latest version of this APP.", "quavoza Camera Tool", "OK", "ShowAlert");

                            //Open the Download Page
                            Uri uri = new Uri("https://www.vendor.example/Download");
                            Browser.Default.OpenAsync(uri, BrowserLaunchMode.SystemPreferred);
                        }

                    }
                }
            });
        }





        private void picker_SelectCamera_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The index is -1 while the picker has no selection, for example after its items are
            // replaced.
            if (picker_SelectCamera.SelectedIndex < 0) return;

            App.currentSelectCamera = null;
            App.isConnect = false;
            // Index 0 is the placeholder; index n is used only if the list has at least n cameras,
            // so with two cameras index 2 picks cameraList[1].
            if (picker_SelectCamera.SelectedIndex != 0 && App.cameraList.Count >= picker_SelectCamera.SelectedIndex)
            {
                CameraInfo camera = App.cameraList[picker_SelectCamera.SelectedIndex - 1];

                // The camera is passed by reference, so a successful connection may replace the
                // instance; the null check below covers that.
                if (App.cameraController.InitConnection(ref camera))
                {
                    // A camera counts as TOP0 when its model, in upper case, contains ".HI" or
                    // "FT".
                    App.isTOP0Camera = camera.CameraVersionInfo.CameraModel.ToUpper().Contains(".HI") || camera.CameraVersionInfo.CameraModel.ToUpper().Contains("FT");//.HI and FT models are treated as QUAVOZA cameras

                    if (camera != null && camera.TOPProperty == null)
                        camera.TOPProperty = new CameraTOPProperty();

                    App.currentSelectCamera = camera;
                    App.isConnect = true;
                    App.cameraController.isConnect = true;
                }
                else
                {
                    // Resetting to the placeholder re-enters this handler with index 0, which
                    // clears the state and broadcasts "CameraChange" before this call does the
                    // same.
                    picker_SelectCamera.SelectedIndex = 0;
                }
            }

            //Message for notification
            TOP0CameraToolMessage.InvokeNotifyEvent("CameraChange");
        }
    }
}
