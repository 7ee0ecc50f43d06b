/*
 * Reports onboarding and sign-in screen events to the Tea analytics agent. A static constructor
 * runs once before any public method, gathering registry and hardware identifiers and initializing
 * TeaAgent with a device id, app version and custom headers. Each public method picks an event
 * name and, where needed, one extra string parameter, then passes them to SendEvent, which stamps
 * the current Unix time and the SMBIOS UUID onto the event before sending.
 */
using System.Collections.Generic;
using SolsaTec.Upgrade;
using SyvoNor.Utils;
using Tea.Net;

namespace SolsaTec.Helpers;

public static class TeaWithoutUserHelper
{
    /// <summary>
    /// Set once in the static constructor and attached as device_id to every event, even when the
    /// agent itself was initialized with the registry unique id instead.
    /// </summary>
    private static readonly string UUID;

    private const string EVENT_PC_LOGIN_SIGNUP = "pc_login_signup";

    private const string EVENT_PC_LOGIN_SIGNUP_BTN = "pc_login_signup_btn";

    private const string EVENT_PC_SIGNUP_PHONE = "pc_signup_phone";

    private const string EVENT_PC_LOGIN = "pc_login";

    private const string EVENT_PC_SIGNUP_PERSONAL_TEAM = "pc_signup_personal_team";

    private const string EVENT_PC_SIGNUP_PERSONAL_TEAM_BTN = "pc_signup_personal_team_btn";

    private const string EVENT_PC_RECEIVED_WEB_ASSISTANCE = "pc_received_web_assistance";

    private const string KEY_BTN_TYPE = "btn_type";

    private const string KEY_TYPE = "type";

    private const string BTN_TYPE_LOGIN = "login";

    private const string BTN_TYPE_SIGNUP = "signup";

    static TeaWithoutUserHelper()
    {
        var installChannel = RegistryUtils.TryGetInstallChannel();
        var uniqueId = RegistryUtils.TryGetUserUniqueId();
        UUID = DeviceUtils.GetSmBiosUuid();
        // The registry unique id wins when present; a null or empty value falls back to the SMBIOS
        // UUID.
        var deviceId = string.IsNullOrEmpty(uniqueId) ? UUID : uniqueId;

        var isAutoStart = AutoStarter.IsAutoStartEnabledInReg;

        // The version is formatted with three components before it is passed to the agent.
        var appVersion = UpgradeThread.CURRENT_VERSION.ToString(3);
        TeaAgent.Initialize(deviceId, appVersion, headerBuilder =>
        {
            // The auto-start header carries 1 or 0 rather than a boolean, read once at
            // initialization.
            _ = headerBuilder.AddCustomHeader("package", "com.example.renlenia.win_client")
                .AddCustomHeader("auto_start", isAutoStart ? 1 : 0)
                .AddCustomHeader("install_channel", installChannel);
        });
    }

    public static void SendWelcomeWizardEventAsync()
    {
        SendEvent(EVENT_PC_LOGIN_SIGNUP);
    }

    public static void SendNavigateToSignInEventAsync()
    {
        SendEvent(EVENT_PC_LOGIN_SIGNUP_BTN, new Dictionary<string, string>
        {
            { KEY_BTN_TYPE, BTN_TYPE_LOGIN }
        });
    }

    public static void SendNavigateToSignUpEventAsync()
    {
        SendEvent(EVENT_PC_LOGIN_SIGNUP_BTN, new Dictionary<string, string>
        {
            { KEY_BTN_TYPE, BTN_TYPE_SIGNUP }
        });
    }

    public static void SendSignUpPhoneNumberVerificationEventAsync()
    {
        SendEvent(EVENT_PC_SIGNUP_PHONE);
    }

    public static void SendShowLoginViewEventAsync(bool isAutoLogin = false)
    {
        const string typeAutoLogin = "auto_login";
        const string typeManualLogin = BTN_TYPE_LOGIN;
        // For example, isAutoLogin true sends type "auto_login", while false sends "login", the
        // same value the sign-in button event uses.
        var type = isAutoLogin ? typeAutoLogin : typeManualLogin;
        SendEvent(EVENT_PC_LOGIN, new Dictionary<string, string>
        {
            { KEY_TYPE, type }
        });
    }

    public static void SendShowSignUpLeadViewEventAsync()
    {
        SendEvent(EVENT_PC_SIGNUP_PERSONAL_TEAM);
    }

    public static void SendSignUpLeadButtonEventAsync(bool isForTeam)
    {
        const string valueTeam = "team";
        const string valuePersonal = "personal";
        // isForTeam true records btn_type "team"; false records "personal".
        var type = isForTeam ? valueTeam : valuePersonal;
        SendEvent(EVENT_PC_SIGNUP_PERSONAL_TEAM_BTN, new Dictionary<string, string>
        {
            { KEY_BTN_TYPE, type }
        });
    }

    public static void SendReceivedWebAssistanceEventAsync()
    {
        SendEvent(EVENT_PC_RECEIVED_WEB_ASSISTANCE);
    }

    private static void SendEvent(string eventName, Dictionary<string, string>? args = null)
    {
        // device_id is added before any caller arguments; a null args dictionary sends only the
        // timestamp and device_id.
        var eventBuilder = TeaEventBuilder.Create(eventName, DateTimeUtils.GetCurrentUnixTimeStamp())
            .AddStringParam("device_id", UUID);

        if (args != null)
        {
            foreach (var pair in args)
            {
                _ = eventBuilder.AddStringParam(pair.Key, pair.Value);
            }
        }

        TeaAgent.SendEvent(eventBuilder.Build());
    }
}
