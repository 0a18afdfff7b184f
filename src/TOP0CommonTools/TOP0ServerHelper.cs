/*
 * Builds signed, encrypted GET requests to the TOP0 server for version checks, firmware lookups
 * and download links, and NDI activation data. Most methods follow one sequence. They take the
 * current Unix time and hash an MD5 signature over that time, the call's arguments and the fixed
 * version and platform. They then encrypt the signature and the fields as one pipe-joined string
 * and send it as parameter v. A reply that is non-empty and does not contain the text "code" is
 * decrypted with a key built from that same time. GetVersionMsg alone sends plain parameters and
 * parses JSON itself, and GetFirmwareFile only builds a URL.
 */
using Newtonsoft.Json;
using System;
using quavoza.top0CameraTool.Models.Universal;
using quavoza.top0CameraTool.TOP0ServerTools;
using quavoza.top0CameraTool.TOP0ServerTools.PublicModels;
using Microsoft.Maui.Networking;

namespace quavoza.top0CameraTool.TOP0CommonTools
{
    public class TOP0ServerHelper
    {
        /// <summary>
        /// Client version sent to the server in every request, and mixed into every signature
        /// below.
        /// </summary>
        private static readonly string version = "7.07.001";
        private static readonly string platform = "macos";
        /// <summary>
        /// Read once when the type is initialised; setting TOP0_SERVER_HOST afterwards has no
        /// effect on this process.
        /// </summary>
        public static readonly string top0ServerHost = Environment.GetEnvironmentVariable("TOP0_SERVER_HOST") ?? "https://api.vendor.example";

        /// <summary>
        /// Returns the parsed version message, or null if the request, the deserialisation or
        /// anything else in the block throws.
        /// </summary>
        public static TOP0VersionMsg GetVersionMsg()
        {
            TOP0VersionMsg msg = null;
            try
            {
                // Unlike the other calls, this query is neither signed nor encrypted, e.g.
                // "v=7.07.001&p=macos".
                string getv = @"v=" + version + @"&p=" + platform;
                string http = top0ServerHost + $"/api/Version/GetLatestVersion";
				var requestResponse = HttpHelper.Get(http, getv, System.Text.Encoding.UTF8);
                msg = JsonConvert.DeserializeObject<TOP0VersionMsg>(requestResponse);
            }
            catch (Exception)
            {
                return null;
            }
            return msg;
        }

        /// <summary>
        /// return TOP0FirmwareMsg object JsonString
        /// </summary>
        public static string GetFirmwareMsg(string cameraModel, string cameraSOCVersion, string cameraARMVersion)
        {
            string requestResponse = string.Empty;
            try
            {
                // The same time string feeds the signature, the encrypted payload and the reply's
                // decryption key. Recomputing it between those steps would make the reply key
                // differ from the request's.
                string time = TimeHelper.GetUnixTimeByDateTime(DateTime.Now).ToString();
                // The hash covers the time and every field placed in the payload below, wrapped in
                // fixed characters that differ per endpoint. The field order here must match the
                // payload order.
                string signs = EncryptHelper.Md5($"7C{time}{cameraModel}{cameraSOCVersion}{cameraARMVersion}{version}{platform}D7");
                // Swapping '+' for another character keeps it out of the query string, where '+'
                // is commonly decoded as a space.
                string getv = EncryptHelper.ZKSKeyEncrypt($"{signs}|{cameraModel}|{cameraSOCVersion}|{cameraARMVersion}|{time}|{version}|{platform}", "ENCRYPTION_KEY", "ENCRYPTION_IV_1").Replace("+","▲");
                string http = top0ServerHost + $"/api/CameraUpgrade/GetFirmwareMsg";
                requestResponse = HttpHelper.Get(http, "v=" + getv, System.Text.Encoding.UTF8);
                // A reply containing "code" is passed back unchanged, so callers receive either
                // decrypted text or that raw reply.
                if (!string.IsNullOrEmpty(requestResponse) && !requestResponse.Contains("code"))
                {
                    // Quotes are stripped so a JSON string literal becomes bare cipher text. With
                    // time "1000" the key would be "RESPONSE_KEY1000".
                    requestResponse = EncryptHelper.DecryptStr(requestResponse.Replace("\"", ""), "RESPONSE_KEY" + time);
                }
            }
            catch (Exception)
            {
                // Any failure yields an empty string, which callers cannot tell apart from an
                // empty server reply.
                return string.Empty;
            }
            return requestResponse;
        }

