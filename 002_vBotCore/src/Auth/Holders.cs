using System.Diagnostics;
using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using vBot.Core.Auth;
using vBot.Core.Auth.Models;
using vBot.Core.Security;
using vBot.Core.Security.cz;

// Small helper classes that Auth/ and Security/ call and no file declares. Each is one line that
// does what its callers show it stands for: a framework call, a DTO member, or a member of
// AuthService itself (those sit inside AuthService below, matched by signature). Where a string
// from the hidden table must pass a format check (a media type, a Guid format), the holder falls
// back to the framework's default when the stand-in text is not one, so requests still go out.
// Helpers whose callers show nothing more (SingletonHolder3103, SingletonHolder4123) do nothing;
// the pre-request gate SingletonHolder379 lets every request through to the server's own check.

namespace vBot.Core.Auth
{
    public static partial class AuthService
    {
        private static class SingletonHolder2873 { public static DateTime aeui() => GetUtcNow(); }
        private static class SingletonHolder3023 { public static Task<ActionResponse> aevm(string u, string p, string e, string i, string f) => SignUpWithDetailsAsync(u, p, e, i, f); }
        private static class SingletonHolder3033 { public static bool aevo(string u, string s) => VerifyEntitlementSignature(u, s); }
        private static class SingletonHolder3063 { public static void aevu() => StopWatchdog(); }
        private static class SingletonHolder3113 { public static DateTimeOffset aewe() => GetServerNow(); }
        private static class SingletonHolder3203 { public static string aeww(string s) => ComputeHash(s); }
        private static class SingletonHolder3213 { public static string aewy(string s) => ComputeHmac(s); }
        private static class SingletonHolder3323 { public static byte[] aexu() => BuildKeyMaterial(); }
        private static class SingletonHolder3333 { public static string aexw() => GetKeyPart1(); }
        private static class SingletonHolder3343 { public static string aexy() => GetKeyPart2(); }
        private static class SingletonHolder3353 { public static string aeya() => GetKeyPart3(); }
        private static class SingletonHolder3363 { public static string aeyc() => GetKeyPart4(); }
        private static class SingletonHolder3393 { public static void aeyi() => ClearSession(); }
        private static class SingletonHolder3423 { public static Task<HttpResponseMessage> aeyo(string url) => GetWithTimeoutAsync(url); }
        private static class SingletonHolder3583 { public static Task<FeatureGrantResponse> aezu(string t) => RequestFeatureGrantAsync(t); }
        private static class SingletonHolder3753 { public static Task<HttpResponseMessage> afbc(string p, HttpContent c) => PostSignedAsync(p, c); }
        private static class SingletonHolder3843 { public static bool afbu(string s) => ContainsMarker(s); }
        private static class SingletonHolder4013 { public static string afdc(string s, string d) => DescribeLoginError(s, d); }
        private static class SingletonHolder4243 { public static string afew(string s, string d) => DescribeSignupError(s, d); }
        private static class SingletonHolder4373 { public static Task affw(bool forced) => SyncServerTimeAsync(forced); }
        private static class SingletonHolder4383 { public static Task<HttpResponseMessage> affy(string p, string j) => SendSignedRequestAsync(p, j); }
        private static class SingletonHolder4393 { public static Task<bool> afga(HttpResponseMessage r) => IsRetryableResponseAsync(r); }
        private static class SingletonHolder4433 { public static void afgi(HttpRequestMessage m, string b) => SignRequest(m, b); }
        private static class SingletonHolder4453 { public static Task<LoginResponse> afgm(string u, string p) => ActivateLicenseAsync(u, p); }
    }
}

