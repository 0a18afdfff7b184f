/*
 * Records one camera's H.264 video into a raw Annex-B file on a background thread. StartRecord
 * parses the address, then runs DESCRIBE, SETUP and PLAY over a single TCP connection. It writes
 * the SDP parameter sets and starts ReceiveVideo. ReceiveVideo reads the interleaved frames,
 * strips the RTP header and passes payloads to WritePayload, which rebuilds NAL units for
 * WriteNalUnit. The socket, session id, auth challenge and CSeq counter are shared by the request
 * helpers and both threads, and StopRecord closes the file under the same lock the writer takes.
 */
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using quavoza.top0CameraTool.TOP0ServerTools;

namespace quavoza.top0CameraTool.TOP0CommonTools
{
    /// <summary>
    /// Records the H.264 video of an RTSP address (rtsp://[user:password@]host:port/path) into a local file:
    /// RTSP over TCP with the RTP packets interleaved, written as an Annex-B stream with the SDP's parameter sets first
    /// </summary>
    public class RTSPVideoRecordHelper
    {
        /// <summary>
        /// Written before each NAL unit so the file plays as a raw .h264 stream.
        /// </summary>
        static readonly byte[] startCode = { 0x00, 0x00, 0x00, 0x01 };

        public string FilePath { get; private set; }
        /// <summary>
        /// Read through Interlocked because ReceiveVideo adds to the count on its own thread while
        /// the UI polls it.
        /// </summary>
        public long RecordedSize => Interlocked.Read(ref recordedSize);
        public bool IsRecording => recordThread != null && recordThread.IsAlive;

        long recordedSize = 0;
        TcpClient rtspClient;
        NetworkStream rtspStream;
        FileStream videoFile;
        Thread recordThread;
        /// <summary>
        /// Volatile so the loop in ReceiveVideo sees a stop set from another thread.
        /// </summary>
        volatile bool isStop = false;
        /// <summary>
        /// Guards videoFile between the receive thread writing it and StopRecord closing it.
        /// </summary>
        readonly object fileLock = new object();

        /// <summary>
        /// authenticate holds the camera's WWW-Authenticate challenge; session holds the id from
        /// the last Session header, without its parameters.
        /// </summary>
        string userName, password, authenticate, session, rtspUrl;
        int cSeq = 0;

