/*
 * Reads the machine's SMBIOS UUID through WMI and returns the first non-empty string UUID across
 * the Win32_ComputerSystemProduct instances. A WMI failure is logged as a warning and, like
 * finding no UUID, returns the all-zero constant.
 */
using System;
using System.Management;
using log4net;



namespace SyvoNor.Utils
{

  public static class DeviceUtils
  {
    public const string EmptySmBiosUuid = "00000000-0000-0000-0000-000000000000";

    private const string Win32_ComputerSystemProduct = "Win32_ComputerSystemProduct";
    private const string UUID = "UUID";
    private static readonly ILog sLog = LogManager.GetLogger(typeof(DeviceUtils));

    public static string GetSmBiosUuid()
    {
      return GetUuid(Win32_ComputerSystemProduct, UUID);
    }

    private static string GetUuid(string ccClassName, string ccPropertyName)
    {
      try
      {
        using (var mc = new ManagementClass(ccClassName))
        {
          foreach (var obj in mc.GetInstances())
          {
            // Disposes each instance, including the one returned early.
            using (obj)
            {
              // The pattern skips null and non-string values and moves on to the next instance.
              if (obj[ccPropertyName] is string uuid && !string.IsNullOrEmpty(uuid))
              {
                return uuid;
              }
            }
          }
        }
      }
      catch (Exception e)
      {
        sLog.Warn("Query smBiosUuid failed! Wmi object query failure!", e);
      }

      return EmptySmBiosUuid;
    }
  }
}
