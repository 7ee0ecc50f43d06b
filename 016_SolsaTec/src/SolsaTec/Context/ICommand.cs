/*
 * Any command that can report which path it targets.
 */
using SolsaTec.Common;
namespace SolsaTec.Context
{
    public interface ICommand
    {
        RenleniaPath RenleniaPath
        {
            get;
        }
    }
}
