// Stand-in for the camera: its answer to the UDP search of CameraNetConfigHelper, and the network setting
// addressed to its MAC and device id. It listens on 127.0.0.1 only; a setting changes what the next search shows.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace quavoza.top0CameraTool.Stubs
{
    public partial class CameraStandIn
    {
        public const int SearchPort = 52280;

        public readonly Dictionary<string, object> SearchInfo = new()
        {
            ["MACAddress"] = "DC:6D:B2:53:01:A7",
            ["IsDHCP"] = false,
            ["IPAddress"] = "127.0.0.1",
            ["NetMask"] = "255.0.0.0",
            ["Gateway"] = "127.0.0.1",
            ["DNS"] = "127.0.0.1",
        };

        void StartSearchListener()
        {
            var udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, SearchPort));
            new Thread(() =>
            {
                while (true)
                {
                    IPEndPoint remote = null;
                    byte[] answer = HandleSearch(udpClient.Receive(ref remote));
                    if (answer != null)
                    {
                        udpClient.Send(answer, answer.Length, remote);
                    }
                }
            }) { IsBackground = true }.Start();
        }

        byte[] HandleSearch(byte[] bytes)
        {
            JObject message;
            try
            {
                message = JObject.Parse(Encoding.UTF8.GetString(bytes));
            }
            catch (Exception)
            {
                return null;
            }
            lock (stateLock)
            {
                var answer = JObject.FromObject(SearchInfo);
                answer["DeviceId"] = DeviceConf["device_id"];
                answer["ClientId"] = DeviceConf["client_id"];
                answer["CameraModel"] = DeviceConf["device_model"];
                answer["Version"] = DeviceConf["soc_version"];
                switch ((string)message["cmd"])
                {
                    case "search":
                        answer["cmd"] = "search_answer";
                        return Encoding.UTF8.GetBytes(answer.ToString());
                    case "set" when string.Equals((string)message["MACAddress"], (string)SearchInfo["MACAddress"], StringComparison.OrdinalIgnoreCase)
                        && (string)message["DeviceId"] == DeviceConf["device_id"]:
                        SearchInfo["IsDHCP"] = (bool)message["IsDHCP"];
                        if (!(bool)message["IsDHCP"])
                        {
                            foreach (string key in new[] { "IPAddress", "NetMask", "Gateway", "DNS" })
                            {
                                SearchInfo[key] = (string)message[key];
                            }
                        }
                        return Encoding.UTF8.GetBytes(new JObject { ["cmd"] = "set_answer", ["MACAddress"] = (string)SearchInfo["MACAddress"], ["DeviceId"] = DeviceConf["device_id"], ["result"] = "success" }.ToString());
                }
            }
            return null;
        }
    }
}
