/*
 * Defines the JSON payloads exchanged with a badge server, mapping PascalCase members to camelCase
 * keys through Newtonsoft attributes. The subscribe, unsubscribe, members, notify and sender
 * payloads inherit FileData, so each serializes sandboxId and path beside its own fields.
 * BatchSubscribeData stands apart and lists files through BatchFileData. BadgeServerResponse reads
 * an error code and message back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SolsaTec.Badge.Models;

namespace SolsaTec.Badge.Network
{
    public class FileData
    {
        /// <summary>
        /// Both keys default to empty strings, so a payload built with a parameterless constructor
        /// serializes "" rather than null.
        /// </summary>
        [JsonProperty("sandboxId")]
        public string SandboxId { get; set; } = string.Empty;
        [JsonProperty("path")]
        public string Path { get; set; } = string.Empty;
        public FileData()
        {
        }

        /// <summary>
        /// Null arguments are stored as null, replacing the empty-string defaults.
        /// </summary>
        public FileData(string sandboxId, string path)
        {
            this.SandboxId = sandboxId;
            this.Path = path;
        }
    }

    public class BadgeServerResponse
    {
        public BadgeServerResponse()
        {
        }

        /// <summary>
        /// Newtonsoft still fills these private setters on deserialization because the members
        /// carry JsonProperty.
        /// </summary>
        [JsonProperty("errorCode")]
        public string ErrorCode { get; private set; }

        [JsonProperty("detailMsg")]
        public string DetailMsg { get; private set; }

        public override string ToString()
        {
            // A null member shows as empty text in the message.
            return $"error code: {ErrorCode}. detail msg: {DetailMsg}";
        }
    }

    public class SubscribeData : FileData
    {
        public SubscribeData() { }

        [JsonProperty("machineId")]
        public string MachineId { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("nickname")]
        public string NickName { get; set; }

        [JsonProperty("badgeToken")]
        public string BadgeToken { get; set; }

    }

    public class BatchSubscribeData
    {
        public BatchSubscribeData() { }

        [JsonProperty("machineId")]
        public string MachineId { get; set; }

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("nickname")]
        public string NickName { get; set; }

        [JsonProperty("badgeToken")]
        public string BadgeToken { get; set; }
        /// <summary>
        /// Each entry names one sandbox and several paths within it, since this class has no
        /// top-level sandboxId or path of its own.
        /// </summary>
        [JsonProperty("files")]
        public List<BatchFileData> Files { get; set; }
    }

    public class BatchFileData
    {
        public BatchFileData() { }
        [JsonProperty("sandboxId")]
        public string SandboxId { get; set; }

        [JsonProperty("paths")]
        public List<string> Paths { get; set; }
    }

    public class UnsubscribeData : FileData
    {
        public UnsubscribeData() { }

        [JsonProperty("machineId")]
        public string MachineId { get; set; }

        [JsonProperty("badgeToken")]
        public string BadgeToken { get; set; }
    }

    public class MembersData : FileData
    {
        public MembersData() { }

        /// <summary>
        /// Members arrive nested as data.members, which MembersList mirrors.
        /// </summary>
        [JsonProperty("data")]
        public MembersList Data { get; set; }
    }

    public class MembersList
    {
        public MembersList() { }
        [JsonProperty("members")]
        public List<BadgeMember> Members { get; set; }
    }

    public class NotifyData : FileData
    {
        public NotifyData() { }

        [JsonProperty("badgeToken")]
        public string BadgeToken { get; set; }
        [JsonProperty("sender")]
        public string Sender { get; set; }
        [JsonProperty("receivers")]
        public string[] Receivers { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
        /// <summary>
        /// Serialized according to the runtime type of whatever value is assigned.
        /// </summary>
        [JsonProperty("data")]
        public object Data { get; set; }
    }

    public class SenderData : FileData
    {
        public SenderData() { }
        [JsonProperty("sender")]
        public BadgeMember Sender { get; set; }
    }
}