namespace vBot.Core
{
    internal static class Holder176 { public static TimeSpan actr(double v) => TimeSpan.FromMinutes(v); }
    internal static class Holder177 { public static void actt(HttpClient c, TimeSpan t) => c.Timeout = t; }
    internal static class Holder191 { public static Uri acuv(string s) => new Uri(s); }
    internal static class Holder194 { public static Guid acvb() => Guid.NewGuid(); }
    internal static class Holder195 { public static string acvd(ref Guid g, string f) => f?.Length == 1 && "NDBPXndbpx".Contains(f) ? g.ToString(f) : g.ToString(); }
    internal static class Holder236 { public static HttpContent acyh(HttpResponseMessage r) => r.Content; }
    internal static class SingletonHolder0453 { public static bool aebs(string s, string v) => s.EndsWith(v, StringComparison.Ordinal); }
    internal static class SingletonHolder0642 { public static bool yrp(TimeSpan a, TimeSpan b) => a < b; }
    internal static class SingletonHolder142 { public static void qdp(System.Threading.Timer t) => t.Dispose(); }
    internal static class SingletonHolder222 { public static Encoding qjt() => Encoding.UTF8; }
    internal static class SingletonHolder227 { public static byte[] qkd(Encoding e, string s) => e.GetBytes(s); }
    internal static class SingletonHolder2422 { public static TimeSpan zjt(DateTime a, DateTime b) => a - b; }
    internal static partial class SingletonHolder263 { public static int qmx(string s, string v, StringComparison c) => s.IndexOf(v, c); }
    internal static class SingletonHolder288 { public static HashAlgorithmName qov() => HashAlgorithmName.SHA256; }
    internal static class SingletonHolder2883 { public static bool aeuk(DateTime a, DateTime b) => a > b; }
    internal static class SingletonHolder2893 { public static string aeum(SecureBuffer b) => b?.Read(); }
    internal static class SingletonHolder290 { public static Span<byte> qoz(byte[] a) => a; }
    internal static class SingletonHolder2903 { public static HttpClientHandler aeuo() => new HttpClientHandler(); }
    internal static class SingletonHolder291 { public static void qpb(Span<byte> s) => CryptographicOperations.ZeroMemory(s); }
    internal static class SingletonHolder2913 { public static void aeuq(HttpClientHandler h, IWebProxy p) => h.Proxy = p; }
    internal static class SingletonHolder2923 { public static HttpClient aeus(HttpClientHandler h) => new HttpClient(h); }
    internal static class SingletonHolder2933 { public static void aeuu(HttpClient c, Uri u) => c.BaseAddress = u; }
    internal static class SingletonHolder2943 { public static HttpRequestHeaders aeuw(HttpClient c) => c.DefaultRequestHeaders; }
    internal static class SingletonHolder295 { public static bool qpj(FeatureGrantResponse r) => r.Success; }
    internal static class SingletonHolder2953 { public static HttpHeaderValueCollection<MediaTypeWithQualityHeaderValue> aeuy(HttpRequestHeaders h) => h.Accept; }
    internal static class SingletonHolder2963 { public static void aeva(HttpHeaderValueCollection<MediaTypeWithQualityHeaderValue> a) => a.Clear(); }
    internal static class SingletonHolder2973 { public static MediaTypeWithQualityHeaderValue aevc(string s) => MediaTypeWithQualityHeaderValue.TryParse(s, out var v) ? v : null; }
    internal static class SingletonHolder2983 { public static void aeve(HttpHeaderValueCollection<MediaTypeWithQualityHeaderValue> a, MediaTypeWithQualityHeaderValue v) { if (v != null) a.Add(v); } }
    internal static class SingletonHolder2993 { public static HttpHeaderValueCollection<ProductInfoHeaderValue> aevg(HttpRequestHeaders h) => h.UserAgent; }
    internal static class SingletonHolder3003 { public static bool aevi(HttpHeaderValueCollection<ProductInfoHeaderValue> u, string s) => u.TryParseAdd(s); }
    internal static class SingletonHolder301 { public static long qpv(ref DateTimeOffset d) => d.ToUnixTimeSeconds(); }
    internal static class SingletonHolder3013 { public static string aevk(string s) => s.ToLowerInvariant(); }
    internal static class SingletonHolder303 { public static List<string> qpz(LoginResponse r) => r.Features; }
    internal static class SingletonHolder3043 { public static bool aevq(SecureStringList l, string f) => l.Contains(f); }
    internal static class SingletonHolder305 { public static string qqd(LoginResponse r) => r.Token; }
    internal static class SingletonHolder3053 { public static bool aevs(string u, string[] c, string p, DateTime t, string s) => SignedTokens.VerifyPayload(u, c, p, t, s); }
    internal static class SingletonHolder3073 { public static System.Threading.Timer aevw(TimerCallback cb, object s, TimeSpan due, TimeSpan period) => new System.Threading.Timer(cb, s, due, period); }
    internal static class SingletonHolder3083 { public static void aevy(SecureBuffer b) => b.Dispose(); }
    internal static class SingletonHolder309 { public static int qql(LoginResponse r) => r.Plan; }
    internal static class SingletonHolder3093 { public static void aewa(SecureStringList l) => l.Dispose(); }
    internal static class SingletonHolder310 { public static string qqn(LoginResponse r) => r.RefreshToken; }
    internal static class SingletonHolder3103 { public static void aewc() { } }
    internal static class SingletonHolder311 { public static DateTime qqp(LoginResponse r) => r.ExpiresAt; }
    internal static class SingletonHolder3123 { public static Uri aewg(HttpRequestMessage m) => m.RequestUri; }
    internal static class SingletonHolder313 { public static bool qqt(LoginResponse r) => r.IsTrial; }
    internal static class SingletonHolder3133 { public static bool aewi(Uri a, Uri b) => a != b; }
    internal static class SingletonHolder314 { public static string qqv(LoginResponse r) => r.LicenseTier; }
    internal static class SingletonHolder3143 { public static bool aewk(Uri u) => u.IsAbsoluteUri; }
    internal static class SingletonHolder315 { public static string qqx(LoginResponse r) => r.Username; }
    internal static class SingletonHolder3153 { public static Uri aewm(HttpClient c) => c.BaseAddress; }
    internal static class SingletonHolder316 { public static byte[] qqz(byte[] b) { using var sha = SHA256.Create(); return sha.ComputeHash(b); } }
    internal static class SingletonHolder3163 { public static Uri aewo(Uri b, Uri r) => new Uri(b, r); }
    internal static class SingletonHolder317 { public static string qrb(byte[] b) => BitConverter.ToString(b).Replace("-", ""); }
    internal static class SingletonHolder3173 { public static string aewq(Uri u) => u.AbsolutePath; }
    internal static partial class SingletonHolder318 { public static string qrd(string s) => s.ToLowerInvariant(); }
    internal static class SingletonHolder3183 { public static HttpMethod aews(HttpRequestMessage m) => m.Method; }
    internal static class SingletonHolder3193 { public static string aewu(HttpMethod m) => m.Method; }
    internal static class SingletonHolder320 { public static string qrh(byte[] b) => Convert.ToBase64String(b); }
    internal static class SingletonHolder321 { public static byte[] qrj(int n) => RandomNumberGenerator.GetBytes(n); }
    internal static class SingletonHolder3223 { public static HttpRequestHeaders aexa(HttpRequestMessage m) => m.Headers; }
    internal static class SingletonHolder3233 { public static bool aexc(HttpRequestHeaders h, string n) => h.Remove(n); }
    internal static class SingletonHolder3243 { public static void aexe(HttpRequestHeaders h, string n, string v) => h.Add(n, v); }
    internal static class SingletonHolder3303 { public static DateTimeOffset aexq(ref DateTimeOffset d, TimeSpan t) => d.Add(t); }
    internal static class SingletonHolder3313 { public static DateTime aexs(ref DateTimeOffset d) => d.UtcDateTime; }
    internal static class SingletonHolder3383 { public static bool aeyg(DateTime a, DateTime b) => a < b; }
    internal static class SingletonHolder3403 { public static Task<HttpResponseMessage> aeyk(HttpClient c, string u) => c.GetAsync(u); }
    internal static class SingletonHolder3413 { public static bool aeym(HttpResponseMessage r) => r.IsSuccessStatusCode; }
    internal static class SingletonHolder343 { public static DateTimeOffset qtb() => DateTimeOffset.UtcNow; }
    internal static class SingletonHolder3433 { public static void aeyq(HttpResponseMessage r) => r.Dispose(); }
    internal static class SingletonHolder344 { public static string qtd(ref long v) => v.ToString(CultureInfo.InvariantCulture); }
    internal static class SingletonHolder3443 { public static Task<string> aeys(HttpContent c) => c.ReadAsStringAsync(); }
    internal static class SingletonHolder345 { public static HMACSHA256 qtf(byte[] k) => new HMACSHA256(k); }
    internal static class SingletonHolder3453 { public static bool aeyu(string s, ref DateTimeOffset t) => DateTimeOffset.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out t); }
    internal static class SingletonHolder346 { public static byte[] qth(HMACSHA256 h, byte[] b) => h.ComputeHash(b); }
    internal static class SingletonHolder3463 { public static HttpResponseHeaders aeyw(HttpResponseMessage r) => r.Headers; }
    internal static class SingletonHolder3473 { public static DateTimeOffset? aeyy(HttpResponseHeaders h) => h.Date; }
    internal static class SingletonHolder3483 { public static bool aeza(ref DateTimeOffset? d) => d.HasValue; }
    internal static class SingletonHolder3493 { public static DateTimeOffset aezc(ref DateTimeOffset? d) => d.Value; }
    internal static class SingletonHolder3503 { public static DateTimeOffset aeze(ref DateTimeOffset d) => d.ToUniversalTime(); }
    internal static class SingletonHolder3513 { public static TimeSpan aezg(DateTimeOffset a, DateTimeOffset b) => a - b; }
    internal static class SingletonHolder3523 { public static long aezi(ref TimeSpan t) => t.Ticks; }
    internal static class SingletonHolder3533 { public static DateTimeOffset aezk(ref DateTimeOffset d, long ticks) => d.AddTicks(ticks); }
    internal static class SingletonHolder3543 { public static void aezm(HttpResponseMessage r) => r.Dispose(); }
    internal static class SingletonHolder3553 { public static FeatureGrantResponse aezo() => new FeatureGrantResponse(); }
    internal static class SingletonHolder3563 { public static void aezq(FeatureGrantResponse r, bool v) => r.Success = v; }
    internal static class SingletonHolder3573 { public static void aezs(FeatureGrantResponse r, string v) => r.Code = v; }
    internal static class SingletonHolder3623 { public static string afac(FeatureGrantResponse r) => r.Code; }
    internal static class SingletonHolder3633 { public static string afae(FeatureGrantResponse r) => r.Message; }
    internal static class SingletonHolder3673 { public static void afam(FeatureGrantResponse r, string v) => r.Feature = v; }
    internal static class SingletonHolder3683 { public static FeatureCheckRequest afao() => new FeatureCheckRequest(); }
    internal static class SingletonHolder3693 { public static void afaq(FeatureCheckRequest r, string v) => r.Token = v; }
    internal static class SingletonHolder3703 { public static void afas(FeatureCheckRequest r, string v) => r.Nonce = v; }
    internal static class SingletonHolder3713 { public static void afau(FeatureCheckRequest r, string v) => r.Feature = v; }
    internal static class SingletonHolder3723 { public static void afaw(FeatureCheckRequest r, string v) => r.Challenge = v; }
    internal static class SingletonHolder3733 { public static string afay(object o) => JsonConvert.SerializeObject(o); }
    internal static class SingletonHolder3743 { public static StringContent afba(string s, Encoding e, string t) => MediaTypeHeaderValue.TryParse(t, out _) ? new StringContent(s, e, t) : new StringContent(s, e); }
    internal static class SingletonHolder3763 { public static string afbe(string s) => s.Trim(); }
    internal static class SingletonHolder3773 { public static HttpStatusCode afbg(HttpResponseMessage r) => r.StatusCode; }
    internal static class SingletonHolder378 { public static string qvt() => Guid.NewGuid().ToString("N"); }
    internal static class SingletonHolder3783 { public static bool afbi(FeatureGrantResponse g, string u, string f, string m, string n, DateTimeOffset now) => SignedTokens.IsSessionValid(g, u, f, m, n, now); }
    internal static class SingletonHolder379 { public static bool qvv(string name, string nonce, ref string reason) => true; }
    internal static class SingletonHolder3793 { public static CancellationTokenSource afbk(TimeSpan t) => new CancellationTokenSource(t); }
    internal static class SingletonHolder3803 { public static Task<HttpResponseMessage> afbm(HttpClient c, string u, CancellationToken t) => c.GetAsync(u, t); }
    internal static class SingletonHolder3853 { public static Task afbw(TimeSpan t) => Task.Delay(t); }
    internal static class SingletonHolder3863 { public static string afby(string s) => PayloadCipher.Encrypt(s); }
    internal static class SingletonHolder3873 { public static LoginResponse afca() => new LoginResponse(); }
    internal static class SingletonHolder3883 { public static void afcc(LoginResponse r, bool v) => r.Success = v; }
    internal static class SingletonHolder3893 { public static void afce(LoginResponse r, string v) => r.Status = v; }
    internal static class SingletonHolder3903 { public static void afcg(LoginResponse r, string v) => r.Message = v; }
    internal static class SingletonHolder3913 { public static LoginRequest afci() => new LoginRequest(); }
    internal static class SingletonHolder3923 { public static void afck(LoginRequest r, string v) => r.Email = v; }
    internal static class SingletonHolder3933 { public static void afcm(LoginRequest r, string v) => r.Password = v; }
    internal static class SingletonHolder3943 { public static void afco(LoginRequest r, string v) => r.HardwareId = v; }
    internal static class SingletonHolder3953 { public static void afcq(LoginRequest r, string v) => r.IpAddress = v; }
    internal static class SingletonHolder3963 { public static void afcs(LoginRequest r, string v) => r.BotVersion = v; }
    internal static class SingletonHolder3993 { public static string afcy(LoginResponse r) => r.Message; }
    internal static class SingletonHolder4003 { public static string afda(LoginResponse r) => r.Status; }
    internal static class SingletonHolder4023 { public static bool afde(LoginResponse r) => r.Success; }
    internal static class SingletonHolder4033 { public static bool afdg(LoginResponse r, string nonce) => SignedTokens.IsTokenValid(r, nonce); }
    internal static class SingletonHolder4043 { public static void afdi(LoginResponse r, string v) => r.Token = v; }
    internal static class SingletonHolder4053 { public static SecureBuffer afdk(string s) => new SecureBuffer(s); }
    internal static class SingletonHolder4063 { public static SecureStringList afdm(List<string> l) => new SecureStringList(l); }
    internal static class SingletonHolder4073 { public static string afdo(LoginResponse r) => r.VerificationKey; }
    internal static class SingletonHolder4083 { public static string[] afdq(List<string> l) => l.ToArray(); }
    internal static class SingletonHolder4093 { public static string afds(LoginResponse r) => r.PlanName; }
    internal static class SingletonHolder4103 { public static DateTime? afdu(LoginResponse r) => r.TrialEnd; }
    internal static class SingletonHolder4113 { public static bool afdw(LoginResponse r) => r.IsActive; }
    internal static class SingletonHolder4123 { public static void afdy(string token) { } }
    internal static class SingletonHolder4163 { public static SignUpRequest afeg() => new SignUpRequest(); }
    internal static class SingletonHolder4173 { public static void afei(SignUpRequest r, string v) => r.Username = v; }
    internal static class SingletonHolder4183 { public static void afek(SignUpRequest r, string v) => r.Password = v; }
    internal static class SingletonHolder4193 { public static void afem(SignUpRequest r, string v) => r.Email = v; }
    internal static class SingletonHolder4203 { public static void afeo(SignUpRequest r, string v) => r.InviteCode = v; }
    internal static class SingletonHolder4213 { public static void afeq(SignUpRequest r, string v) => r.Fingerprint = v; }
    internal static class SingletonHolder4223 { public static void afes(SignUpRequest r, string v) => r.Nonce = v; }
    internal static class SingletonHolder4233 { public static void afeu(SignUpRequest r, string v) => r.BotVersion = v; }
    internal static class SingletonHolder4253 { public static ActionResponse afey() => new ActionResponse(); }
    internal static class SingletonHolder4263 { public static void affa(ActionResponse r, bool v) => r.Success = v; }
    internal static class SingletonHolder4273 { public static void affc(ActionResponse r, string v) => r.Status = v; }
    internal static class SingletonHolder4283 { public static void affe(ActionResponse r, string v) => r.Message = v; }
    internal static class SingletonHolder4293 { public static string affg(ActionResponse r) => r.Message; }
    internal static class SingletonHolder4303 { public static string affi(ActionResponse r) => r.Status; }
    internal static class SingletonHolder4313 { public static bool affk(ActionResponse r) => r.Success; }
    internal static class SingletonHolder4323 { public static string affm(ActionResponse r) => r.Message; }
    internal static class SingletonHolder4333 { public static string affo(ActionResponse r) => r.Status; }
    internal static class SingletonHolder4403 { public static HttpMethod afgc() => HttpMethod.Post; }
    internal static class SingletonHolder4413 { public static HttpRequestMessage afge(HttpMethod m, string p) => new HttpRequestMessage(m, p); }
    internal static class SingletonHolder4423 { public static void afgg(HttpRequestMessage m, HttpContent c) => m.Content = c; }
    internal static class SingletonHolder4443 { public static Task<HttpResponseMessage> afgk(HttpClient c, HttpRequestMessage m) => c.SendAsync(m); }
    internal static class SingletonHolder4493 { public static SessionRequest afgu() => new SessionRequest(); }
    internal static class SingletonHolder4503 { public static void afgw(SessionRequest r, string v) => r.Token = v; }
    internal static class SingletonHolder4513 { public static void afgy(SessionRequest r, string v) => r.Nonce = v; }
    internal static class SingletonHolder4523 { public static bool afha(LicenseStatusResponse s) => s.Valid; }
    internal static class SingletonHolder4533 { public static int afhc(LicenseStatusResponse s) => s.Plan; }
    internal static class SingletonHolder4543 { public static DateTime afhe(LicenseStatusResponse s) => s.ExpiresAt; }
    internal static class SingletonHolder4553 { public static string afhg(LicenseStatusResponse s) => s.RefreshToken; }
    internal static class SingletonHolder4563 { public static List<string> afhi(LicenseStatusResponse s) => s.Features; }
    internal static class SingletonHolder4573 { public static string afhk(LicenseStatusResponse s) => s.VerificationKey; }
    internal static class SingletonHolder472 { public static TimeSpan rcz(double v) => TimeSpan.FromSeconds(v); }
    internal static class StaticHolder111 { public static bool aasv() => AuthService.HasValidSession; }
    internal static class StaticHolder120 { public static (string, string)? aatn() => CredentialStore.LoadCredentials(); }
    internal static class StaticHolder121 { public static bool aatp(ref (string, string)? c) => c.HasValue; }
    internal static class StaticHolder151 { public static bool aavx() => AuthService.IsLicenseValid; }

    internal static class cbq { public static bool rob(SecureBuffer b) => b.IsEmpty; }
    internal static class cta { public static double sww(double v) => Math.Abs(v); }
    internal static class ccq { public static double rqb(ref TimeSpan t) => t.TotalSeconds; }
    internal static class BasicCodeMatcher { public static bool rmf(string a, string b) => a == b; }
    internal static class StringCompare { public static bool nsc(string a, string b, StringComparison c) => string.Equals(a, b, c); }
    internal static class EmptyLists { public static List<string> oay() => new List<string>(); }
    internal static class AwaitableWrapper { public static Task non(int ms) => Task.Delay(ms); }
    internal static class LockHelper { public static void npw(object o, ref bool taken) => Monitor.Enter(o, ref taken); }
    internal static class LockReleaser { public static void nqc(object o) => Monitor.Exit(o); }
    internal static class UtcNowSource { public static DateTime okv() => DateTime.UtcNow; }
    internal static class TokenLinker { public static CancellationToken nnf(CancellationTokenSource s) => s.Token; }
    internal static class ContinentNormalizer { public static string xeb(string s) => s.ToUpperInvariant(); }
    internal static class ErrorReporter { public static void nob(string m) => Log.Notify(m); }
    internal static class FileLocator { public static string ocx(string a, string b, string c) => Path.Combine(a, b, c); }
    internal static class AppDataPathProvider { public static string orh(Environment.SpecialFolder f) => Environment.GetFolderPath(f); }
    internal static class UserNameProvider { public static Environment.SpecialFolder opj() => Environment.SpecialFolder.ApplicationData; }
    internal static class ImageLoader { public static IEnumerable<(string FilePath, string Name)> GetCachedModules() => Process.GetCurrentProcess().Modules.Cast<ProcessModule>().Select(m => (m.FileName, m.ModuleName)); }
    internal static class InfringementSubmitter { public static void Send(string kind, string name, string path) => Log.Warn($"{kind}: {name} ({path})"); }

    // Also called by other folders of the core.
    public static partial class ErrorLogger { public static void noh(string m) => vBot.Core.Log.Error(m); public static void Log(string m) => vBot.Core.Log.Error(m); }
    public static partial class Logger2 { public static void npu(string m) => Log.Notify(m); }
    public static partial class Logger3 { public static void odt(string m) => Log.Warn(m); }
    public static partial class MessageFormatter { public static string nof(string a, string b) => string.Concat(a, b); }
    public static partial class StringFormatter { public static string nti(string a, string b, string c, string d) => string.Concat(a, b, c, d); }
    public static partial class StringEmptyChecker { public static bool nqk(string s) => string.IsNullOrEmpty(s); }
    public static partial class StringChecks { public static bool nui(string s) => string.IsNullOrEmpty(s); }
    public static partial class ExceptionFormatter { public static string nod(Exception e) => e.ToString(); public static string Format(Exception e) => e.ToString(); }
}
