/*
 * Removes a legacy client by looking up a fixed list of product codes under the machine-wide
 * Uninstall registry key and reporting progress through a caller-supplied log callback. The public
 * method wraps the worker so that any exception is logged with its stack trace and turned into
 * false. For each code that has a subkey, the worker deletes the folder named by its
 * InstallLocation value and then deletes the subkey itself. The first failure stops the loop and
 * returns false, so true means no listed product that was found failed to delete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace SolsaTec.Helpers
{
	public static class LegacyClientUninstallHelper
	{
		/// <summary>
		/// Product codes matched exactly as subkey names under Uninstall; codes are tried in this
		/// order, and a failure on one leaves the later ones untouched.
		/// </summary>
		private static readonly IReadOnlyCollection<string> LegacyClientProductCodes = new[]
		{
			"{D45BF928-B129-4A35-BBEA-4EBD0A62D451}",
			"{08469079-FABB-412C-B2FF-0FB4F78F2721}",

			"{A637F232-772D-4CC7-B4FF-849EF3EC12AB}",
			"{C9695685-A51F-42B3-9DE4-4112CB5CAD43}",
			"{859118F4-F03A-4496-8186-6B6CADF4567B}",
			"{795C1F41-BE4A-4D59-9C50-4414E34115FF}",
			"{C7A66768-AAD0-413C-917B-577A00311B63}",
			"{48B45F5C-4DF5-4AB9-A31F-DB6B3573FC9C}",
			"{B3A18188-BA15-48D7-954E-5FD6AB61F91F}",
			"{4F4D98CA-DE77-47A8-AE34-C82A8A447511}",
			"{B959180A-1B5E-4726-95A0-C9E0EF24BBC3}",
			"{9A28641E-EC8D-4E6A-BA0D-3BF89CA76101}",
			"{BBE33815-6480-495C-BB91-51B9B1810248}",
			"{BAB3468C-A994-457E-8E36-EED0EC7EA608}",
			"{B73E5574-B8D5-40EB-B20D-FFF046E11119}",
			"{20F9DA88-59D1-4736-A89F-7E97E7EE2458}",
			"{F4F8AFBE-3F91-42BA-8D2B-CC756FA57FA4}",
			"{6D297061-C764-4041-B741-E5ABBE9DC216}",
		};

		private const string UninstallItemsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
		private const string MsiExecProcessName = "MsiExec.exe";

		public static bool DetectAndUninstallLegacyClient(Action<string> log)
		{
			try
			{
				return CriticalDetectAndUninstallLegacyClient(log);
			}
			catch (Exception ex)
			{
				log($"(DetectAndUninstallLegacyClient) Exception: {ex.Message}, {ex.StackTrace}");
				return false;
			}
		}

		private static bool CriticalDetectAndUninstallLegacyClient(Action<string> log)
		{
			// Choosing the view from the OS bitness rather than the process bitness makes a 32-bit
			// installer process read the native 64-bit Uninstall key instead of the
			// WOW64-redirected copy.
			using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine,
				Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32))
			using (var uninstallItems = localMachine.OpenSubKey(UninstallItemsKey, true))
			{
				// Opened writable because DeleteSubKeyTree is later called on this key.
				log($"({nameof(DetectAndUninstallLegacyClient)}) {uninstallItems}");

				foreach (var productCode in LegacyClientProductCodes)
				{
					using (var item = uninstallItems.OpenSubKey(productCode))
					{
						if (item != null)
						{
							log($"[{nameof(DetectAndUninstallLegacyClient)}] Start delete legacy client: {item}.");
							try
							{
								// A missing InstallLocation casts to null, and
								// Directory.Exists(null) is false, so only the registry entry is
								// removed in that case.
								var installLocation = (string)item.GetValue("InstallLocation");
								if (Directory.Exists(installLocation))
								{
									Directory.Delete(installLocation, true);
								}
								// The folder is deleted before the key, so if the folder delete
								// throws, the key survives and the product is found again on the
								// next run.
								uninstallItems.DeleteSubKeyTree(productCode);
							}
							catch (Exception ex)
							{
								log($"[{nameof(DetectAndUninstallLegacyClient)}] Failed to delete legacy client: {item}. {ex}");
								// Returning here skips every remaining product code.
								return false;
							}
						}
					}
				}

				return true;
			}
		}
	}
}
