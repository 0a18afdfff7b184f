/*
 * Holds the app-wide state that pages share as static fields: the camera controller, the selected
 * camera, the saved camera list, a connection flag and the current page. The constructor loads the
 * saved configuration before it creates MainPage, so the camera list is already filled when the
 * first page is built. While loading, every camera's preset-position array is brought up to 51
 * entries named "0" to "50", and any stored entries stay at their indices. SaveConfig writes the
 * list back, and OnSleep calls it whenever the app goes to the background.
 */
using quavoza.top0CameraTool.CameraApi.OSD;
using quavoza.top0CameraTool.CameraApi.Preset;
using quavoza.top0CameraTool.DeviceFunction.APP;
using quavoza.top0CameraTool.Models.Camera;
using quavoza.top0CameraTool.Models.Universal;
using quavoza.top0CameraTool.TOP0CommonTools;

namespace quavoza.top0CameraTool
{
    public partial class App : Application
    {
        public static bool isTOP0Camera = false;

        //摄像头控制器
        public static CameraController cameraController = new();

        //当前选中的摄像头
        public static CameraInfo currentSelectCamera = null;

        //摄像机列表
        public static List<CameraInfo> cameraList = new();

        //按钮是否可用
        public static bool isConnect = false;

        //当前显示页面
        public static ShowPageEnum currentShowEnum = ShowPageEnum.None;
        /// <summary>
        /// The order matters: InitializeComponent loads the XAML resources, LoadConfig fills
        /// cameraList, and only then is MainPage built, so the page reads the loaded cameras and
        /// not the empty default.
        /// </summary>
        public App()
        {
            InitializeComponent();
            LoadConfig();

            MainPage = new MainPage();
        }

        /// <summary>
        /// The platform may end a backgrounded process without any further callback, so the list is
        /// written here to keep changes made since the last save.
        /// </summary>
        protected override void OnSleep()
        {
            base.OnSleep();
            //进入后台,保存配置文件
            SaveConfig();
        }

        /// <summary>
        /// Builds a new TOP0ConfigInfo that has only CameraList set, so any other property of the
        /// saved object keeps its default. It is public and static so other code can save straight
        /// after changing the list instead of waiting for OnSleep.
        /// </summary>
        public static void SaveConfig()
        {
            ConfigHelper.SaveConfig(new TOP0ConfigInfo
            {
                CameraList = cameraList
            });
        }

