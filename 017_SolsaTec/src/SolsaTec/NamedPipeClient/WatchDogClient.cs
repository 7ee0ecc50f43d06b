/*
 * Sends commands to a watchdog process over a named pipe through a single shared instance. Each
 * method maps to one command byte, and string payloads are sent as UTF-8. Most calls wait for and
 * check a reply. The two exit commands and the authentication notice are sent without waiting for
 * one. The authentication notice carries a JWT signed with HMAC-SHA256 that expires ten seconds
 * after creation.
 */
using System;
using JWT.Algorithms;
using JWT.Builder;
using log4net;
using SyvoNor.NamedPipe;
using SyvoNor.Utils;

namespace SolsaTec.NamedPipeClient {
  public class WatchDogClient : AbstractNamedPipeClient {
    private static readonly ILog logger =
        LogManager.GetLogger(typeof(WatchDogClient));

    /// <summary>
    /// ASCII bytes used as the HMAC key for the authentication token; the receiver must verify with
    /// the same bytes.
    /// </summary>
    private static readonly byte[] jwtSecret =
        System.Text.Encoding.ASCII.GetBytes("<WATCHDOG_JWT_SECRET>");

    private const byte CMD_RESTART = 33;
    private const byte CMD_MIGRAT_HOME_ENCODED = 34;
    private const byte CMD_NOTIFY_EXIT = 35;
    private const byte CMD_NOTIFY_SYNC_IGNORE_CHANGED = 36;
    private const byte CMD_NOTIFY_SWITCH_ACCOUNT = 37;
    private const byte CMD_NOTIFY_CACHE_DIR_CHANGED = 38;
    private const byte CMD_EXIT_AND_START_NEW_CLIENT = 39;
    private const byte CMD_START_WELCOME_WIZARD = 40;
    private const byte CMD_NOTIFY_DELETE_ACCOUNT = 41;
    private const byte CMD_NOTIFY_DELETE_ACCOUNT_AND_WIPE_DATA = 42;
    private const byte CMD_NOTIFY_ENABLE_FILE_ON_DEMAND_FOR_USER = 43;
    private const byte CMD_NOTIFY_AUTHENTICATION_SUCCEED = 44;

    private const string NamedPipeName = @"\\.\pipe\FendaDexPipe";
    private static WatchDogClient _Instance;

    /// <summary>
    /// The static constructor creates the only instance when the type is first used, and the
    /// private constructor keeps other code from making more.
    /// </summary>
    static WatchDogClient() {
      Instance = new WatchDogClient();
    }

    private WatchDogClient() : base(NamedPipeName) {}

    public static WatchDogClient Instance {
      get => _Instance;
      private set => _Instance = value;
    }

    /// <summary>
    /// Request codes under the names StartParamsHelper sends them by.
    /// </summary>
    public enum ClientRequest {
      /// <summary>
      /// Each member equals its command byte, so casting the enum to int for
      /// SendRequestAndCheckResult sends exactly that command.
      /// </summary>
      RESTART = CMD_RESTART,
      MIGRATE_HOME = CMD_MIGRAT_HOME_ENCODED,
      REINIT_IGNORE_PATH = CMD_NOTIFY_SYNC_IGNORE_CHANGED,
      SWITCH_ACCOUNT = CMD_NOTIFY_SWITCH_ACCOUNT
    }

    public void SendRequestAndCheckResult(int code, byte[] msg) {
      // The code is cast to byte unchecked, so only its low eight bits are sent; 256 would go out
      // as 0.
      SendRequestCheckResponse((byte)code, msg);
    }

    public void ExitWatchDog() {
      // Sent without waiting for a reply.
      SendRequestNoResponse(CMD_NOTIFY_EXIT, null);
    }

    public void NotifyIgnorePathChanged() {
      // The payload is the fixed UTF-8 text "change"; only the command byte identifies the notice.
      SendRequestCheckResponse(
          CMD_NOTIFY_SYNC_IGNORE_CHANGED,
          StringUtils.StringToUTF8Bytes("change"));
    }

    public void NotifyCacheDirChanged(byte[] msg) {
      SendRequestCheckResponse(CMD_NOTIFY_CACHE_DIR_CHANGED, msg);
    }

    public void NotifyHomeMigration(byte[] msg) {
      SendRequestCheckResponse(CMD_MIGRAT_HOME_ENCODED, msg);
    }

    public void NotifyRestart() {
      SendRequestCheckResponse(CMD_RESTART, null);
    }

    public void NotifySwitchAccount(string encodedName) {
      SendRequestCheckResponse(
          CMD_NOTIFY_SWITCH_ACCOUNT,
          StringUtils.StringToUTF8Bytes(encodedName));
    }

    public void NotifyStartWelcomeWizard() {
      SendRequestCheckResponse(CMD_START_WELCOME_WIZARD, null);
    }

    public void NotifyDeleteAccount(string accountName) {
      SendRequestCheckResponse(
          CMD_NOTIFY_DELETE_ACCOUNT,
          StringUtils.StringToUTF8Bytes(accountName));
    }

    public void NotifyDeleteAccountAndWipeData(string accountName) {
      SendRequestCheckResponse(
          CMD_NOTIFY_DELETE_ACCOUNT_AND_WIPE_DATA,
          StringUtils.StringToUTF8Bytes(accountName));
    }

    public void ExitAndStartNewClient() {
      SendRequestNoResponse(CMD_EXIT_AND_START_NEW_CLIENT, null);
    }

    public void NotifyEnableFileOnDemandForUser(string accountName) {
      SendRequestCheckResponse(
          CMD_NOTIFY_ENABLE_FILE_ON_DEMAND_FOR_USER,
          StringUtils.StringToUTF8Bytes(accountName));
    }

    public void NotifyAuthenticationSucceed() {
      // The token holds only an exp claim set ten seconds ahead in Unix seconds, so a receiver
      // that checks expiry accepts it only briefly after sending.
      var token = new JwtBuilder()
                      .WithAlgorithm(new HMACSHA256Algorithm())
                      .WithSecret(jwtSecret)
                      .AddClaim("exp",
                                DateTimeOffset.UtcNow.AddSeconds(10)
                                    .ToUnixTimeSeconds())
                      .Encode();
      SendRequestNoResponse(CMD_NOTIFY_AUTHENTICATION_SUCCEED,
                            StringUtils.StringToUTF8Bytes(token));
    }
  }
}