        /// <summary>
        /// Open the stream and start writing the file; false where the camera refuses it (no file is made)
        /// </summary>
        public bool StartRecord(string rtspAddress, string filePath)
        {
            //A new recording: nothing of the last one is kept
            isStop = false;
            // Cleared so credentials or a session from a previous address are never sent with this
            // one.
            session = authenticate = userName = password = null;
            Interlocked.Exchange(ref recordedSize, 0);
            try
            {
                var uri = new Uri(rtspAddress);
                if (!string.IsNullOrEmpty(uri.UserInfo))
                {
                    // Splits at the first colon only, so a password may contain colons; values are
                    // unescaped because callers escape them into the URL.
                    string[] user = uri.UserInfo.Split(':', 2);
                    userName = Uri.UnescapeDataString(user[0]);
                    password = user.Length > 1 ? Uri.UnescapeDataString(user[1]) : string.Empty;
                }
                // An rtsp URI without a port gives -1 here, so the RTSP default 554 is used.
                int port = uri.Port > 0 ? uri.Port : 554;
                // Request URL without the user info, so credentials travel only in the
                // Authorization header.
                rtspUrl = $"rtsp://{uri.Host}:{port}{uri.AbsolutePath}";

                rtspClient = new TcpClient();
                // Waits up to 3 s; a refused connection faults the task, Wait throws and the catch
                // returns false.
                if (!rtspClient.ConnectAsync(uri.Host, port).Wait(3000))
                {
                    StopRecord();
                    return false;
                }
                rtspStream = rtspClient.GetStream();
                // Every later read, those of ReceiveVideo included, throws after 5 s without data.
                rtspStream.ReadTimeout = 5000;

                // The first DESCRIBE has no credentials; a 401 stores the challenge in ReadAnswer,
                // so the retry carries an Authorization header.
                var describe = Request("DESCRIBE", rtspUrl, "Accept: application/sdp\r\n", out string sdp);
                if (describe == 401 && userName != null)
                {
                    describe = Request("DESCRIBE", rtspUrl, "Accept: application/sdp\r\n", out sdp);
                }
                if (describe != 200)
                {
                    StopRecord();
                    return false;
                }

                //The video track: its control address and parameter sets
                string video = sdp.Contains("m=video") ? sdp[sdp.IndexOf("m=video")..] : sdp;
                string control = Regex.Match(video, @"a=control:(\S+)").Groups[1].Value;
                string trackUrl = control.StartsWith("rtsp://") ? control : string.IsNullOrEmpty(control) || control == "*" ? rtspUrl : $"{rtspUrl.TrimEnd('/')}/{control}";
                // Comma-separated Base64 parameter sets; an empty array when the SDP has none.
                string[] parameterSets = Regex.Match(video, @"sprop-parameter-sets=([^;\s]+)").Groups[1].Value.Split(',', StringSplitOptions.RemoveEmptyEntries);

                // interleaved=0-1 puts RTP on channel 0 and RTCP on channel 1 of this connection;
                // a SETUP answer with no Session header also fails.
                if (Request("SETUP", trackUrl, "Transport: RTP/AVP/TCP;unicast;interleaved=0-1\r\n", out _) != 200 || session == null
                    || Request("PLAY", rtspUrl, "Range: npt=0.000-\r\n", out _) != 200)
                {
                    StopRecord();
                    return false;
                }

                // The file is created only after PLAY succeeds.
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                videoFile = new FileStream(filePath, FileMode.Create, FileAccess.Write);
                FilePath = filePath;
                // Parameter sets go first so a decoder can start at the beginning of the file.
                foreach (string parameterSet in parameterSets)
                {
                    WriteNalUnit(Convert.FromBase64String(parameterSet));
                }
                recordThread = new Thread(ReceiveVideo) { IsBackground = true };
                recordThread.Start();
                return true;
            }
            catch (Exception)
            {
                StopRecord();
                return false;
            }
        }

        public void StopRecord()
        {
            // Set first so ReceiveVideo leaves its loop before the socket closes.
            isStop = true;
            try
            {
                // TEARDOWN is only sent, its answer never read, and any error ignored.
                if (session != null && rtspClient != null && rtspClient.Connected)
                {
                    Send("TEARDOWN", rtspUrl, string.Empty);
                }
            }
            catch (Exception)
            {
            }
            // Closing the socket also ends a read pending in ReceiveVideo, which then throws and
            // returns.
            rtspClient?.Dispose();
            // Skipped when called from the receive thread, which would wait on itself; otherwise
            // waits at most 3 s.
            if (recordThread != null && recordThread != Thread.CurrentThread)
            {
                recordThread.Join(3000);
            }
            // After the join, so no unit is half written at close; later WriteNalUnit calls see
            // null and drop their data.
            lock (fileLock)
            {
                videoFile?.Dispose();
                videoFile = null;
            }
        }

