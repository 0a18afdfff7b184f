// Stand-in for the camera, the device the app drives; not the camera's firmware.
// On 127.0.0.1 it serves the HTTP CGI (param.cgi: device, network, video and image conf, Basic authentication with the web user) and VISCA over TCP
// at its ptzport, RTSP at its rtspport, the UDP search, the upgrade port, and keeps the state that they read and change. Started by Program.cs or in-process by the tests.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace quavoza.top0CameraTool.Stubs
{
    public partial class CameraStandIn
    {
        public string WebUser = "admin";
        public string WebPassword = "admin";
        public int HttpPort { get; private set; }
        public int RebootCount { get; private set; }

        //The Authorization header of the web user (HTTP CGI, and RTSP where rtsp_auth_en is on)
        string BasicAuthorization => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{WebUser}:{WebPassword}"));

        //The answers of get_device_conf, get_network_conf and get_video_conf
        public readonly Dictionary<string, string> DeviceConf = new()
        {
            ["devname"] = "quavoza PTZ Camera",
            ["device_model"] = "F53.HI",
            ["soc_version"] = "v6.3.30",
            ["arm_version"] = "v7.2.10",
            ["device_id"] = "QZ5301A7C2",
            ["client_id"] = "C0FFEE0153",
        };

        public readonly Dictionary<string, string> NetworkConf = new()
        {
            ["ptzport"] = "0",
            ["udpport"] = "1259",
            ["onvif_en"] = "1",
            ["onvif_auth_en"] = "0",
            ["rtspport"] = "0",
            ["rtsp_auth_en"] = "0",
            ["rtmp1_en"] = "0",
            ["rtmp1_mrl"] = "rtmp://127.0.0.1/live/stream1",
            ["rtmp1_video_en"] = "1",
            ["rtmp1_audio_en"] = "0",
            ["rtmp2_en"] = "0",
            ["rtmp2_mrl"] = "rtmp://127.0.0.1/live/stream2",
            ["rtmp2_video_en"] = "1",
            ["rtmp2_audio_en"] = "0",
            ["srt_en"] = "0",
            ["srt_port"] = "9000",
            ["srt_passsid"] = "0",
            ["srt_passstr"] = "",
            ["srt_latency"] = "120",
        };

        public readonly Dictionary<string, string> VideoConf = new()
        {
            ["stream1_codec"] = "H264",
            ["stream1_resolution"] = "1920x1080",
            ["stream1_fps"] = "30",
            ["stream1_bitrate"] = "8192",
            ["stream2_codec"] = "H264",
            ["stream2_resolution"] = "640x360",
            ["stream2_fps"] = "30",
            ["stream2_bitrate"] = "1024",
        };

        public readonly Dictionary<string, string> ImageConf = new()
        {
            ["bright"] = "7",
            ["contrast"] = "7",
            ["saturation"] = "7",
            ["sharpness"] = "5",
            ["hue"] = "7",
        };

        readonly object stateLock = new object();

        public void Start()
        {
            HttpPort = HttpStandIn.Start(HandleCgi);
            StartStreamListeners();
            StartSearchListener();
            StartUpgradeListener();
        }

        /// <summary>
        /// A reboot starts the VISCA and RTSP listeners again at the ports of the network conf
        /// </summary>
        void Reboot()
        {
            lock (stateLock)
            {
                RebootCount++;
                StopStreamListeners();
                StartStreamListeners();
            }
        }

        void HandleCgi(HttpListenerContext context)
        {
            if (context.Request.Url.AbsolutePath != "/cgi-bin/param.cgi")
            {
                HttpStandIn.Reply(context, 404, "Not Found");
                return;
            }
            if (context.Request.Headers["Authorization"] != BasicAuthorization)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"camera\"");
                HttpStandIn.Reply(context, 401, "Unauthorized");
                return;
            }

            string[] args = context.Request.Url.Query.TrimStart('?').Split('&');
            lock (stateLock)
            {
                switch (args[0])
                {
                    case "get_device_conf":
                        HttpStandIn.Reply(context, 200, Format(DeviceConf));
                        return;
                    case "get_network_conf":
                        HttpStandIn.Reply(context, 200, Format(NetworkConf));
                        return;
                    case "get_video_conf":
                        HttpStandIn.Reply(context, 200, Format(VideoConf));
                        return;
                    case "get_image_conf":
                        HttpStandIn.Reply(context, 200, Format(ImageConf));
                        return;
                    case "post_image_value" when args.Length == 3 && ImageConf.ContainsKey(args[1]) && int.TryParse(args[2], out int value) && value >= 0 && value <= 14:
                        ImageConf[args[1]] = value.ToString();
                        HttpStandIn.Reply(context, 200, "{\"result\":\"success\"}");
                        return;
                    case "post_network_other_conf":
                        string form = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                        foreach (string pair in form.Split('&', StringSplitOptions.RemoveEmptyEntries))
                        {
                            int split = pair.IndexOf('=');
                            if (split > 0)
                            {
                                NetworkConf[pair[..split]] = WebUtility.UrlDecode(pair[(split + 1)..]);
                            }
                        }
                        HttpStandIn.Reply(context, 200, "{\"result\":\"success\"}");
                        return;
                    case "post_reboot":
                        Reboot();
                        HttpStandIn.Reply(context, 200, "{\"result\":\"success\"}");
                        return;
                }
            }
            HttpStandIn.Reply(context, 404, "Not Found");
        }

        static string Format(Dictionary<string, string> conf)
        {
            return string.Concat(conf.Select(item => $"{item.Key}=\"{item.Value}\"\n"));
        }

        /// <summary>
        /// Serve each client of the port of 127.0.0.1 (0: a free one) on its own thread
        /// </summary>
        TcpListener Listen(int port, Action<TcpClient> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        var client = listener.AcceptTcpClient();
                        lock (stateLock)
                        {
                            streamClients.Add(client);
                        }
                        new Thread(() =>
                        {
                            try
                            {
                                serve(client);
                            }
                            catch (Exception)
                            {
                            }
                            client.Dispose();
                        }) { IsBackground = true }.Start();
                    }
                }
                catch (Exception ex) when (ex is SocketException or InvalidOperationException)
                {
                    //stopped
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        readonly List<TcpListener> streamListeners = new();
        readonly List<TcpClient> streamClients = new();

        /// <summary>
        /// VISCA and RTSP at the ports of the network conf; a port of 0 takes a free one and writes it into the conf
        /// </summary>
        void StartStreamListeners()
        {
            foreach (var (confKey, serve) in new (string, Action<TcpClient>)[] { ("ptzport", ServeVisca), ("rtspport", ServeRtsp) })
            {
                var listener = Listen(int.Parse(NetworkConf[confKey]), serve);
                NetworkConf[confKey] = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
                streamListeners.Add(listener);
            }
        }

        void StopStreamListeners()
        {
            streamListeners.ForEach(listener => listener.Stop());
            streamClients.ForEach(client => client.Dispose());
            streamListeners.Clear();
            streamClients.Clear();
        }
    }
}
