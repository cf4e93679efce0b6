using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using HERE.Account;
using HERE.Account.Exceptions;
using HERE.Account.Implementation;
using HERE.Common;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Account sign-in through AccountService against an account server served on 127.0.0.1.
    /// </summary>
    [Collection("AccountServer")]
    public class AccountTests : IDisposable
    {
        private const string Email = "ann@mail.example";
        private const string Password = "pa55word";
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _vault = new Dictionary<string, string>();
        private readonly AccountService _service;

        public AccountTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            _listener.Start();
            Task.Run(ServeAsync);

            AppEnvironment.Type = EnvironmentType.Production;
            Configuration.HOAServerProduction = "http://127.0.0.1:" + port;
            var config = new AccountConfiguration { ClientId = "client", ClientSecret = "secret", UserCountryCode = "DEU" };
            _service = new AccountService(config, new DictionaryVault(_vault), null, null, null);
        }

        public void Dispose()
        {
            _service.Dispose();
            _listener.Close();
        }

        [Fact]
        public async Task SignInStoresTokensAndSignsIn()
        {
            var account = await _service.SignInFromHereAsync(Email, Password, CancellationToken.None);

            Assert.Equal(Email, account.Email);
            Assert.Equal("Ann", account.FirstName);
            Assert.Equal("access-1", account.Token);
            Assert.Equal("refresh-1", _vault["refresh_token"]);
            Assert.True(_service.IsSignedInWithValidToken);
        }

        [Fact]
        public async Task WrongPasswordIsInvalidCredentials()
        {
            await Assert.ThrowsAsync<InvalidCredentialsException>(
                () => _service.SignInFromHereAsync(Email, "wrong", CancellationToken.None));

            Assert.Null(_service.SignedInAccount);
            Assert.False(_vault.ContainsKey("access_token"));
        }

        /// <summary>
        /// Sign-in checks client and user credentials; user data needs the issued bearer token.
        /// </summary>
        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await _listener.GetContextAsync(); }
                catch (Exception) { return; }

                var request = context.Request;
                var body = new StreamReader(request.InputStream).ReadToEnd();
                int status;
                JObject reply;
                if (request.HttpMethod == "POST" && request.Url.AbsolutePath == Configuration.SignInPath)
                {
                    var signIn = JObject.Parse(body);
                    var valid = (string)signIn["clientId"] == "client" && (string)signIn["clientSecret"] == "secret"
                        && (string)signIn["grantType"] == "password"
                        && (string)signIn["email"] == Email && (string)signIn["password"] == Password;
                    status = valid ? 200 : 401;
                    reply = valid
                        ? new JObject { ["accessToken"] = "access-1", ["refreshToken"] = "refresh-1", ["expiresIn"] = 3600 }
                        : new JObject { ["errorCode"] = 401400, ["message"] = "invalid credentials" };
                }
                else if (request.HttpMethod == "GET" && request.Url.AbsolutePath == Configuration.UserDataPath
                    && request.Headers["Authorization"] == "Bearer access-1")
                {
                    status = 200;
                    reply = new JObject { ["userId"] = "u1", ["email"] = Email, ["firstname"] = "Ann", ["lastname"] = "Lee", ["countryCode"] = "DEU" };
                }
                else
                {
                    status = 400;
                    reply = new JObject { ["errorCode"] = 400601, ["message"] = "invalid access token" };
                }

                context.Response.StatusCode = status;
                using (var writer = new StreamWriter(context.Response.OutputStream))
                {
                    writer.Write(reply.ToString());
                }
            }
        }

        private class DictionaryVault : IVaultService
        {
            private readonly Dictionary<string, string> _values;

            public DictionaryVault(Dictionary<string, string> values) { _values = values; }

            public void Add(string resource, string secret) { _values[resource] = secret; }

            public void Remove(string resource) { _values.Remove(resource); }

            public string Retrieve(string resource)
            {
                string value;
                return _values.TryGetValue(resource, out value) ? value : null;
            }

            public Task UpdateVaultAsync() { return Task.CompletedTask; }

            public void Flush() { }
        }
    }
}