        /// <summary>
        /// Read the interleaved RTP packets of the video channel until stopped, keeping the session alive
        /// </summary>
        void ReceiveVideo()
        {
            var fuNalUnit = new List<byte>();
            DateTime keepAliveTime = DateTime.Now;
            try
            {
                while (!isStop)
                {
                    // Checked only between frames, so OPTIONS goes out when the next byte arrives
                    // after 30 s.
                    if (DateTime.Now - keepAliveTime > TimeSpan.FromSeconds(30))
                    {
                        Send("OPTIONS", rtspUrl, string.Empty);
                        keepAliveTime = DateTime.Now;
                    }
                    int first = rtspStream.ReadByte();
                    if (first < 0)
                    {
                        return;
                    }
                    // Interleaved frames start with '$'; anything else is read as an RTSP answer,
                    // such as the one to OPTIONS.
                    if (first != '$')
                    {
                        //An RTSP answer, to the keep alive
                        ReadAnswer((char)first + ReadLine(), out _);
                        continue;
                    }
                    // Channel byte and a 16-bit big-endian length; e.g. 0x05 0xDC reads a
                    // 1500-byte packet.
                    byte[] frameHeader = ReadBytes(3);
                    byte[] packet = ReadBytes(frameHeader[1] << 8 | frameHeader[2]);
                    // Keeps only channel 0, the RTP video; 13 bytes is the fixed 12-byte header
                    // plus one payload byte.
                    if (frameHeader[0] != 0 || packet.Length < 13)
                    {
                        continue;
                    }
                    // Low four bits of the first byte are the CSRC count, 4 bytes each; e.g. 0x80
                    // gives 12, 0x82 gives 20.
                    int payloadStart = 12 + (packet[0] & 0x0F) * 4;
                    if ((packet[0] & 0x10) != 0 && packet.Length >= payloadStart + 4)
                    {
                        // Extension: a 4-byte header plus its length in 32-bit words, e.g. a
                        // length of 2 adds 12.
                        payloadStart += 4 + (packet[payloadStart + 2] << 8 | packet[payloadStart + 3]) * 4;
                    }
                    // With the padding bit set, the last byte is the number of padding bytes to
                    // cut off.
                    int payloadEnd = (packet[0] & 0x20) != 0 ? packet.Length - packet[^1] : packet.Length;
                    if (payloadStart >= payloadEnd)
                    {
                        continue;
                    }
                    // fuNalUnit lives across packets so FU-A fragments can be joined.
                    WritePayload(packet[payloadStart..payloadEnd], fuNalUnit);
                }
            }
            catch (Exception)
            {
                //The stream is closed
            }
        }

        /// <summary>
        /// Write the NAL units of an RTP payload: a single unit, an aggregation (STAP-A) or the fragments of one (FU-A)
        /// </summary>
        void WritePayload(byte[] payload, List<byte> fuNalUnit)
        {
            // Low five bits of the first payload byte are the NAL unit type.
            switch (payload[0] & 0x1F)
            {
                // STAP-A: after a one-byte header each unit has a 2-byte big-endian size; a size
                // running past the end stops the loop.
                case 24:
                    for (int i = 1; i + 2 <= payload.Length;)
                    {
                        int size = payload[i] << 8 | payload[i + 1];
                        if (i + 2 + size > payload.Length)
                        {
                            break;
                        }
                        WriteNalUnit(payload[(i + 2)..(i + 2 + size)]);
                        i += 2 + size;
                    }
                    break;
                case 28:
                    if (payload.Length < 2)
                    {
                        break;
                    }
                    // Start bit: the header is rebuilt from the F and NRI bits of the FU indicator
                    // and the type of the FU header, e.g. 0x7C and 0x85 give 0x65.
                    if ((payload[1] & 0x80) != 0)
                    {
                        fuNalUnit.Clear();
                        fuNalUnit.Add((byte)(payload[0] & 0xE0 | payload[1] & 0x1F));
                    }
                    // Fragments arriving before a start fragment are dropped.
                    if (fuNalUnit.Count > 0)
                    {
                        fuNalUnit.AddRange(payload[2..]);
                        // The end bit writes the joined unit.
                        if ((payload[1] & 0x40) != 0)
                        {
                            WriteNalUnit(fuNalUnit.ToArray());
                            fuNalUnit.Clear();
                        }
                    }
                    break;
                // Single units are written as they are; types 0, 25-27 and 29-31 are ignored.
                case >= 1 and <= 23:
                    WriteNalUnit(payload);
                    break;
            }
        }

        void WriteNalUnit(byte[] nalUnit)
        {
            lock (fileLock)
            {
                if (videoFile == null)
                {
                    return;
                }
                videoFile.Write(startCode);
                videoFile.Write(nalUnit);
                videoFile.Flush();
                // Counts the start code too, so the total matches the file length.
                Interlocked.Add(ref recordedSize, startCode.Length + nalUnit.Length);
            }
        }

        #region RTSP

