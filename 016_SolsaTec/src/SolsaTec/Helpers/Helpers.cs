/*
 * Defines two enums: member tiers numbered from one, and publish record operations.
 */
namespace SolsaTec.Helpers
{
    public enum MemberState
    {
        FREE = 1,
        PAID1 = 2,
        PAID2 = 3
    }

    public enum PUBLISH_OBJECT_METHOD
    {
        INSERT_RECORD = 0,
        UPDATE_RECORD = 1
    }
}
