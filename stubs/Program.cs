// Starts the stand-ins on 127.0.0.1 and prints their ports: the camera (what the app drives) and the vendor's server.
using quavoza.top0CameraTool.Stubs;

var camera = new CameraStandIn();
camera.Start();
Console.WriteLine($"Camera stand-in: add the camera 127.0.0.1, HTTP port {camera.HttpPort}, web user {camera.WebUser} / {camera.WebPassword}");
Console.WriteLine($"  VISCA TCP port {camera.NetworkConf["ptzport"]}, RTSP port {camera.NetworkConf["rtspport"]} (streams /1 and /2)");
Console.WriteLine($"  search UDP port {CameraStandIn.SearchPort}: start the app with TOP0_SEARCH_ADDRESS=127.0.0.1");
Console.WriteLine($"  upgrade TCP port {CameraStandIn.UpgradePort}");

var server = new VendorServerStandIn();
server.Start();
Console.WriteLine($"Vendor server stand-in: start the app with TOP0_SERVER_HOST=http://127.0.0.1:{server.Port}");
Console.WriteLine("Press Ctrl+C to stop.");
Thread.Sleep(Timeout.Infinite);