        /// <summary>
        /// Send the request and read its answer: the status code, the body; a 401 keeps the camera's challenge for the next request
        /// </summary>
        int Request(string method, string url, string headers, out string body)
        {
            Send(method, url, headers);
            // The status line is read here; ReadAnswer reads the headers and body.
            return ReadAnswer(ReadLine(), out body);
        }

        void Send(string method, string url, string headers)
        {
            // CSeq rises with every request, keep-alives included; Authorization is recomputed per
            // request because Digest hashes the method and URL.
            string request = $"{method} {url} RTSP/1.0\r\nCSeq: {++cSeq}\r\nUser-Agent: quavoza Camera Tool\r\n" + headers
                + (session != null ? $"Session: {session}\r\n" : string.Empty)
                + (authenticate != null ? $"Authorization: {Authorization(method, url)}\r\n" : string.Empty) + "\r\n";
            byte[] bytes = Encoding.ASCII.GetBytes(request);
            // Locked so a TEARDOWN from StopRecord and a keep-alive from the receive thread don't
            // interleave.
            lock (rtspStream)
            {
                rtspStream.Write(bytes, 0, bytes.Length);
            }
        }

        int ReadAnswer(string statusLine, out string body)
        {
            var answerHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Reads headers up to the empty line; lines without a colon are skipped.
            for (string line = ReadLine(); line.Length > 0; line = ReadLine())
            {
                int split = line.IndexOf(':');
                if (split > 0)
                {
                    answerHeaders[line[..split].Trim()] = line[(split + 1)..].Trim();
                }
            }
            // A body is read only when Content-Length is given, e.g. the SDP of DESCRIBE.
            body = answerHeaders.TryGetValue("Content-Length", out string length) ? Encoding.UTF8.GetString(ReadBytes(int.Parse(length))) : string.Empty;
            if (answerHeaders.TryGetValue("Session", out string sessionHeader))
            {
                // E.g. "12345678;timeout=60" keeps "12345678".
                session = sessionHeader.Split(';')[0];
            }
            // The second word of "RTSP/1.0 200 OK" gives 200; a malformed line throws.
            int status = int.Parse(statusLine.Split(' ')[1]);
            // Only the first challenge is kept, so a second 401 leaves it as it is.
            if (status == 401 && authenticate == null && answerHeaders.TryGetValue("WWW-Authenticate", out string challenge))
            {
                authenticate = challenge;
            }
            return status;
        }

        /// <summary>
        /// Basic or Digest, as the camera's challenge asks
        /// </summary>
        string Authorization(string method, string url)
        {
            // Any challenge not starting with Digest gets Basic.
            if (!authenticate.StartsWith("Digest", StringComparison.OrdinalIgnoreCase))
            {
                return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{userName}:{password}"));
            }
            string realm = Regex.Match(authenticate, "realm=\"([^\"]*)\"").Groups[1].Value;
            string nonce = Regex.Match(authenticate, "nonce=\"([^\"]*)\"").Groups[1].Value;
            // MD5(MD5(user:realm:password):nonce:MD5(method:url)) in lower case hex, with no qop
            // or cnonce.
            string response = EncryptHelper.Md5($"{EncryptHelper.Md5($"{userName}:{realm}:{password}")}:{nonce}:{EncryptHelper.Md5($"{method}:{url}")}");
            return $"Digest username=\"{userName}\", realm=\"{realm}\", nonce=\"{nonce}\", uri=\"{url}\", response=\"{response}\"";
        }

        string ReadLine()
        {
            var line = new List<byte>();
            int value;
            while ((value = rtspStream.ReadByte()) >= 0 && value != '\n')
            {
                line.Add((byte)value);
            }
            // End of stream throws, so callers never parse a partial line.
            if (value < 0)
            {
                throw new IOException("The RTSP connection is closed");
            }
            return Encoding.ASCII.GetString(line.ToArray()).TrimEnd('\r');
        }

        byte[] ReadBytes(int count)
        {
            byte[] bytes = new byte[count];
            // Throws if the stream ends before count bytes arrive.
            rtspStream.ReadExactly(bytes);
            return bytes;
        }

        #endregion
    }
}
