namespace SolsaTec.Helpers
{
    /// <summary>
    /// .NET Framework versions the client can ask the user to upgrade to.
    /// </summary>
    public enum NetFxUpgradeTarget
    {
        NET462,
        // The upgrader's name of the same target.
        FX_46_2 = NET462
    }
}