        /// <summary>
        /// return TOP0FirmwareMsg object JsonString
        /// </summary>
        public static string FirmwareChecker(string cameraModel, string firmwareMD5, string cameraSOCVersion, string cameraARMVersion)
        {
            string requestResponse = string.Empty;
            try
            {
                string time = TimeHelper.GetUnixTimeByDateTime(DateTime.Now).ToString();
                // Same flow as GetFirmwareMsg, but the firmware MD5 joins both the signed and the
                // encrypted fields, between the ARM version and the time.
                string signs = EncryptHelper.Md5($"7A{time}{cameraModel}{cameraSOCVersion}{cameraARMVersion}{firmwareMD5}{version}{platform}B7");
                string getv = EncryptHelper.ZKSKeyEncrypt($"{signs}|{cameraModel}|{cameraSOCVersion}|{cameraARMVersion}|{firmwareMD5}|{time}|{version}|{platform}", "ENCRYPTION_KEY", "ENCRYPTION_IV_2").Replace("+","▲");
                string http = top0ServerHost + $"/api/CameraUpgrade/FirmwareChecker";
                requestResponse = HttpHelper.Get(http, "v=" + getv, System.Text.Encoding.UTF8);
                if (!string.IsNullOrEmpty(requestResponse) && !requestResponse.Contains("code"))
                {
                    requestResponse = EncryptHelper.DecryptStr(requestResponse.Replace("\"", ""), "RESPONSE_KEY" + time);
                }
            }
            catch (Exception)
            {
                return string.Empty;
            }
            return requestResponse;
        }

        /// <summary>
        /// Only builds the signed download address; no request is sent here.
        /// </summary>
        public static Uri GetFirmwareFile(string cameraModel, string firmwareMD5, string cameraSOCVersion, string cameraARMVersion)
        {
            try
            {
                string time = TimeHelper.GetUnixTimeByDateTime(DateTime.Now).ToString();
                string signs = EncryptHelper.Md5($"7E{time}{cameraModel}{cameraSOCVersion}{cameraARMVersion}{firmwareMD5}{version}{platform}F7");
                string getv = EncryptHelper.ZKSKeyEncrypt($"{signs}|{cameraModel}|{cameraSOCVersion}|{cameraARMVersion}|{firmwareMD5}|{time}|{version}|{platform}", "ENCRYPTION_KEY", "ENCRYPTION_IV_3").Replace("+","▲");
                // The encrypted value is embedded directly in the URL rather than passed as a
                // separate query argument.
                string http = top0ServerHost + $"/api/CameraUpgrade/GetFirmwareFile?v=" + getv;
                return new Uri(http);
            }
            catch (Exception)
            {

            }
            // Reached only when building the Uri threw.
            return null;
        }

        /// <summary>
        /// return TOP0Msg object JsonString
        /// </summary>
        public static string GetNDIMsg(string key)
        {
            // There is no try/catch here, so exceptions from hashing, encryption or the HTTP call
            // reach the caller, unlike the firmware methods.
            string time = TimeHelper.GetUnixTimeByDateTime(DateTime.Now).ToString();
            string signs = EncryptHelper.Md5($"8A{time}{key}{version}{platform}B8");
            string getv = EncryptHelper.ZKSKeyEncrypt($"{signs}|{key}|{time}|{version}|{platform}", "ENCRYPTION_KEY", "ENCRYPTION_IV_4").Replace("+","▲");
            string http = top0ServerHost + $"/api/NDIActivate/GetNDIMsg";
            string requestResponse = HttpHelper.Get(http, "v=" + getv, System.Text.Encoding.UTF8);
            // The same "code" check applies: non-matching replies are decrypted, while matching or
            // empty ones are returned as received.
            if (!string.IsNullOrEmpty(requestResponse) && !requestResponse.Contains("code"))
            {
                requestResponse = EncryptHelper.DecryptStr(requestResponse.Replace("\"", ""), "RESPONSE_KEY" + time);
            }
            return requestResponse;
        }

