/*
 * Checks whether a lock belongs to the current session. Both the user name and the machine name
 * must match, so a lock taken by the same user on another machine gives false.
 */
using Renlenia.Common.DAO;
using SolsaTec.Context;

using SolsaTec.DAO;
namespace SolsaTec.Extensions {
  public static class LockInfoExtension {
    public static bool IsLockedByThisMachine(this LockInfo lockInfo) {
      var username = Downstream.UserSession.GetCurrent().UserName;
      var machineName = Downstream.UserSession.GetCurrent().MachineName;

      if (lockInfo.UserName.Equals(username)) {
        return lockInfo.MachineName.Equals(machineName);
      }

      return false;
    }
  }
}
