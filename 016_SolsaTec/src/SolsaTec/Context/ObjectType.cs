/*
 * Names the two object kinds: FILE and DIRECTORY.
 */
namespace SolsaTec.Context
{
    public enum ObjectType
    {
        FILE, 
        DIRECTORY
    }
}
