// Stand-in for the camera: its upgrade port, TCP 5555 on 127.0.0.1, as View_CameraFirmwareUpgrade drives it.
// Package: cmd (1 byte), model (int), ack (int), filename (256 bytes), filesize (int), buf (64 bytes), packed.
// 'Q' ack 10 answers the MODEL/SOC/ARM lines, 'Q' ack 9 the model; 'U' answers 0 (1 when too large), takes the file,
// answers 3, then 5 or 6 from the file's MD5 against buf, then 7 with the versions of the image's MODEL/SOC/ARM lines (8 when it is not for this model).
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace quavoza.top0CameraTool.Stubs
{
    public partial class CameraStandIn
    {
        public const int UpgradePort = 5555;
        public const int MaxFirmwareSize = 64 * 1024 * 1024;
        const int PackageSize = 1 + 4 + 4 + 256 + 4 + 64;

        void StartUpgradeListener()
        {
            Listen(UpgradePort, client => ServeUpgrade(client.GetStream()));
        }

        void ServeUpgrade(NetworkStream stream)
        {
            byte[] package = new byte[PackageSize];
            while (true)
            {
                stream.ReadExactly(package);
                char cmd = (char)package[0];
                int ack = BitConverter.ToInt32(package, 5);
                if (cmd == 'Q')
                {
                    lock (stateLock)
                    {
                        string model = DeviceConf["device_model"];
                        stream.Write(Package('Q', ack, ack == 10 ? $"MODEL:{model}\nSOC:{DeviceConf["soc_version"]}\nARM:{DeviceConf["arm_version"]}\n" : model));
                    }
                    continue;
                }
                if (cmd != 'U')
                {
                    return;
                }
                int fileSize = BitConverter.ToInt32(package, 265);
                string fileMD5 = Encoding.ASCII.GetString(package, 269, 64).TrimEnd('\0');
                if (fileSize <= 0 || fileSize > MaxFirmwareSize)
                {
                    stream.Write(Package('U', 1, null));
                    continue;
                }
                stream.Write(Package('U', 0, null));
                byte[] image = new byte[fileSize];
                stream.ReadExactly(image);
                //the camera's own work between its answers
                Thread.Sleep(100);
                stream.Write(Package('U', 3, null));
                Thread.Sleep(100);
                if (!string.Equals(Convert.ToHexString(MD5.HashData(image)), fileMD5, StringComparison.OrdinalIgnoreCase))
                {
                    stream.Write(Package('U', 6, null));
                    continue;
                }
                stream.Write(Package('U', 5, null));
                Thread.Sleep(100);
                string header = Encoding.ASCII.GetString(image, 0, Math.Min(image.Length, 256));
                lock (stateLock)
                {
                    if (Regex.Match(header, "MODEL:(.+)").Groups[1].Value.Trim() != DeviceConf["device_model"])
                    {
                        stream.Write(Package('U', 8, null));
                        continue;
                    }
                    DeviceConf["soc_version"] = Regex.Match(header, "SOC:(.+)").Groups[1].Value.Trim();
                    DeviceConf["arm_version"] = Regex.Match(header, "ARM:(.+)").Groups[1].Value.Trim();
                }
                stream.Write(Package('U', 7, null));
            }
        }

        static byte[] Package(char cmd, int ack, string filename)
        {
            byte[] package = new byte[PackageSize];
            package[0] = (byte)cmd;
            BitConverter.GetBytes(ack).CopyTo(package, 5);
            Encoding.ASCII.GetBytes(filename ?? string.Empty).CopyTo(package, 9);
            return package;
        }
    }
}
