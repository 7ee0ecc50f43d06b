namespace SyvoNor
{
    /// <summary>
    /// When folders of a cloud-files sync root are populated on demand (setting
    /// renlenia.cloud_filter.on_demand_population.policy, 0 to 3).
    /// </summary>
    public enum OnDemandPopulationPolicy
    {
        Auto = 0,
        CONTINUOUS = 1,
        FIRST_SYNC_LEVEL = 2,
        MANUAL = 3
    }
}
