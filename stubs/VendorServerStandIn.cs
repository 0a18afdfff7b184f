// Stand-in for the vendor's server (TOP0_SERVER_HOST), not the vendor's service: on 127.0.0.1 it answers the app's
// version check, the firmware calls (decrypting v, checking its MD5 signature, answering from its own small catalog,
// encrypted with RESPONSE_KEY and the request's time) and the knowledge base, from VendorServerData.json.
// The NDI and key calls belong to a licence server: this stand-in always refuses them. The ad page is blank.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace quavoza.top0CameraTool.Stubs
{
    public class VendorServerStandIn
    {
        public int Port { get; private set; }

        readonly JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "VendorServerData.json")));

        public void Start()
        {
            Port = HttpStandIn.Start(Handle);
        }

        /// <summary>
        /// The firmware image of a model of the catalog: its MODEL, SOC and ARM lines, then the image's body
        /// </summary>
        public byte[] FirmwareImage(string model)
        {
            var firmware = FindFirmware(model);
            if (firmware == null)
            {
                return null;
            }
            byte[] header = Encoding.ASCII.GetBytes($"MODEL:{firmware["model"]}\nSOC:{firmware["socVersion"]}\nARM:{firmware["armVersion"]}\n");
            byte[] body = new byte[100000];
            new Random(header.Sum(b => b)).NextBytes(body);
            return header.Concat(body).ToArray();
        }

        JObject FindFirmware(string model)
        {
            return data["firmware"].Children<JObject>().FirstOrDefault(firmware => string.Equals((string)firmware["model"], model, StringComparison.OrdinalIgnoreCase));
        }

        void Handle(HttpListenerContext context)
        {
            var query = context.Request.QueryString;
            switch (context.Request.Url.AbsolutePath)
            {
                case "/api/Version/GetLatestVersion":
                    bool needUpdate = !Version.TryParse(query["v"], out var version) || version < Version.Parse((string)data["oldestSupportedVersion"]);
                    ReplyJson(context, new JObject { ["LatestVersion"] = data["latestVersion"], ["NeedUpdate"] = needUpdate });
                    return;
                case "/api/CameraUpgrade/GetFirmwareMsg":
                    FirmwareCall(context, "ENCRYPTION_IV_1", "7C", "D7", false);
                    return;
                case "/api/CameraUpgrade/FirmwareChecker":
                    FirmwareCall(context, "ENCRYPTION_IV_2", "7A", "B7", true);
                    return;
                case "/api/CameraUpgrade/GetFirmwareFile":
                    FirmwareCall(context, "ENCRYPTION_IV_3", "7E", "F7", true);
                    return;
                case "/api/NDIActivate/GetNDIMsg":
                case "/api/NDIActivate/GetNDIInfo":
                case "/api/NDIActivate/GetNDIInfo2":
                case "/api/Version/GetKeys":
                    ReplyJson(context, Error(403, "Refused: this is a stand-in of the licence server, it activates nothing."));
                    return;
                case "/api/Knowledge/GetTypeList":
                    var types = data["knowledge"].Children<JObject>()
                        .Where(type => query["hasContent"] != "1" || type["articleList"].HasValues)
                        .Select(type => new JObject { ["typeid"] = type["typeid"], ["typename"] = type["typename"], ["articleList"] = new JArray(type["articleList"].Select(SimpleInfo)) });
                    ReplyJson(context, new JObject { ["code"] = 1, ["data"] = new JArray(types) });
                    return;
                case "/api/Knowledge/GetArticleInfo":
                    var article = Articles().FirstOrDefault(a => (string)a["articleid"] == query["articleid"]);
                    ReplyJson(context, article == null ? Error(404, "No such article") : new JObject { ["code"] = 1, ["data"] = article });
                    return;
                case "/api/Knowledge/SearchArticleList":
                    string key = query["key"] ?? string.Empty;
                    var found = Articles().Where(a => ((string)a["articletitle"] + " " + (string)a["articlecontent"]).Contains(key, StringComparison.OrdinalIgnoreCase));
                    ReplyJson(context, new JObject { ["code"] = 1, ["data"] = new JArray(found.Select(SimpleInfo)) });
                    return;
                case "/topadvertise/index4pc.html":
                    HttpStandIn.Reply(context, 200, "<!DOCTYPE html><html><head><title></title></head><body></body></html>", "text/html");
                    return;
            }
            HttpStandIn.Reply(context, 404, "Not Found");
        }

        /// <summary>
        /// v: signs|model|soc|arm|[md5|]time|version|platform, encrypted with ENCRYPTION_KEY and the call's IV, '+' sent as '▲'
        /// </summary>
        void FirmwareCall(HttpListenerContext context, string iv, string signPrefix, string signSuffix, bool hasMD5)
        {
            string[] fields;
            try
            {
                fields = Decrypt(context.Request.QueryString["v"].Replace("▲", "+"), "ENCRYPTION_KEY", iv).Split('|');
            }
            catch (Exception)
            {
                ReplyJson(context, Error(400, "Bad request"));
                return;
            }
            //signed: prefix, time, model, soc, arm, [md5,] version, platform, suffix
            if (fields.Length != (hasMD5 ? 8 : 7) || fields[0] != Md5(signPrefix + fields[^3] + string.Concat(fields[1..^3]) + fields[^2] + fields[^1] + signSuffix))
            {
                ReplyJson(context, Error(401, "Bad signature"));
                return;
            }
            string model = fields[1], socVersion = fields[2], armVersion = fields[3], time = fields[^3];
            var firmware = FindFirmware(model);
            byte[] image = FirmwareImage(model);
            string md5 = image == null ? null : Convert.ToHexString(MD5.HashData(image)).ToLower();
            if (firmware == null || (hasMD5 && !string.Equals(fields[4], md5, StringComparison.OrdinalIgnoreCase)))
            {
                ReplyJson(context, Error(404, "No firmware found"));
                return;
            }
            if (context.Request.Url.AbsolutePath.EndsWith("GetFirmwareFile"))
            {
                HttpStandIn.Reply(context, 200, image, "application/octet-stream");
                return;
            }
            var firmwareMsg = new JObject
            {
                ["model"] = firmware["model"],
                ["md5"] = md5,
                ["socVersion"] = firmware["socVersion"],
                ["armVersion"] = firmware["armVersion"],
                ["hasNewVersion"] = IsNewer((string)firmware["socVersion"], socVersion) || IsNewer((string)firmware["armVersion"], armVersion),
            };
            ReplyJson(context, JsonConvert.SerializeObject(Encrypt(firmwareMsg.ToString(Formatting.None), "RESPONSE_KEY" + time)));
        }

        static bool IsNewer(string online, string current)
        {
            return !Version.TryParse(current?.TrimStart('v'), out var currentVersion) || Version.Parse(online.TrimStart('v')) > currentVersion;
        }

        IEnumerable<JObject> Articles()
        {
            return data["knowledge"].SelectMany(type => type["articleList"]).Cast<JObject>();
        }

        static JObject SimpleInfo(JToken article)
        {
            return new JObject { ["articleid"] = article["articleid"], ["articletitle"] = article["articletitle"] };
        }

        static JObject Error(int code, string msg)
        {
            return new JObject { ["code"] = code, ["msg"] = msg };
        }

        static void ReplyJson(HttpListenerContext context, object json)
        {
            HttpStandIn.Reply(context, 200, json is string text ? text : ((JObject)json).ToString(Formatting.None), "application/json");
        }

        static string Md5(string text)
        {
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLower();
        }

        //AES-CBC: the key from SHA-256 of the key text, the IV from MD5 of the IV text (the response's IV text is its key)
        static Aes CreateAes(string key, string iv)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(key));
            aes.IV = MD5.HashData(Encoding.UTF8.GetBytes(iv));
            return aes;
        }

        static string Decrypt(string text, string key, string iv)
        {
            using var aes = CreateAes(key, iv);
            return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(text), aes.IV));
        }

        static string Encrypt(string text, string key)
        {
            using var aes = CreateAes(key, key);
            return Convert.ToBase64String(aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV));
        }
    }
}
