// Stand-in for the outside network: a loopback HTTP proxy that hands each request to the replacement server
// answering its host (Replacements.All). Plain requests are served by the host of their absolute URI; CONNECT
// is answered with TLS under a certificate for the asked host, issued by the CA kept beside this file
// (ca.pem, trusted by the program through SSL_CERT_FILE). A host that no replacement answers gets a plain
// error; nothing is sent further.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Servers
{
    public sealed class LoopbackProxy : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Dictionary<string, X509Certificate2> certificates = new Dictionary<string, X509Certificate2>(StringComparer.OrdinalIgnoreCase);
        private X509Certificate2 authority;

        public LoopbackProxy(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(AcceptAsync);
        }

        public int Port { get; private set; }

        /// <summary>
        /// Starts the proxy on the port of HTTPS_PROXY (or HTTP_PROXY) when that setting points at 127.0.0.1;
        /// null when it points elsewhere or is not set.
        /// </summary>
        public static LoopbackProxy StartFromSettings()
        {
            foreach (var name in new[] { "HTTPS_PROXY", "https_proxy", "HTTP_PROXY", "http_proxy" })
            {
                Uri uri;
                var value = Environment.GetEnvironmentVariable(name);
                if (string.IsNullOrEmpty(value) || !Uri.TryCreate(value.Contains("://") ? value : "http://" + value, UriKind.Absolute, out uri))
                    continue;
                return uri.Host == "127.0.0.1" ? new LoopbackProxy(uri.Port) : null;
            }
            return null;
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (ObjectDisposedException) { return; }
                catch (SocketException) { return; }
                _ = Task.Run(() => ServeAsync(client));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            using (client)
            {
                try
                {
                    Stream stream = client.GetStream();
                    var head = await ReadHeadAsync(stream);
                    if (head == null)
                        return;
                    string host = null;
                    if (head.Method == "CONNECT")
                    {
                        host = head.Target.Split(':')[0];
                        if (Replacements.For(host) == null)
                        {
                            await WriteAsync(stream, ServerResponse.Text(502, "No replacement server answers " + host, "text/plain"), false);
                            return;
                        }
                        await WriteRawAsync(stream, "HTTP/1.1 200 Connection Established\r\n\r\n");
                        var tls = new SslStream(stream);
                        await tls.AuthenticateAsServerAsync(CertificateFor(host));
                        stream = tls;
                        head = await ReadHeadAsync(stream);
                    }
                    while (head != null)
                    {
                        var request = await ReadRequestAsync(stream, head, host);
                        var server = Replacements.For(request.Host);
                        ServerResponse response;
                        try
                        {
                            response = server == null
                                ? ServerResponse.Text(502, "No replacement server answers " + request.Host, "text/plain")
                                : server.Handle(request);
                        }
                        catch (Exception e)
                        {
                            response = ServerResponse.Text(500, e.Message, "text/plain");
                        }
                        bool keepAlive = !string.Equals(request.Header("Connection"), "close", StringComparison.OrdinalIgnoreCase)
                            && !string.Equals(request.Header("Proxy-Connection"), "close", StringComparison.OrdinalIgnoreCase);
                        await WriteAsync(stream, response, keepAlive);
                        if (!keepAlive)
                            return;
                        head = await ReadHeadAsync(stream);
                    }
                }
                catch (Exception)
                {
                    // A broken connection or handshake ends only that connection.
                }
            }
        }

        private sealed class Head
        {
            public string Method;
            public string Target;
            public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>The request line and headers, or null at the end of the connection.</summary>
        private static async Task<Head> ReadHeadAsync(Stream stream)
        {
            var line = await ReadLineAsync(stream);
            while (line == "")
                line = await ReadLineAsync(stream);
            if (line == null)
                return null;
            var parts = line.Split(' ');
            var head = new Head { Method = parts[0], Target = parts.Length > 1 ? parts[1] : "/" };
            while (!string.IsNullOrEmpty(line = await ReadLineAsync(stream)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    head.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            return head;
        }

        private static async Task<ServerRequest> ReadRequestAsync(Stream stream, Head head, string tunnelHost)
        {
            var request = new ServerRequest { Method = head.Method, Headers = head.Headers, Target = head.Target };
            Uri absolute;
            if (Uri.TryCreate(head.Target, UriKind.Absolute, out absolute) && absolute.Scheme.StartsWith("http"))
            {
                request.Host = absolute.Host;
                request.Target = absolute.PathAndQuery;
            }
            else
            {
                request.Host = tunnelHost ?? (request.Header("Host") ?? "").Split(':')[0];
            }
            if (string.Equals(request.Header("Expect"), "100-continue", StringComparison.OrdinalIgnoreCase))
                await WriteRawAsync(stream, "HTTP/1.1 100 Continue\r\n\r\n");
            var body = new MemoryStream();
            if (string.Equals(request.Header("Transfer-Encoding"), "chunked", StringComparison.OrdinalIgnoreCase))
            {
                int size;
                while ((size = int.Parse((await ReadLineAsync(stream) ?? "0").Split(';')[0], NumberStyles.HexNumber)) > 0)
                {
                    await CopyAsync(stream, body, size);
                    await ReadLineAsync(stream);
                }
                while (!string.IsNullOrEmpty(await ReadLineAsync(stream))) { }
            }
            else if (request.Header("Content-Length") != null)
            {
                await CopyAsync(stream, body, int.Parse(request.Header("Content-Length"), CultureInfo.InvariantCulture));
            }
            request.Body = body.ToArray();
            return request;
        }

        private static async Task CopyAsync(Stream from, Stream to, int count)
        {
            var buffer = new byte[count];
            await from.ReadExactlyAsync(buffer, 0, count);
            to.Write(buffer, 0, count);
        }

        /// <summary>One line without its CRLF, read byte by byte so that the body after the head stays in the stream; null at the end.</summary>
        private static async Task<string> ReadLineAsync(Stream stream)
        {
            var bytes = new List<byte>();
            var one = new byte[1];
            while (true)
            {
                if (await stream.ReadAsync(one, 0, 1) == 0)
                    return bytes.Count == 0 ? null : Encoding.ASCII.GetString(bytes.ToArray());
                if (one[0] == '\n')
                    break;
                bytes.Add(one[0]);
            }
            if (bytes.Count > 0 && bytes[bytes.Count - 1] == '\r')
                bytes.RemoveAt(bytes.Count - 1);
            return Encoding.ASCII.GetString(bytes.ToArray());
        }

        private static Task WriteRawAsync(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(bytes, 0, bytes.Length);
        }

        private static async Task WriteAsync(Stream stream, ServerResponse response, bool keepAlive)
        {
            var head = new StringBuilder();
            head.Append("HTTP/1.1 ").Append(response.Status).Append(' ').Append(ReasonOf(response.Status)).Append("\r\n");
            head.Append("Content-Type: ").Append(response.ContentType).Append("\r\n");
            head.Append("Content-Length: ").Append(response.Body.Length).Append("\r\n");
            foreach (var header in response.Headers)
                head.Append(header.Key).Append(": ").Append(header.Value).Append("\r\n");
            head.Append("Connection: ").Append(keepAlive ? "keep-alive" : "close").Append("\r\n\r\n");
            await WriteRawAsync(stream, head.ToString());
            await stream.WriteAsync(response.Body, 0, response.Body.Length);
            await stream.FlushAsync();
        }

        private static string ReasonOf(int status)
        {
            var name = ((HttpStatusCode)status).ToString();
            return name == status.ToString() ? "Status" : name;
        }

        /// <summary>A certificate for the host, issued by the CA kept in this project (made once per host for the process).</summary>
        private X509Certificate2 CertificateFor(string host)
        {
            lock (certificates)
            {
                X509Certificate2 certificate;
                if (certificates.TryGetValue(host, out certificate))
                    return certificate;
                authority = authority ?? X509Certificate2.CreateFromPem(Resource("ca.pem"), Resource("ca.key.pem"));
                using (var key = ECDsa.Create(ECCurve.NamedCurves.nistP256))
                {
                    var request = new CertificateRequest("CN=" + host, key, HashAlgorithmName.SHA256);
                    var names = new SubjectAlternativeNameBuilder();
                    names.AddDnsName(host);
                    request.CertificateExtensions.Add(names.Build());
                    request.CertificateExtensions.Add(new X509BasicConstraintsExtension(false, false, 0, false));
                    request.CertificateExtensions.Add(new X509KeyUsageExtension(X509KeyUsageFlags.DigitalSignature, false));
                    request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.1") }, false));
                    var serial = new byte[8];
                    RandomNumberGenerator.Fill(serial);
                    serial[0] &= 0x7f;
                    var now = DateTimeOffset.UtcNow;
                    var signer = X509SignatureGenerator.CreateForRSA(authority.GetRSAPrivateKey(), RSASignaturePadding.Pkcs1);
                    using (var issued = request.Create(authority.SubjectName, signer, now.AddDays(-1), now.AddDays(30), serial))
                    using (var withKey = issued.CopyWithPrivateKey(key))
                        certificate = X509CertificateLoader.LoadPkcs12(withKey.Export(X509ContentType.Pfx), null);
                }
                certificates[host] = certificate;
                return certificate;
            }
        }

        private static string Resource(string name)
        {
            using (var stream = typeof(LoopbackProxy).Assembly.GetManifestResourceStream("Servers." + name))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}
