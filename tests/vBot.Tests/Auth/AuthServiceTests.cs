/*
 * Tests AuthService against a local licence server that the static constructor starts before any
 * test runs. One test expects a login to be refused and to leave no session. One clears the
 * session and expects every licence query to fail. The last calls the private SignRequest by
 * reflection, rebuilds the expected HMAC signature from the request's own headers, and compares
 * the two.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using vBot.Core.Auth;
using Xunit;

namespace vBot.Tests.Auth;

/// <summary>
/// AuthService reads its server address once, so every test that touches it sits here, after the
/// licence stand-in is started and VBOT_LICENSE_URL points at it. Hidden strings (endpoints,
/// header names, key parts) are the stand-in table's ids as text.
/// </summary>
public class AuthServiceTests
{
    static AuthServiceTests()
    {
        // Binding to port 0 makes the OS pick a free loopback port; the probe only reads that port
        // and releases it so the licence server can bind it.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        vBot.Stubs.LicenseServer.Program.Start(port);
        Environment.SetEnvironmentVariable("VBOT_LICENSE_URL", $"http://127.0.0.1:{port}/");
    }

    [Fact]
    public async Task Login_AgainstStandIn_IsRefusedWithItsReasonAndNoSession()
    {
        var response = await AuthService.LoginAsync("pilot@example.org", "secret");

        Assert.False(response.Success);
        Assert.Equal("refused", response.Status);
        Assert.Equal("No licence for pilot@example.org.", response.Message);
        // A refused login also records its message as LastError.
        Assert.Equal(response.Message, AuthService.LastError);
        Assert.False(AuthService.HasValidSession);
    }

    [Fact]
    public async Task WithoutSession_LicenceFeaturesAndValidationAreRefused()
    {
        // The session is cleared first so the result doesn't depend on what another test left
        // behind.
        AuthService.ClearSession();

        Assert.False(AuthService.IsLicenseValid);
        Assert.False(AuthService.HasEntitlement("any"));
        Assert.False(await AuthService.ValidateSessionAsync());
        Assert.False((await AuthService.RefreshSessionAsync("any")).Success);
    }

    [Fact]
    public void SignRequest_HmacOverMethodPathTimestampNonceAndBodyHash()
    {
        const string body = "{\"email\":\"pilot@example.org\"}";
        var request = new HttpRequestMessage(HttpMethod.Post, "130017");
        // SignRequest is private and static and takes the request and the body text; it adds its
        // headers to the request in place.
        typeof(AuthService).GetMethod("SignRequest", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { request, body });
        string Header(string name) => request.Headers.GetValues(name).Single();

        var timestamp = Header("71261");
        // The timestamp header is in Unix seconds; the one-minute margin each side covers the time
        // between signing and this check.
        Assert.InRange(long.Parse(timestamp), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 60, DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 60);
        // The body hash is the lowercase hex SHA-256 of the UTF-8 body, with BitConverter's dashes
        // removed.
        var bodyHash = BitConverter.ToString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(body))).Replace("-", "").ToLowerInvariant();
        // The canonical text joins, with one separator, the method, the path with a leading slash,
        // the timestamp, the nonce header and the body hash; any change of order or separator
        // gives a different signature.
        var canonical = string.Join("71329", "POST", "/130017", timestamp, Header("71445"), bodyHash);
        // The key is the UTF-8 bytes of four parts joined in this order.
        using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("70069" + "70119" + "69676" + "69680"));
        // The signature header must hold the Base64 HMAC-SHA256 of the canonical text.
        Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(canonical))), Header("71352"));
    }
}
