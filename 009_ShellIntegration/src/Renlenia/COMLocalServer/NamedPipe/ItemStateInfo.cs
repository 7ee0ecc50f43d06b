namespace Renlenia.COMLocalServer.NamedPipe
{
    /// <summary>The client's answer about one path: its state code and an optional text (e.g. who locked it).</summary>
    public class ItemStateInfo
    {
        /// <summary>The state when the client cannot be asked: 16 ("none").</summary>
        public static ItemStateInfo Default => new ItemStateInfo { State = 16 };

        public int State { get; set; }

        public string Payload { get; set; }
    }
}
