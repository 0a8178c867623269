/*
 * Keeps one process-wide authentication and license session in static fields and talks to a
 * license server through a single shared HttpClient. ActivateLicenseAsync and ValidateSessionAsync
 * post JSON requests and, on success, replace the stored tokens, expiry, entitlements and profile
 * values. HasEntitlement, IsLicenseValid and the watchdog timer read that state, and ClearSession
 * resets it. SessionLock guards the entitlement name array and TimeSyncLock guards the server time
 * offset fields. The private helpers build a signed request from a canonical string of method,
 * path, timestamp, nonce and body hash, track a server clock offset, and hash or HMAC payloads.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using vBot.Core.Auth.Models;
using SecureBuffer = vBot.Core.Security.cz.SecureBuffer;
using SecureStringList = vBot.Core.Security.cz.SecureStringList;

namespace vBot.Core.Auth;

public static partial class AuthService
{
	/// <summary>
	/// Created once in the static constructor and shared by every request in this class, so its
	/// base address and settings apply to all calls.
	/// </summary>
	private static readonly HttpClient Client;

	private const string ApiBaseUrl = "https://auth.service.example/api";

	/// <summary>
	/// With a value of 1, each retry loop runs attempts 0 and 1, so there are at most two requests.
	/// RetryDelays is indexed by attempt - 1, so it needs exactly MaxRetries entries.
	/// </summary>
	private const int MaxRetries = 1;

	/// <summary>
	/// Holds one entry to match MaxRetries. Raising MaxRetries without adding entries would throw
	/// IndexOutOfRangeException on the later attempts.
	/// </summary>
	private static readonly TimeSpan[] RetryDelays = new TimeSpan[1] { SingletonHolder472.rcz(ConstantProvider.neg(3)) };

	private const string TimestampHeader = "X-Timestamp";

	private const string NonceHeader = "X-Nonce";

	private const string SignatureHeader = "X-Signature";

	/// <summary>
	/// Guards serverTimeOffset, lastTimeSync, lastTimeSyncAttempt and timeSynced. They are written
	/// together after a sync, so readers see a consistent set.
	/// </summary>
	private static readonly object TimeSyncLock = new object();

	/// <summary>
	/// After a successful sync, non-forced calls to SyncServerTimeAsync return early while the time
	/// since lastTimeSync is within this interval.
	/// </summary>
	private static readonly TimeSpan TimeSyncInterval = Holder176.actr(ConstantProvider.neg(26));

	/// <summary>
	/// Stays at zero until a sync succeeds. GetServerNow adds it to the current time.
	/// </summary>
	private static TimeSpan serverTimeOffset = TimeSpan.Zero;

	private static DateTime lastTimeSync = DateTime.MinValue;

	/// <summary>
	/// Stamped before every sync attempt, forced or not. This lets repeated failures be throttled
	/// by TimeSyncRetryInterval.
	/// </summary>
	private static DateTime lastTimeSyncAttempt = DateTime.MinValue;

	/// <summary>
	/// Selects which throttle applies: TimeSyncInterval once a sync has succeeded,
	/// TimeSyncRetryInterval before that.
	/// </summary>
	private static bool timeSynced;

	private static readonly TimeSpan TimeSyncRetryInterval = Holder176.actr(ConstantProvider.neg(3));

	/// <summary>
	/// Replaced on each successful login. The previous buffer is always passed to
	/// SingletonHolder3083.aevy before the reference is overwritten or nulled, here and in
	/// ClearSession.
	/// </summary>
	private static SecureBuffer sessionToken;

	private static int licenseCode;

	/// <summary>
	/// Rebuilt from the response on every successful login or validation. HasEntitlement reads it
	/// as a string and compares it against one fixed value.
	/// </summary>
	private static SecureBuffer refreshToken;

	/// <summary>
	/// Read by IsLicenseValid, the watchdog callback and VerifyEntitlementSignature. ClearSession
	/// resets it to default(DateTime).
	/// </summary>
	private static DateTime expiryDate;

	/// <summary>
	/// Built from the server's feature list, or from an empty list when the server sends none.
	/// HasEntitlement queries it.
	/// </summary>
	private static SecureStringList entitlements;

	/// <summary>
	/// HasEntitlement returns false whenever this converts to an empty string, so a session without
	/// a key grants nothing.
	/// </summary>
	private static SecureBuffer verificationKey;

	/// <summary>
	/// Given a fresh value after every successful login or validation, unrelated to the request
	/// nonce. HasEntitlement requires it to be non-empty.
	/// </summary>
	private static string sessionNonce;

	/// <summary>
	/// In the shown code this only protects entitlementNames.
	/// </summary>
	private static readonly object SessionLock = new object();

	/// <summary>
	/// Null before login and after ClearSession, and an empty array when the server omitted names.
	/// VerifyEntitlementSignature treats null as a failure.
	/// </summary>
	private static string[] entitlementNames;

	private static string accountName;

	private static string planName;

	private static bool isTrial;

	private static DateTime? trialEnd;

	private static string licenseTier;

	/// <summary>
	/// Starts true and ClearSession sets it back to true, so a cleared session reports active until
	/// the next login overwrites it.
	/// </summary>
	private static bool isActive = true;

	/// <summary>
	/// Reset at the start of login and signup. Each failure path overwrites it, so it holds the
	/// most recent failure text.
	/// </summary>
	private static string lastError;

	private static System.Threading.Timer watchdogTimer;

	/// <summary>
	/// Backing delegate for the LoggedOut event. The watchdog invokes it directly after forcing a
	/// logout.
	/// </summary>
	private static Action loggedOutHandlers;

	/// <summary>
	/// True only when a token buffer exists and cbq.rob returns false for it. After ClearSession
	/// the field is null, so this is false.
	/// </summary>
	public static bool HasValidSession
	{
		get
		{
			if (sessionToken != null)
			{
				return !cbq.rob(sessionToken);
			}
			return false;
		}
	}

	/// <summary>
	/// Requires StaticHolder111.aasv() first. It then compares expiryDate with the time from
	/// SingletonHolder2873.aeui(), and the watchdog uses the same pair.
	/// </summary>
	public static bool IsLicenseValid
	{
		get
		{
			if (StaticHolder111.aasv())
			{
				return SingletonHolder2883.aeuk(expiryDate, SingletonHolder2873.aeui());
			}
			return false;
		}
	}

	/// <summary>
	/// Converts the secure buffer to a string on every read rather than caching it.
	/// </summary>
	public static string RefreshToken => SingletonHolder2893.aeum(refreshToken);

	public static DateTime ExpiryDate => expiryDate;

	public static string AccountName => accountName;

	public static string PlanName => planName;

	public static bool IsTrial => isTrial;

	public static DateTime? TrialEnd => trialEnd;

	public static string LicenseTier => licenseTier;

	public static bool IsActive => isActive;

	public static string LastError => lastError;

	public static event Action LoggedOut
	{
		add
		{
			Action action = loggedOutHandlers;
			Action action2;
			// Lock-free subscribe: read the current delegate, combine, then swap only if the field
			// is unchanged. If another thread swapped in between, the loop retries with the new
			// value, so no subscription is lost.
			do
			{
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange(ref loggedOutHandlers, (Action)Delegate.Combine(action2, value), action);
			}
			while (action != action2);
		}
		remove
		{
			Action action = loggedOutHandlers;
			Action action2;
			// Same compare-exchange loop as add, using Delegate.Remove. Removing a handler that is
			// not subscribed leaves the list unchanged.
			do
			{
				action2 = action;
				action = System.Threading.Interlocked.CompareExchange(ref loggedOutHandlers, (Action)Delegate.Remove(action2, value), action);
			}
			while (action != action2);
		}
	}

	/// <summary>
	/// Runs once before first use of the class, so Client and its base address are fixed for the
	/// life of the process.
	/// </summary>
	static AuthService()
	{
		HttpClientHandler handler = SingletonHolder2903.aeuo();
		SingletonHolder2913.aeuq(handler, null);
		Client = SingletonHolder2923.aeus(handler);
		// The environment variable takes precedence over the built-in default URL.
		string text = Environment.GetEnvironmentVariable("VBOT_LICENSE_URL") ?? StringTable.ndx(128771);
		// When the aebs check against the table string fails, that string is combined into the URL
		// with MessageFormatter.nof. Otherwise the URL is used unchanged.
		if (!SingletonHolder0453.aebs(text, StringTable.ndx(128817)))
		{
			text = MessageFormatter.nof(text, StringTable.ndx(128817));
		}
		SingletonHolder2933.aeuu(Client, Holder191.acuv(text));
		Holder177.actt(Client, SingletonHolder472.rcz(ConstantProvider.neg(66)));
		SingletonHolder2963.aeva(SingletonHolder2953.aeuy(SingletonHolder2943.aeuw(Client)));
		SingletonHolder2983.aeve(SingletonHolder2953.aeuy(SingletonHolder2943.aeuw(Client)), SingletonHolder2973.aevc(StringTable.ndx(128555)));
		SingletonHolder3003.aevi(SingletonHolder2993.aevg(SingletonHolder2943.aeuw(Client)), StringTable.ndx(128988));
	}

	/// <summary>
	/// Any exception, including a timeout or DNS failure, yields false, so callers get a plain
	/// reachability answer.
	/// </summary>
	public static async Task<bool> ProbeServerAsync()
	{
		try
		{
			HttpResponseMessage response = await SingletonHolder3403.aeyk(Client, StringTable.ndx(69720));
			return SingletonHolder3413.aeym(response);
		}
		catch
		{
			return false;
		}
	}

	/// <summary>
	/// The name the login window calls.
	/// </summary>
	public static Task<LoginResponse> LoginAsync(string email, string password) => ActivateLicenseAsync(email, password);

	/// <summary>
	/// Retries only on transient outcomes: a marked body, a JSON parse failure, a timeout or an
	/// HttpRequestException. Other failures return at once. Each failure builds a LoginResponse
	/// with success false, a code and lastError, and stored session state changes only on the
	/// success path.
	/// </summary>
	public static async Task<LoginResponse> ActivateLicenseAsync(string email, string password)
	{
		string reason = null;
		lastError = null;
		for (int attempt = 0; attempt <= MaxRetries; attempt++)
		{
			try
			{
				// The first attempt runs immediately. The second first awaits afbw with
				// RetryDelays[0].
				if (attempt > 0)
				{
					await SingletonHolder3853.afbw(RetryDelays[attempt - 1]);
				}
				// A new nonce is made per attempt. Only its derived proof is sent, and the raw
				// nonce is kept to check the server's reply at the nonce check below.
				string nonce = SingletonHolder378.qvt();
				string nonceProof = SingletonHolder3863.afby(nonce);
				// Failing this pre-check returns a blocked response without any network call and
				// without a retry. reason is filled through the ref argument and logged.
				if (!SingletonHolder379.qvv(StringTable.ndx(128568), nonce, ref reason))
				{
					lastError = StringTable.ndx(128514);
					ErrorLogger.noh(MessageFormatter.nof(StringTable.ndx(127273), reason));
					LoginResponse blocked = SingletonHolder3873.afca();
					SingletonHolder3883.afcc(blocked, false);
					SingletonHolder3893.afce(blocked, StringTable.ndx(127424));
					SingletonHolder3903.afcg(blocked, StringTable.ndx(128514));
					return blocked;
				}
				LoginRequest request = SingletonHolder3913.afci();
				SingletonHolder3923.afck(request, email);
				SingletonHolder3933.afcm(request, password);
				SingletonHolder3943.afco(request, nonceProof);
				SingletonHolder3953.afcq(request, StringTable.ndx(127025));
				SingletonHolder3963.afcs(request, StringTable.ndx(126988));
				StringContent content = SingletonHolder3743.afba(SingletonHolder3733.afay(request), SingletonHolder222.qjt(), StringTable.ndx(129980));
				HttpResponseMessage response = await SingletonHolder3753.afbc(StringTable.ndx(130017), content);
				string body = await SingletonHolder3443.aeys(Holder236.acyh(response));
				// A non-empty body whose afbe value matches the table code counts as an invalid
				// body. It is retried once, and then returned as a failure.
				if (!StringEmptyChecker.nqk(body) && BasicCodeMatcher.rmf(SingletonHolder3763.afbe(body), StringTable.ndx(129993)))
				{
					lastError = StringTable.ndx(130007);
					ErrorLogger.noh(StringTable.ndx(129635));
					if (attempt < MaxRetries)
					{
						continue;
					}
					Logger3.odt(StringTable.ndx(129617));
					LoginResponse invalidBody = SingletonHolder3873.afca();
					SingletonHolder3883.afcc(invalidBody, false);
					SingletonHolder3893.afce(invalidBody, StringTable.ndx(129666));
					SingletonHolder3903.afcg(invalidBody, lastError);
					return invalidBody;
				}
				// For a non-success status, the server's own error body is preferred. lastError
				// takes the first field and falls back to the second, and the parsed object is
				// returned as is.
				if (!SingletonHolder3413.aeym(response))
				{
					try
					{
						LoginResponse error = JsonConvert.DeserializeObject<LoginResponse>(body);
						if (error != null)
						{
							lastError = SingletonHolder3993.afcy(error) ?? SingletonHolder4003.afda(error);
							string summary = SingletonHolder4013.afdc(SingletonHolder4003.afda(error), SingletonHolder3993.afcy(error));
							Logger3.odt(MessageFormatter.nof(StringTable.ndx(129687), summary));
							ErrorLogger.noh(StringTable.ndx(129695));
							return error;
						}
					}
					catch
					{
					}
					// Reached when the body is not JSON or parses to null. The text includes the
					// status both as a number and by name, for example 503 and then
					// ServiceUnavailable.
					lastError = StringTable.ndx(71092) + (int)SingletonHolder3773.afbg(response) + StringTable.ndx(66524) + SingletonHolder3773.afbg(response);
					ErrorLogger.noh(StringTable.ndx(70981));
					Logger3.odt(StringTable.ndx(129617));
					LoginResponse httpFailure = SingletonHolder3873.afca();
					SingletonHolder3883.afcc(httpFailure, false);
					SingletonHolder3893.afce(httpFailure, StringTable.ndx(129666));
					SingletonHolder3903.afcg(httpFailure, lastError);
					return httpFailure;
				}
				LoginResponse result;
				// Only a JsonException is retried here. Any other exception falls through to the
				// general catch, which does not retry.
				try
				{
					result = JsonConvert.DeserializeObject<LoginResponse>(body);
				}
				catch (JsonException)
				{
					lastError = StringTable.ndx(71041);
					ErrorLogger.noh(StringTable.ndx(71151));
					if (attempt < MaxRetries)
					{
						continue;
					}
					Logger3.odt(StringTable.ndx(129617));
					LoginResponse parseFailure = SingletonHolder3873.afca();
					SingletonHolder3883.afcc(parseFailure, false);
					SingletonHolder3893.afce(parseFailure, StringTable.ndx(71123));
					SingletonHolder3903.afcg(parseFailure, lastError);
					return parseFailure;
				}
				// A successful status whose body parses to null, such as the JSON literal null, is
				// not retried.
				if (result == null)
				{
					lastError = StringTable.ndx(70680);
					ErrorLogger.noh(StringTable.ndx(70845));
					Logger3.odt(StringTable.ndx(129617));
					LoginResponse emptyResult = SingletonHolder3873.afca();
					SingletonHolder3883.afcc(emptyResult, false);
					SingletonHolder3893.afce(emptyResult, StringTable.ndx(71123));
					SingletonHolder3903.afcg(emptyResult, lastError);
					return emptyResult;
				}
				// Success requires both the success flag and a non-empty session token. Any other
				// result goes to the failure block after this branch.
				if (SingletonHolder4023.afde(result) && !StringEmptyChecker.nqk(SingletonHolder305.qqd(result)))
				{
					// The reply must match this attempt's nonce. On a mismatch the result is
					// turned into a failure and one of its fields is set to null before it is
					// returned, and no stored state changes.
					if (!SingletonHolder4033.afdg(result, nonce))
					{
						lastError = StringTable.ndx(69993);
						SingletonHolder3883.afcc(result, false);
						SingletonHolder4043.afdi(result, null);
						SingletonHolder3893.afce(result, StringTable.ndx(70078));
						SingletonHolder3903.afcg(result, lastError);
						ErrorLogger.noh(StringTable.ndx(74804));
						return result;
					}
					// From here the state is replaced in a fixed order: token, license code,
					// refresh token, expiry, entitlements, verification key, session nonce, names,
					// then profile fields. Each old secure buffer or list is released before its
					// replacement.
					if (sessionToken != null)
					{
						SingletonHolder3083.aevy(sessionToken);
					}
					sessionToken = SingletonHolder4053.afdk(SingletonHolder305.qqd(result));
					licenseCode = SingletonHolder309.qql(result);
					if (refreshToken != null)
					{
						SingletonHolder3083.aevy(refreshToken);
					}
					refreshToken = SingletonHolder4053.afdk(SingletonHolder310.qqn(result));
					expiryDate = SingletonHolder311.qqp(result);
					if (entitlements != null)
					{
						SingletonHolder3093.aewa(entitlements);
					}
					// A missing feature list becomes an empty list, so entitlements is never left
					// null after a successful login.
					List<string> features = SingletonHolder303.qpz(result) ?? EmptyLists.oay();
					entitlements = SingletonHolder4063.afdm(features);
					if (verificationKey != null)
					{
						SingletonHolder3083.aevy(verificationKey);
					}
					verificationKey = SingletonHolder4053.afdk(SingletonHolder4073.afdo(result));
					sessionNonce = SingletonHolder378.qvt();
					Logger2.npu(MessageFormatter.nof(StringTable.ndx(74975), StringEmptyChecker.nqk(SingletonHolder4073.afdo(result)) ? StringTable.ndx(75576) : StringTable.ndx(75578)));
					// The names array is swapped under SessionLock, so VerifyEntitlementSignature
					// sees either the old array or the new one as a whole.
					lock (SessionLock)
					{
						List<string> names = SingletonHolder303.qpz(result);
						entitlementNames = (names != null ? SingletonHolder4083.afdq(names) : null) ?? Array.Empty<string>();
					}
					accountName = SingletonHolder315.qqx(result);
					planName = SingletonHolder4093.afds(result);
					isTrial = SingletonHolder313.qqt(result);
					trialEnd = SingletonHolder4103.afdu(result);
					licenseTier = SingletonHolder314.qqv(result);
					isActive = SingletonHolder4113.afdw(result);
					SingletonHolder4123.afdy(SingletonHolder2893.aeum(sessionToken));
					ErrorReporter.nob(StringTable.ndx(75526));
					return result;
				}
				// Reached when the HTTP status is successful but the login is not: the flag is
				// false or the token is empty. The server's two message fields are tried before a
				// fixed fallback text.
				lastError = SingletonHolder3993.afcy(result) ?? SingletonHolder4003.afda(result) ?? StringTable.ndx(74022);
				string failureSummary = SingletonHolder4013.afdc(SingletonHolder4003.afda(result), SingletonHolder3993.afcy(result));
				Logger3.odt(MessageFormatter.nof(StringTable.ndx(129687), failureSummary));
				ErrorLogger.noh(StringTable.ndx(74027));
				return result;
			}
			catch (TaskCanceledException)
			{
				lastError = StringTable.ndx(74001);
				ErrorLogger.noh(StringTable.ndx(74066));
				if (attempt < MaxRetries)
				{
					continue;
				}
				Logger3.odt(StringTable.ndx(74171));
				LoginResponse timedOut = SingletonHolder3873.afca();
				SingletonHolder3883.afcc(timedOut, false);
				SingletonHolder3893.afce(timedOut, StringTable.ndx(74239));
				SingletonHolder3903.afcg(timedOut, lastError);
				return timedOut;
			}
			catch (HttpRequestException)
			{
				lastError = StringTable.ndx(74183);
				ErrorLogger.noh(StringTable.ndx(73740));
				if (attempt < MaxRetries)
				{
					continue;
				}
				Logger3.odt(StringTable.ndx(74171));
				LoginResponse unreachable = SingletonHolder3873.afca();
				SingletonHolder3883.afcc(unreachable, false);
				SingletonHolder3893.afce(unreachable, StringTable.ndx(73833));
				SingletonHolder3903.afcg(unreachable, lastError);
				return unreachable;
			}
			catch (Exception)
			{
				lastError = StringTable.ndx(73798);
				ErrorLogger.noh(StringTable.ndx(73901));
				Logger3.odt(StringTable.ndx(77073));
				LoginResponse unexpected = SingletonHolder3873.afca();
				SingletonHolder3883.afcc(unexpected, false);
				SingletonHolder3893.afce(unexpected, StringTable.ndx(77128));
				SingletonHolder3903.afcg(unexpected, lastError);
				return unexpected;
			}
		}
		Logger3.odt(StringTable.ndx(129617));
		LoginResponse exhausted = SingletonHolder3873.afca();
		SingletonHolder3883.afcc(exhausted, false);
		SingletonHolder3893.afce(exhausted, StringTable.ndx(77238));
		SingletonHolder3903.afcg(exhausted, StringTable.ndx(77210));
		return exhausted;
	}

	/// <summary>
	/// Normalizes a non-null status with aevk and returns the message for the first matching
	/// comparison. Several statuses share one message. A null or unmatched status falls back to a
	/// message built from detail, or to a generic text when StringChecks.nui reports detail as
	/// empty.
	/// </summary>
	public static string DescribeLoginError(string status, string detail)
	{
		string text = status != null ? SingletonHolder3013.aevk(status) : null;
		if (text != null)
		{
			if (text == StringTable.ndx(128686))
			{
				return StringTable.ndx(127807);
			}
			if (text == StringTable.ndx(128670))
			{
				return StringTable.ndx(130487);
			}
			if (text == StringTable.ndx(128763) || text == StringTable.ndx(127052) || text == StringTable.ndx(127140) || text == StringTable.ndx(127110))
			{
				return StringTable.ndx(130854);
			}
			if (text == StringTable.ndx(128727))
			{
				return StringTable.ndx(127919);
			}
			if (text == StringTable.ndx(127268))
			{
				return StringTable.ndx(127519);
			}
			if (text == StringTable.ndx(127343) || text == StringTable.ndx(127002))
			{
				return StringTable.ndx(130406);
			}
			if (text == StringTable.ndx(127416))
			{
				return StringTable.ndx(130547);
			}
			if (text == StringTable.ndx(127383))
			{
				return StringTable.ndx(130587);
			}
			if (text == StringTable.ndx(127478))
			{
				return StringTable.ndx(127528);
			}
			if (text == StringTable.ndx(127448) || text == StringTable.ndx(127121))
			{
				return StringTable.ndx(130890);
			}
			if (text == StringTable.ndx(127018) || text == StringTable.ndx(127033))
			{
				return StringTable.ndx(127658);
			}
			if (text == StringTable.ndx(126999))
			{
				return StringTable.ndx(130342);
			}
			if (text == StringTable.ndx(127227))
			{
				return StringTable.ndx(130814);
			}
			if (text == StringTable.ndx(127210))
			{
				return StringTable.ndx(131040);
			}
			if (text == StringTable.ndx(127384))
			{
				return StringTable.ndx(127940);
			}
			if (text == StringTable.ndx(127075))
			{
				return StringTable.ndx(130070);
			}
			if (text == StringTable.ndx(127089))
			{
				return StringTable.ndx(130130);
			}
			if (text == StringTable.ndx(127176))
			{
				return StringTable.ndx(131024);
			}
			if (text == StringTable.ndx(127195))
			{
				return StringTable.ndx(130722);
			}
		}
		if (!StringChecks.nui(detail))
		{
			return MessageFormatter.nof(StringTable.ndx(129285), detail);
		}
		return StringTable.ndx(129300);
	}

	/// <summary>
	/// Same lookup pattern as DescribeLoginError, with ten signup statuses and a separate pair of
	/// fallback messages.
	/// </summary>
	public static string DescribeSignupError(string status, string detail)
	{
		string text = status != null ? SingletonHolder3013.aevk(status) : null;
		if (text != null)
		{
			if (text == StringTable.ndx(129988))
			{
				return StringTable.ndx(68637);
			}
			if (text == StringTable.ndx(66522))
			{
				return StringTable.ndx(68737);
			}
			if (text == StringTable.ndx(66105))
			{
				return StringTable.ndx(68563);
			}
			if (text == StringTable.ndx(66155))
			{
				return StringTable.ndx(69276);
			}
			if (text == StringTable.ndx(66074))
			{
				return StringTable.ndx(68819);
			}
			if (text == StringTable.ndx(66168))
			{
				return StringTable.ndx(68271);
			}
			if (text == StringTable.ndx(66058))
			{
				return StringTable.ndx(68692);
			}
			if (text == StringTable.ndx(66121))
			{
				return StringTable.ndx(69403);
			}
			if (text == StringTable.ndx(66129))
			{
				return StringTable.ndx(67893);
			}
			if (text == StringTable.ndx(68648))
			{
				return StringTable.ndx(68199);
			}
		}
		if (!StringChecks.nui(detail))
		{
			return MessageFormatter.nof(StringTable.ndx(68343), detail);
		}
		return StringTable.ndx(68289);
	}

	/// <summary>
	/// Passes null for both the invite code and the fingerprint.
	/// </summary>
	public static Task<ActionResponse> SignUpAsync(string userName, string password, string email)
	{
		return SingletonHolder3023.aevm(userName, password, email, null, null);
	}

	/// <summary>
	/// Has the same retry shape as ActivateLicenseAsync, with these differences: there is no
	/// pre-check, the raw nonce is sent, the reply is not checked against the nonce, no session
	/// state is stored, and the timeout path does not call ErrorLogger.
	/// </summary>
	public static async Task<ActionResponse> SignUpWithDetailsAsync(string userName, string password, string email, string inviteCode = null, string fingerprint = null)
	{
		lastError = null;
		for (int attempt = 0; attempt <= MaxRetries; attempt++)
		{
			try
			{
				if (attempt > 0)
				{
					await SingletonHolder3853.afbw(RetryDelays[attempt - 1]);
				}
				string nonce = SingletonHolder378.qvt();
				SignUpRequest request = SingletonHolder4163.afeg();
				SingletonHolder4173.afei(request, userName);
				SingletonHolder4183.afek(request, password);
				SingletonHolder4193.afem(request, email);
				SingletonHolder4203.afeo(request, inviteCode);
				SingletonHolder4213.afeq(request, fingerprint);
				SingletonHolder4223.afes(request, nonce);
				SingletonHolder4233.afeu(request, StringTable.ndx(81901));
				StringContent content = SingletonHolder3743.afba(SingletonHolder3733.afay(request), SingletonHolder222.qjt(), StringTable.ndx(81909));
				HttpResponseMessage response = await SingletonHolder3753.afbc(StringTable.ndx(78501), content);
				string body = await SingletonHolder3443.aeys(Holder236.acyh(response));
				// A body matching the marker gets one retry. On the last attempt it becomes a
				// failure response.
				if (!StringEmptyChecker.nqk(body) && BasicCodeMatcher.rmf(SingletonHolder3763.afbe(body), StringTable.ndx(81858)))
				{
					lastError = StringTable.ndx(81856);
					ErrorLogger.noh(StringTable.ndx(81423));
					if (attempt < MaxRetries)
					{
						continue;
					}
					Logger3.odt(MessageFormatter.nof(StringTable.ndx(81528), SingletonHolder4243.afew(StringTable.ndx(81472), null)));
					ActionResponse invalidBody = SingletonHolder4253.afey();
					SingletonHolder4263.affa(invalidBody, false);
					SingletonHolder4273.affc(invalidBody, StringTable.ndx(81472));
					SingletonHolder4283.affe(invalidBody, lastError);
					return invalidBody;
				}
				if (!SingletonHolder3413.aeym(response))
				{
					try
					{
						ActionResponse error = JsonConvert.DeserializeObject<ActionResponse>(body);
						if (error != null)
						{
							lastError = SingletonHolder4293.affg(error) ?? SingletonHolder4303.affi(error);
							ErrorLogger.noh(StringTable.ndx(81493));
							Logger3.odt(MessageFormatter.nof(StringTable.ndx(81528), SingletonHolder4243.afew(SingletonHolder4303.affi(error), SingletonHolder4293.affg(error))));
							return error;
						}
					}
					catch
					{
					}
					lastError = StringTable.ndx(81606) + (int)SingletonHolder3773.afbg(response) + StringTable.ndx(81656) + SingletonHolder3773.afbg(response);
					ErrorLogger.noh(StringTable.ndx(81546));
					Logger3.odt(MessageFormatter.nof(StringTable.ndx(81528), SingletonHolder4243.afew(StringTable.ndx(81472), null)));
					ActionResponse httpFailure = SingletonHolder4253.afey();
					SingletonHolder4263.affa(httpFailure, false);
					SingletonHolder4273.affc(httpFailure, StringTable.ndx(81472));
					SingletonHolder4283.affe(httpFailure, lastError);
					return httpFailure;
				}
				// This parse is not wrapped in a JsonException handler. A malformed success body
				// goes to the general catch and is not retried.
				ActionResponse result = JsonConvert.DeserializeObject<ActionResponse>(body);
				// A successful result is only reported. An unsuccessful one sets lastError from
				// the result's two fields, falling back to a fixed text, and is still returned to
				// the caller.
				if (result != null && SingletonHolder4313.affk(result))
				{
					ErrorReporter.nob(StringTable.ndx(81623));
				}
				else
				{
					lastError = (result != null ? SingletonHolder4323.affm(result) : null) ?? (result != null ? SingletonHolder4333.affo(result) : null) ?? StringTable.ndx(79886);
					ErrorLogger.noh(StringTable.ndx(79898));
					Logger3.odt(MessageFormatter.nof(StringTable.ndx(81528), SingletonHolder4243.afew(result != null ? SingletonHolder4333.affo(result) : null, result != null ? SingletonHolder4323.affm(result) : null)));
				}
				if (result == null)
				{
					Logger3.odt(MessageFormatter.nof(StringTable.ndx(81528), SingletonHolder4243.afew(StringTable.ndx(79951), null)));
				}
				ActionResponse outcome = result;
				// A null parse result is replaced by a built failure response, so callers always
				// receive a non-null ActionResponse.
				if (result == null)
				{
					outcome = SingletonHolder4253.afey();
					SingletonHolder4263.affa(outcome, false);
					SingletonHolder4273.affc(outcome, StringTable.ndx(79951));
					SingletonHolder4283.affe(outcome, StringTable.ndx(79964));
				}
				return outcome;
			}
			catch (TaskCanceledException)
			{
				lastError = StringTable.ndx(80047);
				if (attempt < MaxRetries)
				{
					continue;
				}
				Logger3.odt(MessageFormatter.nof(StringTable.ndx(81528), SingletonHolder4243.afew(StringTable.ndx(80057), null)));
				ActionResponse timedOut = SingletonHolder4253.afey();
				SingletonHolder4263.affa(timedOut, false);
				SingletonHolder4273.affc(timedOut, StringTable.ndx(80057));
				SingletonHolder4283.affe(timedOut, lastError);
				return timedOut;
			}
			catch (HttpRequestException)
			{
				lastError = StringTable.ndx(80001);
				ErrorLogger.noh(StringTable.ndx(80111));
				if (attempt < MaxRetries)
				{
					continue;
				}
				Logger3.odt(MessageFormatter.nof(StringTable.ndx(81528), SingletonHolder4243.afew(StringTable.ndx(80087), null)));
				ActionResponse unreachable = SingletonHolder4253.afey();
				SingletonHolder4263.affa(unreachable, false);
				SingletonHolder4273.affc(unreachable, StringTable.ndx(80087));
				SingletonHolder4283.affe(unreachable, lastError);
				return unreachable;
			}
			catch (Exception)
			{
				lastError = StringTable.ndx(80676);
				ErrorLogger.noh(StringTable.ndx(80646));
				Logger3.odt(MessageFormatter.nof(StringTable.ndx(81528), SingletonHolder4243.afew(StringTable.ndx(80750), null)));
				ActionResponse unexpected = SingletonHolder4253.afey();
				SingletonHolder4263.affa(unexpected, false);
				SingletonHolder4273.affc(unexpected, StringTable.ndx(80750));
				SingletonHolder4283.affe(unexpected, lastError);
				return unexpected;
			}
		}
		Logger3.odt(MessageFormatter.nof(StringTable.ndx(81528), SingletonHolder4243.afew(StringTable.ndx(80752), null)));
		ActionResponse exhausted = SingletonHolder4253.afey();
		SingletonHolder4263.affa(exhausted, false);
		SingletonHolder4273.affc(exhausted, StringTable.ndx(80752));
		SingletonHolder4283.affe(exhausted, StringTable.ndx(80567));
		return exhausted;
	}

	/// <summary>
	/// Returns false without a request when StaticHolder111.aasv() fails. Each path returns false
	/// except a verified success.
	/// </summary>
	public static async Task<bool> ValidateSessionAsync()
	{
		if (!StaticHolder111.aasv())
		{
			return false;
		}
		try
		{
			string nonce = SingletonHolder378.qvt();
			string token = SingletonHolder2893.aeum(sessionToken);
			SessionRequest request = SingletonHolder4493.afgu();
			SingletonHolder4503.afgw(request, token);
			SingletonHolder4513.afgy(request, nonce);
			StringContent content = SingletonHolder3743.afba(SingletonHolder3733.afay(request), SingletonHolder222.qjt(), StringTable.ndx(65668));
			HttpResponseMessage response = await SingletonHolder3753.afbc(StringTable.ndx(65697), content);
			// A non-success response whose body passes afbu returns false and leaves the session
			// alone. Any other failure also calls SingletonHolder3393.aeyi, the same call the
			// watchdog makes on expiry.
			if (!SingletonHolder3413.aeym(response))
			{
				string errorBody = await SingletonHolder3443.aeys(Holder236.acyh(response));
				if (SingletonHolder3843.afbu(errorBody))
				{
					ErrorLogger.noh(StringTable.ndx(65685));
					return false;
				}
				ErrorLogger.noh(StringTable.ndx(65755));
				SingletonHolder3393.aeyi();
				return false;
			}
			string body = await SingletonHolder3443.aeys(Holder236.acyh(response));
			// A marked body is treated like a transient failure: false is returned without calling
			// aeyi.
			if (!StringEmptyChecker.nqk(body) && BasicCodeMatcher.rmf(SingletonHolder3763.afbe(body), StringTable.ndx(68885)))
			{
				ErrorLogger.noh(StringTable.ndx(69173));
				return false;
			}
			LicenseStatusResponse status = JsonConvert.DeserializeObject<LicenseStatusResponse>(body);
			// On success this refreshes license code, expiry, refresh token, entitlements, key,
			// nonce and names, but keeps the existing session token and profile fields.
			if (status != null && SingletonHolder4523.afha(status))
			{
				licenseCode = SingletonHolder4533.afhc(status);
				expiryDate = SingletonHolder4543.afhe(status);
				if (refreshToken != null)
				{
					SingletonHolder3083.aevy(refreshToken);
				}
				refreshToken = SingletonHolder4053.afdk(SingletonHolder4553.afhg(status));
				if (entitlements != null)
				{
					SingletonHolder3093.aewa(entitlements);
				}
				List<string> features = SingletonHolder4563.afhi(status) ?? EmptyLists.oay();
				entitlements = SingletonHolder4063.afdm(features);
				if (verificationKey != null)
				{
					SingletonHolder3083.aevy(verificationKey);
				}
				verificationKey = SingletonHolder4053.afdk(SingletonHolder4573.afhk(status));
				sessionNonce = SingletonHolder378.qvt();
				lock (SessionLock)
				{
					List<string> names = SingletonHolder4563.afhi(status);
					entitlementNames = (names != null ? SingletonHolder4083.afdq(names) : null) ?? Array.Empty<string>();
				}
				return true;
			}
			// A null status or a false flag gets the same aeyi call as a hard HTTP failure.
			ErrorLogger.noh(StringTable.ndx(69232));
			SingletonHolder3393.aeyi();
			return false;
		}
		catch (TaskCanceledException)
		{
			ErrorLogger.noh(StringTable.ndx(69290));
			return false;
		}
		catch (HttpRequestException)
		{
			ErrorLogger.noh(StringTable.ndx(69636));
			return false;
		}
		catch (Exception)
		{
			ErrorLogger.noh(StringTable.ndx(69795));
			return false;
		}
	}

	/// <summary>
	/// Checks run in order: the aavx guard, then a non-empty key and session nonce, then the aevo
	/// check of refresh token against key. Only after all three does a refresh token equal,
	/// ignoring case, to one fixed value grant every feature. Otherwise the entitlement list
	/// decides, and a null list gives false.
	/// </summary>
	public static bool HasEntitlement(string feature)
	{
		if (!StaticHolder151.aavx())
		{
			return false;
		}
		string text = SingletonHolder2893.aeum(refreshToken);
		string text2 = SingletonHolder2893.aeum(verificationKey);
		if (StringEmptyChecker.nqk(text2) || StringEmptyChecker.nqk(sessionNonce))
		{
			ErrorLogger.noh(StringTable.ndx(70702));
			return false;
		}
		if (!SingletonHolder3033.aevo(text, text2))
		{
			ErrorLogger.noh(StringTable.ndx(70776));
			return false;
		}
		if (StringCompare.nsc(text, StringTable.ndx(70849), StringComparison.OrdinalIgnoreCase))
		{
			return true;
		}
		if (entitlements != null)
		{
			return SingletonHolder3043.aevq(entitlements, feature);
		}
		return false;
	}

	/// <summary>
	/// Copies entitlementNames under SessionLock. The lockTaken flag makes sure the lock is
	/// released only if it was acquired. sessionNonce and expiryDate are read outside the lock and
	/// passed with the array to aevs. A null array, as before login or after ClearSession, gives
	/// false.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static bool VerifyEntitlementSignature(string userName, string signatureHex)
	{
		string[] array;
		object obj = SessionLock;
		bool lockTaken = false;
		try
		{
			LockHelper.npw(obj, ref lockTaken);
			array = entitlementNames;
		}
		finally
		{
			if (lockTaken)
			{
				LockReleaser.nqc(obj);
			}
		}
		if (array == null)
		{
			return false;
		}
		return SingletonHolder3053.aevs(userName, array, sessionNonce, expiryDate, signatureHex);
	}

	/// <summary>
	/// aatp gates the call through a ref argument. When it fails, no request is made.
	/// </summary>
	public static async Task<bool> VerifyCredentialsAsync()
	{
		(string, string)? credentials = StaticHolder120.aatn();
		if (!StaticHolder121.aatp(ref credentials))
		{
			return false;
		}
		Logger2.npu(StringTable.ndx(129273));
		// The stored pair is passed to afgm. A failure is logged with one field of the response,
		// and the same success flag is returned.
		LoginResponse response = await SingletonHolder4453.afgm(credentials.Value.Item1, credentials.Value.Item2);
		if (!SingletonHolder4023.afde(response))
		{
			ErrorLogger.noh(MessageFormatter.nof(StringTable.ndx(129895), SingletonHolder4003.afda(response)));
		}
		return SingletonHolder4023.afde(response);
	}

	/// <summary>
	/// Makes up to four attempts (0 to 3). It returns at once on success, on an empty code, or on
	/// any of the nine listed codes. Other codes are logged and followed by a wait, except after
	/// the last attempt. Example: a code outside the list on every try gives four calls, three
	/// waits, a final log line and the last result.
	/// </summary>
	public static async Task<FeatureGrantResponse> RefreshSessionAsync(string token)
	{
		// The skipped response carries the first code in the non-retry list below, so a caller
		// sees the same code either way.
		if (!StaticHolder111.aasv())
		{
			FeatureGrantResponse skipped = SingletonHolder3553.aezo();
			SingletonHolder3563.aezq(skipped, false);
			SingletonHolder3573.aezs(skipped, StringTable.ndx(72568));
			return skipped;
		}
		FeatureGrantResponse result = null;
		for (int attempt = 0; attempt <= 3; attempt++)
		{
			result = await SingletonHolder3583.aezu(token);
			if (SingletonHolder295.qpj(result) || StringEmptyChecker.nqk(SingletonHolder3623.afac(result)))
			{
				return result;
			}
			string code = SingletonHolder3623.afac(result);
			if (code == StringTable.ndx(72568) || code == StringTable.ndx(72626) || code == StringTable.ndx(72578) || code == StringTable.ndx(72246) || code == StringTable.ndx(72361) || code == StringTable.ndx(75251) || code == StringTable.ndx(75212) || code == StringTable.ndx(73883) || code == StringTable.ndx(73930))
			{
				return result;
			}
			if (attempt < 3)
			{
				Logger2.npu(StringTable.ndx(74499) + token + StringTable.ndx(74531) + code + StringTable.ndx(74550) + attempt + StringTable.ndx(74501) + 3 + StringTable.ndx(74552));
				await AwaitableWrapper.non(ConstantProvider.ned(384));
			}
		}
		Logger2.npu(StringTable.ndx(74499) + token + StringTable.ndx(74597) + 3 + StringTable.ndx(74613) + (result != null ? SingletonHolder3633.afae(result) : null));
		return result;
	}

	/// <summary>
	/// Never throws. Every failure, including an outer exception, becomes a FeatureGrantResponse
	/// with success false and a code.
	/// </summary>
	private static async Task<FeatureGrantResponse> RequestFeatureGrantAsync(string userName)
	{
		string reason = null;
		try
		{
			string nonce = SingletonHolder378.qvt();
			string token = SingletonHolder2893.aeum(sessionToken);
			// The challenge is sent with the request and later passed to afbi, so the reply is
			// checked against this exact value.
			string challenge = SingletonHolder318.qrd(SingletonHolder317.qrb(SingletonHolder321.qrj(ConstantProvider.ned(36))));
			// The same pre-check as login, but keyed by userName. A blocked call also records the
			// user name on the response.
			if (!SingletonHolder379.qvv(userName, nonce, ref reason))
			{
				ErrorLogger.noh(StringFormatter.nti(StringTable.ndx(77146), userName, StringTable.ndx(77242), reason));
				FeatureGrantResponse blocked = SingletonHolder3553.aezo();
				SingletonHolder3563.aezq(blocked, false);
				SingletonHolder3673.afam(blocked, userName);
				SingletonHolder3573.aezs(blocked, StringTable.ndx(77279));
				return blocked;
			}
			FeatureCheckRequest request = SingletonHolder3683.afao();
			SingletonHolder3693.afaq(request, token);
			SingletonHolder3703.afas(request, nonce);
			SingletonHolder3713.afau(request, userName);
			SingletonHolder3723.afaw(request, challenge);
			StringContent content = SingletonHolder3743.afba(SingletonHolder3733.afay(request), SingletonHolder222.qjt(), StringTable.ndx(76855));
			HttpResponseMessage response = await SingletonHolder3753.afbc(StringTable.ndx(76804), content);
			string body = await SingletonHolder3443.aeys(Holder236.acyh(response));
			// An empty body, a marked body, a null parse and a JSON parse failure all map to the
			// same code, so callers cannot tell them apart by code.
			if (StringChecks.nui(body))
			{
				FeatureGrantResponse emptyBody = SingletonHolder3553.aezo();
				SingletonHolder3563.aezq(emptyBody, false);
				SingletonHolder3573.aezs(emptyBody, StringTable.ndx(76818));
				return emptyBody;
			}
			if (BasicCodeMatcher.rmf(SingletonHolder3763.afbe(body), StringTable.ndx(76899)))
			{
				FeatureGrantResponse invalidBody = SingletonHolder3553.aezo();
				SingletonHolder3563.aezq(invalidBody, false);
				SingletonHolder3573.aezs(invalidBody, StringTable.ndx(76818));
				return invalidBody;
			}
			try
			{
				FeatureGrantResponse result = JsonConvert.DeserializeObject<FeatureGrantResponse>(body);
				if (result == null)
				{
					FeatureGrantResponse emptyResult = SingletonHolder3553.aezo();
					SingletonHolder3563.aezq(emptyResult, false);
					SingletonHolder3573.aezs(emptyResult, StringTable.ndx(76818));
					return emptyResult;
				}
				// A non-success body that parses is returned as the server sent it. When the
				// status equals ConstantProvider.ned(619) and the code is empty, a table code is
				// filled in.
				if (!SingletonHolder3413.aeym(response))
				{
					if ((int)SingletonHolder3773.afbg(response) == ConstantProvider.ned(619) && StringChecks.nui(SingletonHolder3623.afac(result)))
					{
						SingletonHolder3573.aezs(result, StringTable.ndx(76897));
					}
					return result;
				}
				// Only a result claiming success is verified, against token, userName, nonce,
				// challenge and the current aewe time. A result with success false is returned
				// without this check.
				if (SingletonHolder295.qpj(result) && !SingletonHolder3783.afbi(result, token, userName, nonce, challenge, SingletonHolder3113.aewe()))
				{
					ErrorLogger.noh(StringTable.ndx(76913));
					FeatureGrantResponse rejected = SingletonHolder3553.aezo();
					SingletonHolder3563.aezq(rejected, false);
					SingletonHolder3673.afam(rejected, userName);
					SingletonHolder3573.aezs(rejected, StringTable.ndx(76983));
					return rejected;
				}
				return result;
			}
			catch (JsonException)
			{
				FeatureGrantResponse parseFailure = SingletonHolder3553.aezo();
				SingletonHolder3563.aezq(parseFailure, false);
				SingletonHolder3573.aezs(parseFailure, StringTable.ndx(76818));
				return parseFailure;
			}
		}
		catch (Exception)
		{
			FeatureGrantResponse failure = SingletonHolder3553.aezo();
			SingletonHolder3563.aezq(failure, false);
			SingletonHolder3573.aezs(failure, StringTable.ndx(76930));
			return failure;
		}
	}

	/// <summary>
	/// Calls aevu first, as ClearSession also does. The timer has the same due time and period, and
	/// its callback runs on a thread-pool thread.
	/// </summary>
	public static void StartWatchdog()
	{
		SingletonHolder3063.aevu();
		watchdogTimer = SingletonHolder3073.aevw(delegate
		{
			// Acts only when aasv passes and the expiry comparison against aeui() holds. It then
			// calls aeyi, raises LoggedOut and calls aevu again.
			if (StaticHolder111.aasv() && SingletonHolder3383.aeyg(expiryDate, SingletonHolder2873.aeui()))
			{
				ErrorLogger.noh("[License] LICENSE EXPIRED (watchdog). Forcing logout...");
				SingletonHolder3393.aeyi();
				try
				{
					// The delegate is copied to a local first, so an unsubscribe on another thread
					// cannot null it between the check and the call. Handler exceptions are
					// swallowed so the timer keeps running.
					Action action = loggedOutHandlers;
					if (action != null)
					{
						action();
					}
				}
				catch
				{
				}
				SingletonHolder3063.aevu();
			}
		}, null, SingletonHolder472.rcz(ConstantProvider.neg(43)), SingletonHolder472.rcz(ConstantProvider.neg(43)));
	}

	/// <summary>
	/// The field is nulled even when it was already null, so calling this twice is harmless.
	/// </summary>
	public static void StopWatchdog()
	{
		if (watchdogTimer != null)
		{
			SingletonHolder142.qdp(watchdogTimer);
		}
		watchdogTimer = null;
	}

	/// <summary>
	/// Releases each secure buffer and the entitlement list before nulling the reference. The names
	/// array is cleared under SessionLock, profile fields go back to their defaults, and isActive
	/// is set to true.
	/// </summary>
	public static void ClearSession()
	{
		SingletonHolder3063.aevu();
		if (sessionToken != null)
		{
			SingletonHolder3083.aevy(sessionToken);
		}
		sessionToken = null;
		licenseCode = 0;
		if (refreshToken != null)
		{
			SingletonHolder3083.aevy(refreshToken);
		}
		refreshToken = null;
		if (entitlements != null)
		{
			SingletonHolder3093.aewa(entitlements);
		}
		entitlements = null;
		if (verificationKey != null)
		{
			SingletonHolder3083.aevy(verificationKey);
		}
		verificationKey = null;
		sessionNonce = null;
		lock (SessionLock)
		{
			entitlementNames = null;
		}
		SingletonHolder3103.aewc();
		accountName = null;
		planName = null;
		isTrial = false;
		trialEnd = default(DateTime?);
		licenseTier = null;
		isActive = true;
		expiryDate = default(DateTime);
	}

	/// <summary>
	/// The content is read into a string once, so the same JSON can be sent again. affw is awaited
	/// with false before the first send and with true before the retry.
	/// </summary>
	private static async Task<HttpResponseMessage> PostSignedAsync(string path, HttpContent content)
	{
		string json = await SingletonHolder3443.aeys(content);
		await SingletonHolder4373.affw(false);
		HttpResponseMessage response = await SingletonHolder4383.affy(path, json);
		// There is at most one resend. It needs both a status equal to ConstantProvider.ned(619)
		// and a true afga result for the first response, and that first response is passed to aeyq
		// before being replaced.
		bool retry = (int)SingletonHolder3773.afbg(response) == ConstantProvider.ned(619);
		if (retry)
		{
			retry = await SingletonHolder4393.afga(response);
		}
		if (retry)
		{
			SingletonHolder3433.aeyq(response);
			await SingletonHolder4373.affw(true);
			response = await SingletonHolder4383.affy(path, json);
		}
		return response;
	}

	/// <summary>
	/// A fresh HttpRequestMessage and StringContent are built on every call, because HttpClient
	/// rejects sending the same request message twice. afgi receives the request together with the
	/// exact JSON before it is sent.
	/// </summary>
	private static async Task<HttpResponseMessage> SendSignedRequestAsync(string path, string json)
	{
		HttpRequestMessage request = SingletonHolder4413.afge(SingletonHolder4403.afgc(), path);
		SingletonHolder4423.afgg(request, SingletonHolder3743.afba(json, SingletonHolder222.qjt(), StringTable.ndx(128746)));
		SingletonHolder4433.afgi(request, json);
		return await SingletonHolder4443.afgk(Client, request);
	}

	/// <summary>
	/// The signature covers five fields joined by one separator, in the order method, path,
	/// timestamp, nonce and body hash. Changing the order, separator or path normalization alters
	/// the signature for the same request.
	/// </summary>
	private static void SignRequest(HttpRequestMessage request, string body)
	{
		DateTimeOffset now = SingletonHolder3113.aewe();
		long seconds = SingletonHolder301.qpv(ref now);
		string timestamp = SingletonHolder344.qtd(ref seconds);
		Guid nonceId = Holder194.acvb();
		string nonce = Holder195.acvd(ref nonceId, StringTable.ndx(71434));
		Uri requestUri = SingletonHolder3123.aewg(request);
		Uri target;
		// The request URI is used as is when the aewi checks on it or on the client's base
		// address, or the aewk check on it, rule out combining. Otherwise it is resolved against
		// Client's base address, so the signed path matches the address actually requested.
		if (!SingletonHolder3133.aewi(requestUri, null) || SingletonHolder3143.aewk(requestUri) || !SingletonHolder3133.aewi(SingletonHolder3153.aewm(Client), null))
		{
			target = requestUri;
		}
		else
		{
			target = SingletonHolder3163.aewo(SingletonHolder3153.aewm(Client), requestUri);
		}
		string path = target == null ? null : SingletonHolder3173.aewq(target);
		if (path == null)
		{
			path = StringTable.ndx(71447);
		}
		string method = ContinentNormalizer.xeb(SingletonHolder3193.aewu(SingletonHolder3183.aews(request)));
		// A null body is hashed as an empty string, so requests without a body still get a defined
		// hash.
		string bodyHash = SingletonHolder3203.aeww(body ?? string.Empty);
		string canonical = method + StringTable.ndx(71329) + path + StringTable.ndx(71329) + timestamp + StringTable.ndx(71329) + nonce + StringTable.ndx(71329) + bodyHash;
		string signature = SingletonHolder3213.aewy(canonical);
		// Removing each header before adding it means re-signing the same request replaces the
		// values instead of adding duplicates.
		SingletonHolder3233.aexc(SingletonHolder3223.aexa(request), StringTable.ndx(71261));
		SingletonHolder3233.aexc(SingletonHolder3223.aexa(request), StringTable.ndx(71445));
		SingletonHolder3233.aexc(SingletonHolder3223.aexa(request), StringTable.ndx(71352));
		SingletonHolder3243.aexe(SingletonHolder3223.aexa(request), StringTable.ndx(71261), timestamp);
		SingletonHolder3243.aexe(SingletonHolder3223.aexa(request), StringTable.ndx(71445), nonce);
		SingletonHolder3243.aexe(SingletonHolder3223.aexa(request), StringTable.ndx(71352), signature);
	}

	/// <summary>
	/// A non-forced call returns early while the last success is fresh or, before any success,
	/// while the last attempt is recent. A forced call always proceeds, but still stamps
	/// lastTimeSyncAttempt.
	/// </summary>
	private static async Task SyncServerTimeAsync(bool forced)
	{
		if (!forced)
		{
			lock (TimeSyncLock)
			{
				if (timeSynced && SingletonHolder0642.yrp(SingletonHolder2422.zjt(UtcNowSource.okv(), lastTimeSync), TimeSyncInterval))
				{
					return;
				}
				if (!timeSynced && SingletonHolder0642.yrp(SingletonHolder2422.zjt(UtcNowSource.okv(), lastTimeSyncAttempt), TimeSyncRetryInterval))
				{
					return;
				}
				lastTimeSyncAttempt = UtcNowSource.okv();
			}
		}
		else
		{
			lock (TimeSyncLock)
			{
				lastTimeSyncAttempt = UtcNowSource.okv();
			}
		}
		try
		{
			DateTimeOffset requestSent = SingletonHolder343.qtb();
			HttpResponseMessage response = null;
			try
			{
				// When the first path fails, that response is passed to aeyq and the second path
				// is tried. If that also fails, the method returns and keeps the old offset.
				response = await SingletonHolder3423.aeyo(StringTable.ndx(69873));
				if (!SingletonHolder3413.aeym(response))
				{
					SingletonHolder3433.aeyq(response);
					response = await SingletonHolder3423.aeyo(StringTable.ndx(69825));
				}
				if (!SingletonHolder3413.aeym(response))
				{
					return;
				}
				string body = await SingletonHolder3443.aeys(Holder236.acyh(response));
				DateTimeOffset responseReceived = SingletonHolder343.qtb();
				DateTimeOffset serverTime = default(DateTimeOffset);
				// Prefers a time parsed from the body and falls back to the response's date
				// header. When neither yields a value, no state changes.
				if (!SingletonHolder3453.aeyu(body, ref serverTime))
				{
					DateTimeOffset? headerDate = SingletonHolder3473.aeyy(SingletonHolder3463.aeyw(response));
					if (!SingletonHolder3483.aeza(ref headerDate))
					{
						return;
					}
					headerDate = SingletonHolder3473.aeyy(SingletonHolder3463.aeyw(response));
					DateTimeOffset headerValue = SingletonHolder3493.aezc(ref headerDate);
					serverTime = SingletonHolder3503.aeze(ref headerValue);
				}
				TimeSpan roundTrip = SingletonHolder3513.aezg(responseReceived, requestSent);
				// Assumes the server read its clock halfway through the round trip. Example: sent
				// at 10:00:00.000, received at 10:00:00.400, server reports 10:00:05.200. The
				// midpoint is 10:00:00.200, giving an offset of +5 seconds.
				DateTimeOffset midpoint = SingletonHolder3533.aezk(ref requestSent, SingletonHolder3523.aezi(ref roundTrip) / 2);
				TimeSpan offset = SingletonHolder3513.aezg(SingletonHolder3503.aeze(ref serverTime), midpoint);
				// Offset, sync time and flag are set together under the lock, so GetServerNow
				// never sees a new flag paired with an old offset.
				lock (TimeSyncLock)
				{
					serverTimeOffset = offset;
					lastTimeSync = UtcNowSource.okv();
					timeSynced = true;
				}
				// Only logs. A large offset is still stored and applied.
				if (cta.sww(ccq.rqb(ref offset)) > ConstantProvider.neg(26))
				{
					Logger2.npu(StringTable.ndx(73333) + ccq.rqb(ref offset).ToString(StringTable.ndx(73334)) + StringTable.ndx(73320));
				}
			}
			finally
			{
				// The response is handed to aezm whether parsing succeeded, failed or returned
				// early.
				if (response != null)
				{
					SingletonHolder3543.aezm(response);
				}
			}
		}
		catch
		{
			Logger2.npu(StringTable.ndx(73348));
		}
	}

	/// <summary>
	/// Each call gets its own CancellationTokenSource with a fixed timeout. It is disposed only
	/// after the awaited call finishes, and a timeout surfaces as an exception to the caller.
	/// </summary>
	private static async Task<HttpResponseMessage> GetWithTimeoutAsync(string url)
	{
		using (CancellationTokenSource cancellation = SingletonHolder3793.afbk(SingletonHolder472.rcz(ConstantProvider.neg(24))))
		{
			return await SingletonHolder3803.afbm(Client, url, TokenLinker.nnf(cancellation));
		}
	}

	/// <summary>
	/// Reads the offset under TimeSyncLock and adds it to the qtb time. qtb is the same clock used
	/// to time the sync round trip.
	/// </summary>
	private static DateTimeOffset GetServerNow()
	{
		TimeSpan offset;
		object obj = TimeSyncLock;
		bool lockTaken = false;
		try
		{
			LockHelper.npw(obj, ref lockTaken);
			offset = serverTimeOffset;
		}
		finally
		{
			if (lockTaken)
			{
				LockReleaser.nqc(obj);
			}
		}
		DateTimeOffset now = SingletonHolder343.qtb();
		return SingletonHolder3303.aexq(ref now, offset);
	}

	private static DateTime GetUtcNow()
	{
		DateTimeOffset now = SingletonHolder3113.aewe();
		return SingletonHolder3313.aexs(ref now);
	}

	/// <summary>
	/// Reads the whole body and applies afbu, the same check ValidateSessionAsync uses to decide
	/// whether to keep the session.
	/// </summary>
	private static async Task<bool> IsRetryableResponseAsync(HttpResponseMessage response)
	{
		return SingletonHolder3843.afbu(await SingletonHolder3443.aeys(Holder236.acyh(response)));
	}

	/// <summary>
	/// Null or empty input per nui gives false. Otherwise it does a case-insensitive ordinal
	/// substring search.
	/// </summary>
	private static bool ContainsMarker(string value)
	{
		if (!StringChecks.nui(value))
		{
			return SingletonHolder263.qmx(value, StringTable.ndx(69915), StringComparison.OrdinalIgnoreCase) >= 0;
		}
		return false;
	}

	/// <summary>
	/// The result string is built first. The payload bytes and the digest are then both passed to
	/// qoz and qpb.
	/// </summary>
	private static string ComputeHash(string payload)
	{
		byte[] array = SingletonHolder227.qkd(SingletonHolder222.qjt(), payload);
		byte[] value = SingletonHolder316.qqz(array);
		string result = SingletonHolder318.qrd(SingletonHolder317.qrb(value));
		SingletonHolder291.qpb(SingletonHolder290.qoz(array));
		SingletonHolder291.qpb(SingletonHolder290.qoz(value));
		return result;
	}

	/// <summary>
	/// The key bytes come from aexu. The finally block passes key and payload arrays to the
	/// clearing helpers even if hashing throws, and HMACSHA256 is disposed by the using
	/// declaration.
	/// </summary>
	private static string ComputeHmac(string plaintext)
	{
		byte[] array = SingletonHolder3323.aexu();
		byte[] buf = SingletonHolder227.qkd(SingletonHolder222.qjt(), plaintext);
		try
		{
			using HMACSHA256 key = SingletonHolder345.qtf(array);
			byte[] rv = SingletonHolder346.qth(key, buf);
			string result = SingletonHolder320.qrh(rv);
			SingletonHolder291.qpb(SingletonHolder290.qoz(rv));
			return result;
		}
		finally
		{
			SingletonHolder291.qpb(SingletonHolder290.qoz(array));
			SingletonHolder291.qpb(SingletonHolder290.qoz(buf));
		}
	}

	/// <summary>
	/// Formats four values with StringFormatter.nti and encodes the result with the shared encoding
	/// from SingletonHolder222.qjt.
	/// </summary>
	private static byte[] BuildKeyMaterial()
	{
		string s = StringFormatter.nti(SingletonHolder3333.aexw(), SingletonHolder3343.aexy(), SingletonHolder3353.aeya(), SingletonHolder3363.aeyc());
		return SingletonHolder227.qkd(SingletonHolder222.qjt(), s);
	}

	/// <summary>
	/// Marked NoInlining and returns one StringTable entry; GetKeyPart2 to GetKeyPart4 follow the
	/// same pattern.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string GetKeyPart1()
	{
		return StringTable.ndx(70069);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string GetKeyPart2()
	{
		return StringTable.ndx(70119);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string GetKeyPart3()
	{
		return StringTable.ndx(69676);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static string GetKeyPart4()
	{
		return StringTable.ndx(69680);
	}
}
