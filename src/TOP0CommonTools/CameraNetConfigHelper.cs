using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using quavoza.top0CameraTool.Models.CameraIPConfig;

namespace quavoza.top0CameraTool.TOP0CommonTools
{
    /// <summary>
    /// Searches the cameras of the network and sets their IP over UDP.
    /// The tool sends to the camera's search port at the address of the setting TOP0_SEARCH_ADDRESS (default broadcast),
    /// the cameras answer on the tool's port; every message is a JSON object with "cmd".
    /// </summary>
    public class CameraNetConfigHelper
    {
        public const int CameraSearchPort = 52280;
        public const int ToolPort = 52281;

        //How long the search gathers answers, and the setting waits for the camera's confirmation
        static readonly TimeSpan answerTime = TimeSpan.FromSeconds(2);

        public List<CameraNetConfigInfo> cameraList = new List<CameraNetConfigInfo>();
        public event Action RefreshCameraList;

        UdpClient udpClient;

        public bool InitSockets()
        {
            try
            {
                udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, ToolPort)) { EnableBroadcast = true };
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>
        /// Send the search and gather the answers into cameraList for a short while
        /// </summary>
        public bool SearchCameras()
        {
            try
            {
                Send(new JObject { ["cmd"] = "search" });
                foreach (var answer in ReceiveAnswers("search_answer"))
                {
                    var camera = answer.ToObject<CameraNetConfigInfo>();
                    //A new list each time, so that the page's list refreshes
                    cameraList = cameraList.Where(a => a.MACAddress != camera.MACAddress).Append(camera).ToList();
                    RefreshCameraList?.Invoke();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void ClearCameraList()
        {
            cameraList = new List<CameraNetConfigInfo>();
        }

        /// <summary>
        /// Send DHCP or the static IP, mask, gateway and DNS to the camera of the MAC and device id;
        /// true only when that camera confirms
        /// </summary>
        public bool NetConfigUpdate(CameraNetConfigInfo info)
        {
            try
            {
                var setting = JObject.FromObject(info);
                setting["cmd"] = "set";
                Send(setting);
                return ReceiveAnswers("set_answer").Any(answer => string.Equals((string)answer["MACAddress"], info.MACAddress, StringComparison.OrdinalIgnoreCase)
                    && (string)answer["DeviceId"] == info.DeviceId && (string)answer["result"] == "success");
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void CloseHelper()
        {
            udpClient?.Dispose();
            udpClient = null;
        }

        void Send(JObject message)
        {
            string searchAddress = Environment.GetEnvironmentVariable("TOP0_SEARCH_ADDRESS") ?? "255.255.255.255";
            byte[] bytes = Encoding.UTF8.GetBytes(message.ToString());
            udpClient.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Parse(searchAddress), CameraSearchPort));
        }

        /// <summary>
        /// The answers of the command that come until the answer time is over
        /// </summary>
        IEnumerable<JObject> ReceiveAnswers(string cmd)
        {
            DateTime endTime = DateTime.Now + answerTime;
            while (DateTime.Now < endTime)
            {
                udpClient.Client.ReceiveTimeout = Math.Max(1, (int)(endTime - DateTime.Now).TotalMilliseconds);
                byte[] bytes;
                try
                {
                    IPEndPoint remote = null;
                    bytes = udpClient.Receive(ref remote);
                }
                catch (SocketException)
                {
                    yield break;
                }
                JObject answer;
                try
                {
                    answer = JObject.Parse(Encoding.UTF8.GetString(bytes));
                }
                catch (Exception)
                {
                    continue;
                }
                if ((string)answer["cmd"] == cmd)
                {
                    yield return answer;
                }
            }
        }
    }
}
