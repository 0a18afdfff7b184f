using System.Runtime.CompilerServices;
using quavoza.top0CameraTool.DeviceFunction.APP;
using quavoza.top0CameraTool.Models.Camera;
using quavoza.top0CameraTool.Stubs;
using Xunit;

//The tests share one camera stand-in: they run one after another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace quavoza.top0CameraTool.Tests
{
    /// <summary>
    /// Starts the stand-ins before any test, and points the app's settings at this machine
    /// </summary>
    static class StandIns
    {
        /// <summary>
        /// Set once by Start and shared by every test.
        /// </summary>
        public static CameraStandIn Camera;
        public static VendorServerStandIn VendorServer;

        /// <summary>
        /// Runs once when the test assembly loads, before any test.
        /// </summary>
        [ModuleInitializer]
        internal static void Start()
        {
            Environment.SetEnvironmentVariable("TOP0_SEARCH_ADDRESS", "127.0.0.1");
            Camera = new CameraStandIn();
            Camera.Start();
            VendorServer = new VendorServerStandIn();
            VendorServer.Start();
            // Set only after Start, when the vendor server's port is known.
            Environment.SetEnvironmentVariable("TOP0_SERVER_HOST", $"http://127.0.0.1:{VendorServer.Port}");
        }

        /// <summary>
        /// The camera as the Camera List page saves it
        /// </summary>
        public static CameraInfo CameraInfo(string webPassword = "admin")
        {
            return new CameraInfo { CameraName = "Stand-in", CameraAddress = "127.0.0.1", CameraPort = Camera.HttpPort, WebUIUid = "admin", WebUIPwd = webPassword };
        }

        /// <summary>
        /// Select the camera as MainPage does
        /// </summary>
        public static CameraController Connect(out CameraInfo camera)
        {
            var controller = new CameraController();
            camera = CameraInfo();
            // Asserts here, so every caller starts from a connected controller.
            Assert.True(controller.InitConnection(ref camera));
            return controller;
        }
    }
}
