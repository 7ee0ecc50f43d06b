/*
 * Holds the badge messages defined in an XML resource and picks the one that fits the current
 * document state. A lazily built list is filled once by parsing each BadgeMessage element through
 * FromXml, which reads attributes with GetAttribute and turns button descriptions into commands
 * with CommandFromString. FindByConditions forces that load on its first call, returns the first
 * message whose trigger conditions match, and refreshes that shared instance's UI strings before
 * handing it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;
using SolsaTec.Wpf.Infrastructure.Extensions;
using log4net;
using SolsaTec.Badge.Common;

namespace SolsaTec.Badge.UICore.UIMessage {
  public class BadgeMessage {
    private static readonly ILog logger = LogManager.GetLogger(typeof(BadgeMessage));
    private static readonly Regex buttonCommandRegex = new Regex(@"#(?<Command>.+)", RegexOptions.Compiled);

    /// <summary>
    /// Lazy's default thread-safe mode caches a thrown exception, so a missing resource or a
    /// malformed entry makes every later FindByConditions call rethrow the same error.
    /// </summary>
    private static readonly Lazy<IReadOnlyList<BadgeMessage>> messagesLazy =
        new Lazy<IReadOnlyList<BadgeMessage>>(
            () => {
              var xmlStream =
                  System.Windows.Application.GetResourceStream(new Uri(@"UI/Resources/BadgeMessages.xml",
                                                                        UriKind.Relative));

              if (xmlStream == null) {
                throw new FileNotFoundException("用于配置角标消息的资源文件丢失");
              }

              return XElement.Load(xmlStream.Stream)
                          .Elements("BadgeMessage")
                          .Select(
                              x => {
                                try {
                                  return FromXml(x);
                                } catch (Exception ex) {
                                  logger.Error("从 xml 加载配置失败，请检查配置文件是否正确", ex);
                                  // The error is logged and rethrown, so one bad entry fails the
                                  // whole list rather than being skipped.
                                  throw;
                                }
                              }).ToList().AsReadOnly();
            });

    public BadgeMessage() {
    }

    public string Key { get; private set; }

    public string Description { get; private set; }

    public string Icon { get; private set; }

    public BadgeCommand Button1Command { get; private set; }

    public object Button1CommandParameter { get; private set; }

    public BadgeCommand Button2Command { get; private set; }

    public object Button2CommandParameter { get; private set; }

    public bool StaysOpen { get; private set; }

    /// <summary>
    /// The true default applies only to instances built with the public constructor; FromXml sets
    /// false when the PopupMessage attribute is absent.
    /// </summary>
    public bool PopupMessage { get; private set; } = true;

    public TriggerConditions Conditions { get; private set; }

    public BadgeUiStrings Strings { get; private set; }

    public static BadgeMessage FindByConditions(Features conditions) {
      // Order in the XML decides priority: the first matching entry wins. An entry without
      // conditions has null Conditions and never matches. If nothing matches, the result is null.
      var badge = messagesLazy.Value.FirstOrDefault(x => x.Conditions?.Match(conditions) ?? false);

      badge?.Strings?.UpdateUiStrings();
      return badge;
    }

    #region Helpers

    private static BadgeMessage FromXml(XElement xmlConfigElement) {
      var triggerConditionConfig = xmlConfigElement.Element("TriggerConditionConfig");
      // Each condition is nullable, so an absent attribute stays null rather than becoming false.
      var triggerConditions = triggerConditionConfig == null ? null : new TriggerConditions {
          IsEditor = GetAttribute<bool?>(triggerConditionConfig, "IsEditor"),
          LockedStatus = GetAttribute<LockedStatus?>(triggerConditionConfig, "LockedStatus"),
          CanOnlineEdit = GetAttribute<bool?>(triggerConditionConfig, "CanOnlineEdit"),
          IsInvited = GetAttribute<bool?>(triggerConditionConfig, "IsInvited"),
          IsSentInvitation = GetAttribute<bool?>(triggerConditionConfig, "IsSentInvitation"),
          HasOldViewer = GetAttribute<bool?>(triggerConditionConfig, "HasOldViewer"),
          HasNewViewer = GetAttribute<bool?>(triggerConditionConfig, "HasNewViewer"),
          LockerIsOnline = GetAttribute<bool?>(triggerConditionConfig, "LockerIsOnline"),
          IsLockedBySelf = GetAttribute<bool?>(triggerConditionConfig, "IsLockedBySelf"),
          HasNewVersion = GetAttribute<bool?>(triggerConditionConfig, "HasNewVersion"),
          DocumentCategory = GetAttribute<DocumentCategory?>(triggerConditionConfig, "DocumentCategory")
      };
      // BadgeUiStrings blocks without a Lang attribute count as zh-CN. Blocks sharing a language
      // are merged, because Elements runs over every element in the group. A String key repeated
      // within one language, or a String with no Key attribute, makes ToDictionary throw.
      var strings = xmlConfigElement.Elements("Langs")
                                    .SelectMany(langs => langs.Elements("BadgeUiStrings"))
                                    .GroupBy(lang => GetAttribute(lang, "Lang", "zh-CN"))
                                    .ToDictionary(group => group.Key,
                                                  group => group.Elements("String")
                                                                .ToDictionary(s => GetAttribute<string>(s, "Key"),
                                                                              s => GetAttribute<string>(s, "Value")));

      return new BadgeMessage {
          Key = GetAttribute<string>(xmlConfigElement, "Key"),
          Description = GetAttribute<string>(xmlConfigElement, "Description"),
          Icon = GetAttribute<string>(xmlConfigElement, "Icon"),
          StaysOpen = GetAttribute(xmlConfigElement, "StaysOpen", false),
          PopupMessage = GetAttribute(xmlConfigElement, "PopupMessage", false),
          Conditions = triggerConditions,
          Strings = new BadgeUiStrings(strings),
          Button1Command = CommandFromString(GetAttribute<string>(xmlConfigElement, "Button1Command")),
          Button1CommandParameter = GetAttribute<string>(xmlConfigElement, "Button1CommandParameter"),
          Button2Command = CommandFromString(GetAttribute<string>(xmlConfigElement, "Button2Command")),
          Button2CommandParameter = GetAttribute<string>(xmlConfigElement, "Button2CommandParameter")
      };
    }

    private static BadgeCommand CommandFromString(string commandDescription) {
      if (string.IsNullOrWhiteSpace(commandDescription)) {
        return null;
      }

      // The pattern is unanchored and takes everything after the first '#', so "x#Open" gives
      // "Open" and "a#b#c" gives "b#c". A lone "#" fails because .+ needs at least one character.
      var match = buttonCommandRegex.Match(commandDescription);

      if (!match.Success) {
        return null;
      }

      // Groups[1] is the named Command group, since the pattern has no unnamed groups to number
      // before it.
      return BadgeCommands.GetByName(match.Groups[1].Value);
    }

    private static T GetAttribute<T>(XElement element, string name, T defaultValue = default) {
      string value = element.Attribute(name)?.Value;

      // Only a missing attribute falls back to the default. An empty value is not null and is
      // still passed to CastTo.
      if (value == null) {
        return defaultValue;
      }

      return value.CastTo<T>();
    }

    #endregion
  }
}