        /// <summary>
        /// return NDIInfoEntity object JsonString
        /// </summary>
        public static string GetNDIInfo(string key, string dID, string cID)
        {
            string time = TimeHelper.GetUnixTimeByDateTime(DateTime.Now).ToString();
            string signs = EncryptHelper.Md5($"8C{time}{key}{dID}{cID}{version}{platform}D8");
            string getv = EncryptHelper.ZKSKeyEncrypt($"{signs}|{key}|{dID}|{cID}|{time}|{version}|{platform}", "ENCRYPTION_KEY", "ENCRYPTION_IV_5").Replace("+","▲");
            string http = top0ServerHost + $"/api/NDIActivate/GetNDIInfo";
            string requestResponse = HttpHelper.Get(http, "v=" + getv, System.Text.Encoding.UTF8);
            if (!string.IsNullOrEmpty(requestResponse) && !requestResponse.Contains("code"))
            {
                requestResponse = EncryptHelper.DecryptStr(requestResponse.Replace("\"", ""), "RESPONSE_KEY" + time);
            }
            return requestResponse;
        }

        public static string GetNDIInfo2(string key, string dID, string cID)
        {
            string time = TimeHelper.GetUnixTimeByDateTime(DateTime.Now).ToString();

            // Signature, encryption IV and field layout are identical to GetNDIInfo; only the
            // endpoint path differs.
            string signs = EncryptHelper.Md5($"8C{time}{key}{dID}{cID}{version}{platform}D8");

            string getvString = $"{signs}|{key}|{dID}|{cID}|{time}|{version}|{platform}";

            // Encrypting the string
            string getv = EncryptHelper.ZKSKeyEncrypt(getvString, "ENCRYPTION_KEY", "ENCRYPTION_IV_5").Replace("+", "▲");

            // Making a GET request
            string httpUrl = $"{top0ServerHost}/api/NDIActivate/GetNDIInfo2";
            string requestResponse = HttpHelper.Get(httpUrl, "v=" + getv, System.Text.Encoding.UTF8);

            if (!string.IsNullOrEmpty(requestResponse) && !requestResponse.Contains("code"))
            {
                requestResponse = EncryptHelper.DecryptStr(requestResponse.Replace("\"", ""), "RESPONSE_KEY" + time);
            }

            return requestResponse;
        }
        /// <summary>
        /// Signs just the time, version and platform, using the same wrapping characters and IV as
        /// the NDI info calls.
        /// </summary>
        public static string GetKey()
        {
            string time = TimeHelper.GetUnixTimeByDateTime(DateTime.Now).ToString();
            string signs = EncryptHelper.Md5($"8C{time}{version}{platform}D8");
            string getv = EncryptHelper.ZKSKeyEncrypt($"{signs}|{time}|{version}|{platform}", "ENCRYPTION_KEY", "ENCRYPTION_IV_5").Replace("+","▲");
            string http = top0ServerHost + $"/api/Version/GetKeys";
            string requestResponse = HttpHelper.Get(http, "v=" + getv, System.Text.Encoding.UTF8);
            // The reply is decrypted with the time-based key only when it is non-empty and lacks
            // "code".
            if (!string.IsNullOrEmpty(requestResponse) && !requestResponse.Contains("code"))
            {
                requestResponse = EncryptHelper.DecryptStr(requestResponse.Replace("\"", ""), "RESPONSE_KEY" + time);
            }
            return requestResponse;
        }

       
    }
}
