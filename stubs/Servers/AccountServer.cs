// Stand-in for the account sign-in service (HERE.Account's requests): sign in with a password, a social token or a
// refresh token, create an account, user data, sign out, accept terms, password reset. A plain sign-in stand-in:
// accounts made by sign-up are kept (in memory, or in SERVERS_STATE: ServerState), access tokens come from Tokens,
// errors carry the codes the account code reads.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace Servers
{
    public sealed class AccountServer : ReplacementServer
    {
        // Error codes of the account service, as HERE.Account reads them.
        private const int FieldValueInvalid = 400200;
        private const int FieldValueCannotBeEmpty = 400202;
        private const int FieldValueNotValid = 400203;
        private const int EmailInvalid = 400240;
        private const int InvalidUserCredentials = 401400;
        private const int UserNotFound = 401600;
        private const int RefreshTokenExpired = 401700;
        private const int AccountAlreadyExists = 409100;
        private const int InvalidAccessToken = 400601;
        private const int FacebookException = 400300;
        private const int FacebookDidNotReturnEmail = 400800;

        private sealed class Account
        {
            public string UserId, Email, Password, FirstName, LastName, DayOfBirth, CountryCode, Language;
            public bool MarketingEnabled;
        }

        /// <summary>What the service keeps: the accounts, refresh token → the access token it was handed out with, signed-out access tokens.</summary>
        private sealed class Kept
        {
            public List<Account> Accounts = new List<Account>();
            public Dictionary<string, string> RefreshTokens = new Dictionary<string, string>();
            public HashSet<string> SignedOut = new HashSet<string>();
        }

        private readonly Dictionary<string, Account> accounts;
        private readonly Dictionary<string, string> refreshTokens;
        private readonly HashSet<string> signedOut;

        public AccountServer()
        {
            var kept = ServerState.Load("accounts.json", new Kept());
            accounts = kept.Accounts.ToDictionary(a => a.Email, StringComparer.OrdinalIgnoreCase);
            refreshTokens = kept.RefreshTokens;
            signedOut = kept.SignedOut;
        }

        public override IEnumerable<string> Hosts { get { return new[] { "account.example", "staging.account.example" }; } }

        public override ServerResponse Handle(ServerRequest request)
        {
            lock (accounts)
            {
                var response = Answer(request);
                if (request.Method != "GET")
                    ServerState.Save("accounts.json", new Kept { Accounts = accounts.Values.ToList(), RefreshTokens = refreshTokens, SignedOut = signedOut });
                return response;
            }
        }

        private ServerResponse Answer(ServerRequest request)
        {
            var body = request.Body.Length > 0 && (request.Header("Content-Type") ?? "").Contains("json") ? JsonNode.Parse(request.BodyText) : new JsonObject();
            switch (request.Method + " " + request.Path)
            {
                case "POST /account/sign-in": return SignIn(body);
                case "POST /account/user": return CreateAccount(body);
                case "GET /account/user/me": return UserData(request);
                case "PUT /account/user/me": return UpdateUserData(request, body);
                case "POST /account/sign-out": return SignOut(request);
                case "POST /account/terms/accept": return AcceptTerms(body);
                case "POST /account/password/reset":
                    return AccountOf(Text(body, "email")) == null ? Error(UserNotFound, "no such account") : ServerResponse.Text(201, "{}");
                default: return ServerResponse.Text(404, "{}");
            }
        }

        private ServerResponse SignIn(JsonNode body)
        {
            Account account;
            switch (Text(body, "grantType"))
            {
                case "password":
                    account = AccountOf(Text(body, "email"));
                    if (account == null)
                        return Error(UserNotFound, "no such account");
                    if (account.Password != Text(body, "password"))
                        return Error(InvalidUserCredentials, "wrong email or password");
                    return Tokens(account);
                case "refresh_token":
                    var refreshToken = Text(body, "refreshToken") ?? "";
                    string accessToken;
                    if (!refreshTokens.TryGetValue(refreshToken, out accessToken))
                        return Error(RefreshTokenExpired, "refresh token expired");
                    refreshTokens.Remove(refreshToken);
                    signedOut.Add(accessToken);
                    return Tokens(accounts.Values.First(a => a.UserId == Servers.Tokens.UserOf(accessToken)));
                case "facebook":
                    var email = SocialServer.EmailOf(Text(body, "accessToken"));
                    if (email == null)
                        return Error(FacebookException, "the social token is not valid");
                    if (string.IsNullOrEmpty(Text(body, "email")))
                        return Error(FacebookDidNotReturnEmail, "no email");
                    account = AccountOf(email) ?? Add(new Account { Email = email, FirstName = email.Split('@')[0], LastName = "", CountryCode = Text(body, "countryCode"), Language = Text(body, "language") });
                    return Tokens(account);
                default:
                    return Error(FieldValueInvalid, "unknown grant type", "grantType", FieldValueNotValid);
            }
        }

        private ServerResponse CreateAccount(JsonNode body)
        {
            var fields = new JsonArray();
            foreach (var name in new[] { "email", "password", "firstname", "lastname", "dob" })
                if (string.IsNullOrWhiteSpace(Text(body, name)))
                    fields.Add(new JsonObject { ["name"] = name, ["errorCode"] = FieldValueCannotBeEmpty, ["message"] = name + " is empty" });
            var email = Text(body, "email");
            if (!string.IsNullOrWhiteSpace(email) && (email.IndexOf('@') <= 0 || email.IndexOf('@') == email.Length - 1))
                fields.Add(new JsonObject { ["name"] = "email", ["errorCode"] = EmailInvalid, ["message"] = "email is not valid" });
            if (fields.Count > 0)
                return ErrorWith(FieldValueInvalid, "invalid fields", fields);
            if (AccountOf(email) != null)
                return Error(AccountAlreadyExists, "an account with this email exists");
            var account = Add(new Account
            {
                Email = email, Password = Text(body, "password"), FirstName = Text(body, "firstname"), LastName = Text(body, "lastname"),
                DayOfBirth = Text(body, "dob"), CountryCode = Text(body, "countryCode"), Language = Text(body, "language")
            });
            return ServerResponse.Text(201, new JsonObject { ["userId"] = account.UserId }.ToJsonString());
        }

        private ServerResponse UserData(ServerRequest request)
        {
            var account = SignedIn(request);
            if (account == null)
                return Error(InvalidAccessToken, "access token not valid");
            return ServerResponse.Text(200, new JsonObject
            {
                ["userId"] = account.UserId, ["firstname"] = account.FirstName, ["lastname"] = account.LastName, ["email"] = account.Email,
                ["dob"] = account.DayOfBirth ?? "01/01/1970", ["countryCode"] = account.CountryCode, ["language"] = account.Language,
                ["emailVerified"] = true, ["marketingEnabled"] = account.MarketingEnabled, ["state"] = "enabled"
            }.ToJsonString());
        }

        private ServerResponse UpdateUserData(ServerRequest request, JsonNode body)
        {
            var account = SignedIn(request);
            if (account == null)
                return Error(InvalidAccessToken, "access token not valid");
            account.MarketingEnabled = body["marketingEnabled"] != null && body["marketingEnabled"].GetValue<bool>();
            return ServerResponse.Text(200, "{}");
        }

        private ServerResponse SignOut(ServerRequest request)
        {
            if (SignedIn(request) == null)
                return Error(InvalidAccessToken, "access token not valid");
            var accessToken = Bearer(request);
            signedOut.Add(accessToken);
            foreach (var refresh in refreshTokens.Where(r => r.Value == accessToken).Select(r => r.Key).ToList())
                refreshTokens.Remove(refresh);
            return ServerResponse.Text(200, "{}");
        }

        /// <summary>Terms are accepted with a token this service handed out; any other token has expired.</summary>
        private ServerResponse AcceptTerms(JsonNode body)
        {
            var token = Text(body, "termsReacceptanceToken");
            return Servers.Tokens.UserOf(token) == null || signedOut.Contains(token)
                ? Error(InvalidAccessToken, "terms token not valid")
                : ServerResponse.Text(200, "{}");
        }

        private Account Add(Account account)
        {
            // Account ids start with "HERE": the program takes a saved id without it for an older account's (commute migration).
            account.UserId = "HERE" + Guid.NewGuid().ToString("N");
            accounts[account.Email] = account;
            return account;
        }

        private Account AccountOf(string email)
        {
            Account account;
            return email != null && accounts.TryGetValue(email, out account) ? account : null;
        }

        private Account SignedIn(ServerRequest request)
        {
            var token = Bearer(request);
            var userId = signedOut.Contains(token ?? "") ? null : Servers.Tokens.UserOf(token);
            return userId == null ? null : accounts.Values.FirstOrDefault(a => a.UserId == userId);
        }

        private static string Bearer(ServerRequest request)
        {
            var authorization = request.Header("Authorization") ?? "";
            return authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? authorization.Substring(7).Trim() : null;
        }

        private ServerResponse Tokens(Account account)
        {
            var accessToken = Servers.Tokens.Issue(account.UserId);
            var refreshToken = Guid.NewGuid().ToString("N");
            refreshTokens[refreshToken] = accessToken;
            return ServerResponse.Text(200, new JsonObject
            {
                ["userId"] = account.UserId, ["accessToken"] = accessToken, ["tokenType"] = "bearer", ["expiresIn"] = 3600, ["refreshToken"] = refreshToken
            }.ToJsonString());
        }

        private static string Text(JsonNode body, string name)
        {
            var value = body == null ? null : body[name];
            return value == null ? null : value.ToString();
        }

        /// <summary>An error of the service: its HTTP status is the first three digits of the code.</summary>
        private static ServerResponse Error(int code, string message, string field = null, int fieldCode = 0)
        {
            return ErrorWith(code, message, field == null ? null : new JsonArray { new JsonObject { ["name"] = field, ["errorCode"] = fieldCode, ["message"] = message } });
        }

        private static ServerResponse ErrorWith(int code, string message, JsonArray fields)
        {
            var error = new JsonObject { ["errorId"] = Guid.NewGuid().ToString("N"), ["errorCode"] = code, ["message"] = message };
            if (fields != null)
                error["errorFields"] = fields;
            return ServerResponse.Text(code / 1000, error.ToJsonString());
        }
    }
}