        /// <summary>
        /// When ConfigHelper.LoadConfig returns null, nothing changes and cameraList stays the
        /// empty list made by the field initializer.
        /// </summary>
        private void LoadConfig()
        {
            var configInfo = ConfigHelper.LoadConfig();
            if (configInfo != null)
            {
                cameraList = configInfo.CameraList;

                // Each camera is normalized in place, so after this loop every camera has a
                // position array with at least 51 entries that later preset code can index.
                for (int i = 0; i < cameraList.Count; i++)
                {
                    // A camera saved without position data gets a fresh array of 51 entries, each
                    // named by its own index.
                    if (cameraList[i].CameraPositionInfo == null)
                    {
                        cameraList[i].CameraPositionInfo = new[]
                        {
                            new CameraPositionInfo {PositionName = "0"},
                            new CameraPositionInfo {PositionName = "1"},
                            new CameraPositionInfo {PositionName = "2"},
                            new CameraPositionInfo {PositionName = "3"},
                            new CameraPositionInfo {PositionName = "4"},
                            new CameraPositionInfo {PositionName = "5"},
                            new CameraPositionInfo {PositionName = "6"},
                            new CameraPositionInfo {PositionName = "7"},
                            new CameraPositionInfo {PositionName = "8"},
                            new CameraPositionInfo {PositionName = "9"},
                            new CameraPositionInfo {PositionName = "10"},
                            new CameraPositionInfo {PositionName = "11"},
                            new CameraPositionInfo {PositionName = "12"},
                            new CameraPositionInfo {PositionName = "13"},
                            new CameraPositionInfo {PositionName = "14"},
                            new CameraPositionInfo {PositionName = "15"},
                            new CameraPositionInfo {PositionName = "16"},
                            new CameraPositionInfo {PositionName = "17"},
                            new CameraPositionInfo {PositionName = "18"},
                            new CameraPositionInfo {PositionName = "19"},
                            new CameraPositionInfo {PositionName = "20"},
                            new CameraPositionInfo {PositionName = "21"},
                            new CameraPositionInfo {PositionName = "22"},
                            new CameraPositionInfo {PositionName = "23"},
                            new CameraPositionInfo {PositionName = "24"},
                            new CameraPositionInfo {PositionName = "25"},
                            new CameraPositionInfo {PositionName = "26"},
                            new CameraPositionInfo {PositionName = "27"},
                            new CameraPositionInfo {PositionName = "28"},
                            new CameraPositionInfo {PositionName = "29"},
                            new CameraPositionInfo {PositionName = "30"},
                            new CameraPositionInfo {PositionName = "31"},
                            new CameraPositionInfo {PositionName = "32"},
                            new CameraPositionInfo {PositionName = "33"},
                            new CameraPositionInfo {PositionName = "34"},
                            new CameraPositionInfo {PositionName = "35"},
                            new CameraPositionInfo {PositionName = "36"},
                            new CameraPositionInfo {PositionName = "37"},
                            new CameraPositionInfo {PositionName = "38"},
                            new CameraPositionInfo {PositionName = "39"},
                            new CameraPositionInfo {PositionName = "40"},
                            new CameraPositionInfo {PositionName = "41"},
                            new CameraPositionInfo {PositionName = "42"},
                            new CameraPositionInfo {PositionName = "43"},
                            new CameraPositionInfo {PositionName = "44"},
                            new CameraPositionInfo {PositionName = "45"},
                            new CameraPositionInfo {PositionName = "46"},
                            new CameraPositionInfo {PositionName = "47"},
                            new CameraPositionInfo {PositionName = "48"},
                            new CameraPositionInfo {PositionName = "49"},
                            new CameraPositionInfo {PositionName = "50"}
                        };
                    }
                    else if (cameraList[i].CameraPositionInfo.Length < 51)
                    {
                        // A shorter array is padded and not replaced. For example, a stored array
                        // of 17 entries fills indices 0 to 16 of this new array, and indices 17 to
                        // 50 keep their default names "17" to "50". Arrays that already have 51 or
                        // more entries fail the length test and are left as they are.
                        var newArray = new[]
                        {
                            new CameraPositionInfo {PositionName = "0"},
                            new CameraPositionInfo {PositionName = "1"},
                            new CameraPositionInfo {PositionName = "2"},
                            new CameraPositionInfo {PositionName = "3"},
                            new CameraPositionInfo {PositionName = "4"},
                            new CameraPositionInfo {PositionName = "5"},
                            new CameraPositionInfo {PositionName = "6"},
                            new CameraPositionInfo {PositionName = "7"},
                            new CameraPositionInfo {PositionName = "8"},
                            new CameraPositionInfo {PositionName = "9"},
                            new CameraPositionInfo {PositionName = "10"},
                            new CameraPositionInfo {PositionName = "11"},
                            new CameraPositionInfo {PositionName = "12"},
                            new CameraPositionInfo {PositionName = "13"},
                            new CameraPositionInfo {PositionName = "14"},
                            new CameraPositionInfo {PositionName = "15"},
                            new CameraPositionInfo {PositionName = "16"},
                            new CameraPositionInfo {PositionName = "17"},
                            new CameraPositionInfo {PositionName = "18"},
                            new CameraPositionInfo {PositionName = "19"},
                            new CameraPositionInfo {PositionName = "20"},
                            new CameraPositionInfo {PositionName = "21"},
                            new CameraPositionInfo {PositionName = "22"},
                            new CameraPositionInfo {PositionName = "23"},
                            new CameraPositionInfo {PositionName = "24"},
                            new CameraPositionInfo {PositionName = "25"},
                            new CameraPositionInfo {PositionName = "26"},
                            new CameraPositionInfo {PositionName = "27"},
                            new CameraPositionInfo {PositionName = "28"},
                            new CameraPositionInfo {PositionName = "29"},
                            new CameraPositionInfo {PositionName = "30"},
                            new CameraPositionInfo {PositionName = "31"},
                            new CameraPositionInfo {PositionName = "32"},
                            new CameraPositionInfo {PositionName = "33"},
                            new CameraPositionInfo {PositionName = "34"},
                            new CameraPositionInfo {PositionName = "35"},
                            new CameraPositionInfo {PositionName = "36"},
                            new CameraPositionInfo {PositionName = "37"},
                            new CameraPositionInfo {PositionName = "38"},
                            new CameraPositionInfo {PositionName = "39"},
                            new CameraPositionInfo {PositionName = "40"},
                            new CameraPositionInfo {PositionName = "41"},
                            new CameraPositionInfo {PositionName = "42"},
                            new CameraPositionInfo {PositionName = "43"},
                            new CameraPositionInfo {PositionName = "44"},
                            new CameraPositionInfo {PositionName = "45"},
                            new CameraPositionInfo {PositionName = "46"},
                            new CameraPositionInfo {PositionName = "47"},
                            new CameraPositionInfo {PositionName = "48"},
                            new CameraPositionInfo {PositionName = "49"},
                            new CameraPositionInfo {PositionName = "50"}
                        };


                        // The copy runs only over the old length, which is below 51, so it can
                        // never write past the end of newArray; stored entries, with their own
                        // names, overwrite the defaults at the same index.
                        for (int j = 0; j < cameraList[i].CameraPositionInfo.Length; j++)
                        {
                            newArray[j] = cameraList[i].CameraPositionInfo[j];
                        }

                        // The camera object itself is changed and cameraList still refers to it,
                        // so the padded array is written out on the next SaveConfig.
                        cameraList[i].CameraPositionInfo = newArray;
                    }
                }
            }
        }

        //页面枚举
        public enum ShowPageEnum
        {
            /// <summary>
            /// None has the value 0 and is the starting value of currentShowEnum, before any page
            /// has been chosen. The other members take their values from their order here, so
            /// inserting a member changes the values of all the members after it.
            /// </summary>
            None,
            PTZ,
            Preset,
            OSD,
            Image,
            CameraList,
            CameraIPConfig,
            Upgrade,
            NdiAndWeb,
            VideoRecord,
            Support,
            Livestream,
            /// <summary>
            /// Being the last member, ControlProtocol has the highest value, 12; adding a member
            /// after it leaves the values of the existing members unchanged.
            /// </summary>
            ControlProtocol,
        }
    }
}
