namespace SolsaTec.Badge.DebugTool {
    /// <summary>
    /// @Description:  DebugTool_Property
    /// </summary>
#if(Renlenia_Debug)
    public class Property
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
#endif
}
