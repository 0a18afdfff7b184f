// Stand-in for the camera: its RTSP server at rtspport, streams /1 and /2 over TCP (RTP interleaved),
// Basic authentication with the web user when rtsp_auth_en is on. Each stream is a few fixed H.264 NAL units:
// its parameter sets in the SDP, then an IDR slice (sent in FU-A fragments) and P slices, repeated until TEARDOWN.
using System.Net.Sockets;
using System.Text;

namespace quavoza.top0CameraTool.Stubs
{
    public partial class CameraStandIn
    {
        public static readonly byte[] StreamSPS = { 0x67, 0x42, 0xC0, 0x1E, 0xD9, 0x00, 0xA0, 0x47, 0xFE, 0xC8 };
        public static readonly byte[] StreamPPS = { 0x68, 0xCE, 0x3C, 0x80 };

        /// <summary>
        /// The slices of stream 1 or 2: an IDR slice, then P slices (no zero bytes, as no start code may appear in them)
        /// </summary>
        public static byte[][] StreamSlices(int streamNo)
        {
            var random = new Random(streamNo);
            byte[] Slice(byte header, int size) => new[] { header }.Concat(Enumerable.Range(0, size).Select(_ => (byte)random.Next(1, 256))).ToArray();
            // Seeding the generator with the stream number makes each stream repeat the same slice
            // bytes on every pass. The bytes after the header are random filler rather than
            // encoded pictures from a sensor, so a decoder gets no real image from them.
            return new[] { Slice(0x65, 4000 / streamNo), Slice(0x41, 600 / streamNo), Slice(0x41, 500 / streamNo), Slice(0x41, 700 / streamNo) };
        }

        void ServeRtsp(TcpClient client)
        {
            var stream = client.GetStream();
            bool isPlaying = false;
            while (true)
            {
                var request = ReadRtspRequest(stream);
                if (request == null)
                {
                    return;
                }
                string[] requestLine = request[""].Split(' ');
                string method = requestLine[0], path = new Uri(requestLine[1]).AbsolutePath.TrimEnd('/');
                string answer = $"RTSP/1.0 200 OK\r\nCSeq: {request.GetValueOrDefault("CSeq")}\r\n";
                int streamNo = path.StartsWith("/1") ? 1 : path.StartsWith("/2") ? 2 : 0;
                if (NetworkConf["rtsp_auth_en"] == "1" && request.GetValueOrDefault("Authorization") != BasicAuthorization)
                {
                    answer = answer.Replace("200 OK", "401 Unauthorized") + "WWW-Authenticate: Basic realm=\"camera\"\r\n\r\n";
                }
                else if (streamNo == 0 && method != "OPTIONS")
                {
                    answer = answer.Replace("200 OK", "404 Not Found") + "\r\n";
                }
                else if (method == "DESCRIBE")
                {
                    string sdp = $"v=0\r\no=- 0 0 IN IP4 127.0.0.1\r\ns=Stream {streamNo}\r\nt=0 0\r\nm=video 0 RTP/AVP 96\r\na=rtpmap:96 H264/90000\r\n"
                        + $"a=fmtp:96 packetization-mode=1;sprop-parameter-sets={Convert.ToBase64String(StreamSPS)},{Convert.ToBase64String(StreamPPS)}\r\na=control:track1\r\n";
                    answer += $"Content-Type: application/sdp\r\nContent-Length: {Encoding.ASCII.GetByteCount(sdp)}\r\n\r\n{sdp}";
                }
                else if (method == "SETUP")
                {
                    answer += $"Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\nSession: {client.GetHashCode():X8};timeout=60\r\n\r\n";
                }
                else if (method == "PLAY" && !isPlaying)
                {
                    answer += $"Session: {client.GetHashCode():X8}\r\n\r\n";
                }
                else
                {
                    answer += "Public: OPTIONS, DESCRIBE, SETUP, PLAY, TEARDOWN\r\n\r\n";
                }
                lock (stream)
                {
                    stream.Write(Encoding.ASCII.GetBytes(answer));
                }
                //The stream starts after the answer to PLAY
                if (method == "PLAY" && !isPlaying && answer.Contains("200 OK"))
                {
                    isPlaying = true;
                    new Thread(() => SendStream(stream, streamNo)) { IsBackground = true }.Start();
                }
                if (method == "TEARDOWN")
                {
                    return;
                }
            }
        }

        /// <summary>
        /// The request line under "", then the headers; null when the client is gone
        /// </summary>
        static Dictionary<string, string> ReadRtspRequest(NetworkStream stream)
        {
            var request = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var line = new List<byte>();
            int value;
            while ((value = stream.ReadByte()) >= 0)
            {
                if (value != '\n')
                {
                    line.Add((byte)value);
                    continue;
                }
                string text = Encoding.ASCII.GetString(line.ToArray()).TrimEnd('\r');
                line.Clear();
                if (text.Length == 0)
                {
                    return request;
                }
                int split = text.IndexOf(':');
                if (!request.ContainsKey(""))
                {
                    request[""] = text;
                }
                else if (split > 0)
                {
                    request[text[..split].Trim()] = text[(split + 1)..].Trim();
                }
            }
            return null;
        }

        /// <summary>
        /// The slices in RTP packets on channel 0, a frame every 40 ms, until the connection closes
        /// </summary>
        static void SendStream(NetworkStream stream, int streamNo)
        {
            ushort sequence = 0;
            uint timestamp = 0;
            try
            {
                while (true)
                {
                    foreach (byte[] slice in StreamSlices(streamNo))
                    {
                        var payloads = new List<byte[]>();
                        if (slice.Length <= 1400)
                        {
                            payloads.Add(slice);
                        }
                        for (int offset = 1; slice.Length > 1400 && offset < slice.Length; offset += 1400)
                        {
                            int end = Math.Min(offset + 1400, slice.Length);
                            byte fuHeader = (byte)((offset == 1 ? 0x80 : 0) | (end == slice.Length ? 0x40 : 0) | slice[0] & 0x1F);
                            payloads.Add(new[] { (byte)(slice[0] & 0xE0 | 28), fuHeader }.Concat(slice[offset..end]).ToArray());
                        }
                        for (int i = 0; i < payloads.Count; i++)
                        {
                            byte[] packet = new byte[12 + payloads[i].Length];
                            packet[0] = 0x80;
                            packet[1] = (byte)(96 | (i == payloads.Count - 1 ? 0x80 : 0));
                            packet[2] = (byte)(sequence >> 8);
                            packet[3] = (byte)sequence++;
                            BitConverter.GetBytes(timestamp).Reverse().ToArray().CopyTo(packet, 4);
                            payloads[i].CopyTo(packet, 12);
                            lock (stream)
                            {
                                stream.Write(new byte[] { (byte)'$', 0, (byte)(packet.Length >> 8), (byte)packet.Length });
                                stream.Write(packet);
                            }
                        }
                        timestamp += 3600;
                        // Frames are paced by a fixed 40 ms sleep rather than by a capture clock,
                        // and the timestamp steps by 3600 ticks of the 90 kHz clock to match. The
                        // time spent writing is not subtracted, so the real rate runs a little
                        // under 25 frames a second.
                        Thread.Sleep(40);
                    }
                }
            }
            catch (Exception)
            {
                //the client is gone
            }
        }
    }
}
