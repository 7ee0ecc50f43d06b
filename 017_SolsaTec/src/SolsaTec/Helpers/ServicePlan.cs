/*
 * Service plan tiers with explicit values, so Unknown is zero and is the enum default.
 */
namespace SolsaTec.Helpers
{
    public enum ServicePlan
    {
        Unknown = 0,

        Standard = 1,

        Advanced = 2,

        Ultimate = 3,
    }
}
