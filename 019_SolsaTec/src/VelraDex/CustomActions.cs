/*
 * Provides Windows Installer custom actions for the package. They run a hidden program described
 * by CustomActionData, drive a driver tool, remove per-user Explorer namespace keys, remove the
 * legacy client through LegacyClientUninstallHelper, move aside a locked shell-extension DLL for
 * deletion at reboot, and make sure Explorer runs in the installer's session. Each entry point
 * stores its Session in the static m_session before doing work, because the private helpers and
 * the logging lambda log through that field rather than through a parameter. Most actions catch
 * exceptions, log them, and map errors or non-zero exit codes to ActionResult.Failure.
 */
using SolsaTec.Helpers;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace VelraDex
{
	public class CustomActions
	{
		/// <summary>
		/// Shared by all actions; it must be assigned before DeleteRegQuietly or the legacy-client
		/// log lambda runs.
		/// </summary>
		private static Session m_session;
		/// <summary>
		/// With a null destination, MoveFileEx plus this flag registers the file for deletion at
		/// the next boot instead of moving it now.
		/// </summary>
		private const uint MOVEFILE_DELAY_UNTIL_REBOOT = 0x00000004;

		/// <summary>
		/// SetLastError is enabled so Marshal.GetLastWin32Error can report why a failed call
		/// failed.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "MoveFileExW", CharSet = CharSet.Unicode, SetLastError = true, BestFitMapping = false)]
		public static extern bool MoveFileEx(string src, string dst, uint flags);

		[CustomAction]
		public static ActionResult RunWithoutGUI(Session session)
		{
			m_session = session;
			try
			{
				string[] action = m_session["CustomActionData"].Split('*');
				m_session.Log(action[0]);
				ProcessStartInfo info = new ProcessStartInfo(action[0]);
				if (action.Length > 1)    //有参数
				{
					m_session.Log(action[1]);
					info.Arguments = action[1];
				}
				info.WindowStyle = ProcessWindowStyle.Hidden;
				var process = Process.Start(info);
				// Blocks the installer until the program ends; only exit code 0 counts as success.
				process.WaitForExit();
				return process.ExitCode == 0 ? ActionResult.Success : ActionResult.Failure;
			}
			catch (Exception ex)
			{
				session.Log("RunWithoutGUI failed, {0}", ex.ToString());
				return ActionResult.Failure;
			}
		}

		[CustomAction]
		public static ActionResult DriverAction(Session session)
		{
			try
			{
				//"[2]DIFxCmd*<action>* <hwid>"
				m_session = session;
				// Expected form is program*action*hwid; the ProcessStartInfo is built before the
				// length check, but no process starts unless all three fields exist.
				string[] parameters = m_session["CustomActionData"].Split('*');
				ProcessStartInfo info = new ProcessStartInfo(parameters[0]);

				//参数个数不够就返回
				if (parameters.Length < 3)
				{
					m_session.Log("Too few arguments : {0}", m_session["CustomActionData"]);
					return ActionResult.Failure;
				}

				// The hwid is wrapped in quotes so spaces survive. For example, {"tool.exe",
				// "install", "ABC 1"} gives the arguments: install "ABC 1".
				info.Arguments = parameters[1] + @" " + "\"" + parameters[2] + "\"";
				info.CreateNoWindow = true;
				info.WindowStyle = ProcessWindowStyle.Hidden;
				var process = Process.Start(info);
				process.WaitForExit();
				return process.ExitCode == 0 ? ActionResult.Success : ActionResult.Failure;
			}
			catch (Exception ex)
			{
				m_session.Log("run failured, {0}", ex.ToString());
				return ActionResult.Failure;
			}
		}

		/// <summary>
		/// Remove NameSpace registry of MyComputer
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		[CustomAction]
		public static ActionResult RmShortcuts(Session session)
		{
			m_session = session;

			// Failures on individual keys are only logged inside DeleteRegQuietly and do not reach
			// this check.
			if (!RmMyComputerNameSpaceKeys())
			{
				return ActionResult.Failure;
			}

			return ActionResult.Success;
		}

		/// <summary>
		/// Remove legacy client
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		[CustomAction]
		public static ActionResult DetectAndUninstallLegacyClient(Session session)
		{
			m_session = session;
			// The lambda reads m_session when each message is logged, which is why the field is
			// set first.
			return LegacyClientUninstallHelper.DetectAndUninstallLegacyClient(msg => m_session.Log(msg))
				? ActionResult.Success : ActionResult.Failure;
		}

		/// <summary>
		/// If we're updating from an old version of our shell extension we may fail to delete it as part of the major upgrade, then fail to clean it up in file rollback, which causes installation failure.
		/// This deletes the in use dll by renaming it and marking it as DeleteOnReboot.
		/// We need to do this because the shell extension is hosted surrogate style in dllhost, causing the Restart Manager to fail to restart it since it locks the dlls.
		/// </summary>
		/// <param name="session"></param>
		/// <returns></returns>
		[CustomAction]
		public static ActionResult DeleteInUseShellExtDll(Session session)
		{
			m_session = session;
			try
			{
				m_session.Log("Renaming RenleniaShell.dll and marking it as DeleteOnReboot...");
				// The DLL lives under the machine-wide CommonApplicationData folder, in
				// Renlenia\shellext.
				var appDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Renlenia\shellext");
				var shellDllPath = Path.Combine(appDataPath, "RenleniaShell.dll");
				if (File.Exists(shellDllPath))
				{
					// Path.GetRandomFileName gives a unique name, such as
					// RenleniaShell_<random>.del, so repeated runs never collide with an earlier
					// renamed copy still waiting for reboot.
					var sandBoxFileName = Path.GetFileNameWithoutExtension("RenleniaShell.dll") + "_" + Path.GetRandomFileName() + ".del";
					var sandBoxFilePath = Path.Combine(appDataPath, sandBoxFileName);
					// Renaming in the same folder frees the original path so the new install can
					// write a fresh RenleniaShell.dll while the old image stays loaded.
					File.Move(shellDllPath, sandBoxFilePath);
					// If this fails, the rename has already happened, so the .del file remains on
					// disk and is not scheduled for deletion.
					if (!MoveFileEx(sandBoxFilePath, null, MOVEFILE_DELAY_UNTIL_REBOOT))
					{
						m_session.Log("DeleteOnReboot, MoveFileEx failed with error: {0}", Marshal.GetLastWin32Error());
						return ActionResult.Failure;
					}
				}
				else
				{
					m_session.Log("RenleniaShell.dll not found, skip renaming.");
				}
				return ActionResult.Success;
			}
			catch (Exception ex)
			{
				m_session.Log("DeleteInUseShellExtDll failed, {0}", ex.ToString());
				return ActionResult.Failure;
			}
		}

		/// <summary>
		/// Kills and restarts the explorer process
		/// In case the windows shell somehow didn't get restarted by Restart Manager 
		/// </summary>
		[CustomAction]
		public static ActionResult EnsureExplorerRunning(Session session)
		{
			m_session = session;
			try
			{
				m_session.Log("Restart the explorer process in case the windows shell somehow didn't get restarted by Restart Manager");
				// Only explorer instances in the installer's own session are touched, leaving
				// other logged-on users' shells alone.
				int sessionId = Process.GetCurrentProcess().SessionId;
				foreach (Process p in Process.GetProcessesByName("explorer"))
				{
					try
					{
						// The per-process try lets one kill that fails, for example from access
						// denial, be logged without stopping the rest of the loop.
						if (p.SessionId == sessionId)
						{
							p.Kill();
							// Waiting for exit keeps a dying process from being counted as running
							// in the second scan.
							p.WaitForExit();
						}
					}
					catch (Exception ex)
					{
						m_session.Log("Exception killing explorer: {0}", ex);
					}
				}
				// A second scan detects an explorer that was already relaunched in this session,
				// so a duplicate shell is not started.
				bool foundExplorerRunning = false;
				foreach (Process p in Process.GetProcessesByName("explorer"))
				{
					if (p.SessionId == sessionId)
						foundExplorerRunning = true;
				}
				if (foundExplorerRunning)
					return ActionResult.Success;
				m_session.Log("Explorer didn't restart, restarting explorer");
				// The action reports Success once the start call returns without throwing; it does
				// not check that the shell stays up.
				Process.Start("explorer.exe");
				return ActionResult.Success;
			}
			catch (Exception ex)
			{
				m_session.Log("EnsureExplorerRunning failed, {0}", ex.ToString());
				return ActionResult.Failure;
			}
		}

		#region Private methods

		/// <summary>
		/// Remove resource manager item
		/// </summary>
		/// <returns></returns>
		private static bool RmMyComputerNameSpaceKeys()
		{
			// Each CLSID is removed from both the MyComputer NameSpace list and Classes\CLSID
			// under HKEY_CURRENT_USER.
			string[] clsids =
			{
				"{2107F2C2-1AFA-1744-BCCA-59912CCCA6DC}",
				"{5230B02B-036F-8C47-BBE9-909FEE641FE2}",
				"{906B201F-4062-F549-92C5-BEDE3085E29F}",
				"{128908A9-7927-2B46-8999-99CA593B38D9}",
				"{8A0A77F9-295F-B241-9B42-8722B4AE1B72}",
				"{F779A15A-6AE0-BC43-930D-D113DE546C00}",
				"{1AEEBAA4-AFA0-0148-A741-79FC29971AF2}",
				"{BA6A3AF9-6B22-FA48-A1AA-C1D7688C6230}",
				"{40AB3354-FCF3-1841-A398-D962A0986C5C}",
				"{D554EE9B-1A8A-BA45-9A17-F127C80E6FDF}",
				"{3A2437CF-B007-3344-A33C-3015AE5BC800}",
				"{1FB9B0B5-1E6D-604F-B82E-32CB87E9E1F3}",
				"{675D7F24-F99F-0C43-AAB4-A0DBAB0E9E0E}",
				"{9F14CEB4-EDA6-CA45-821C-69EF0BCD4EE4}",
				"{F6BFC2BF-1EC4-5345-BA49-C6E7257FB836}",
				"{70FC83AE-3133-4641-BF5E-3C934A124432}",
				"{17E4B292-5140-EF46-A6C6-06F163E2D91D}",
				"{518BE76A-E559-6A4A-B043-D5E0B0FF3117}",
				"{2FDDBC19-271A-224C-8B05-F8005A88A5AB}",
				"{53FA116F-B042-7649-8F8F-C4DB87AB31B4}",
				"{CA911F6A-0D1F-F54D-8813-635FA33DD887}",
				"{A4BD3109-A6FA-924E-A512-F5F853D860C7}",
				"{6F73C1DB-F3F2-8F4F-BE77-4DBB2353B7C9}",
				"{5E1EB2EE-5612-764A-8A51-DF15F0F863EA}",
				"{5DA4C202-7E1F-014E-A123-13FC6FFBA948}",
				"{B58DD518-8E07-E344-8BF5-B98A4B905B9E}",
				"{4C62D7C7-EE9F-554A-8C1B-A476EC13D2DD}",
				"{E4AC709F-B8EF-014F-9729-CDFF95B3D3DC}",
				"{8A052B52-E788-524A-8A24-EC9C330FD43D}",
				"{AF8DC72A-73E4-5E48-9F5E-7A1D271B0CB1}",
				"{C5084D2A-3761-8E49-B0B0-9BBD09B77B9D}",
				"{ED0903FC-5BFF-9B47-9903-A994D9EABD4A}",
				"{E4AEE5FC-1984-9A45-BC50-84C6B979101E}",
				"{3C5A96A0-8AF7-284E-95F2-9BCACB41F3F1}",
				"{34AFD109-A9DB-B54B-92BD-BDF6CAE1AC51}",
				"{642C0C58-7DBC-DA47-AEC2-7EA7EAA6BC8C}",
				"{13271F09-D7A6-6144-96A4-E74AB4125291}",
				"{98A25A3C-92BF-8E4A-A347-9B64C2397F7A}",
				"{2FF9B44F-F47F-274E-9B4C-404DC7302F9C}",
				"{6DE111DF-F812-4E43-A52D-C4EAB24BF49D}",
				"{41745B05-4BEE-B445-8550-AD34AC1FC0B5}",
				"{77CB320E-CBF4-1D4B-8FDC-8048D79B9B21}",
				"{66A3070F-077E-E745-ABBE-96C96A612BBD}",
				"{106B0A6E-D5C5-EB44-89BD-DDC87EB8BAB3}",
				"{2D20FFDC-169B-B24B-8874-AD1D6FC2BFF4}",
				"{D8A33E9B-5B4A-AC47-B779-4727FD70AF70}",
				"{83AEDEC2-6E2B-8449-BD9B-5FCB4CE6F5D5}",
				"{D80B01BF-839B-964D-ADED-463C75C36AAD}",
				"{DFD20AB9-589F-534F-81AE-A17AD76A7FF6}",
				"{C8E36BFE-135B-DD4E-AA47-101D5C3E3F3A}",
				"{D7DA3269-9925-F34E-A157-42133422CF0A}",
				"{0F46B0A8-2B43-EC45-BC91-19BA6A692E51}",
				"{E7C06BF8-E5EE-014A-8312-7BC79DFFD5CB}",
				"{77F8CB50-6F44-3342-AB53-C532A0721C59}",
				"{8BA0A484-9C21-9848-8C8C-783AF1D4BAE7}",
				"{80AC6393-B915-3149-9911-5E0B5BE0B7E5}",
				"{24518644-F8C5-0749-8340-98FC27AC0407}",
				"{F6C3B075-A8AB-DC4E-AFFB-6D546285422B}",
				"{D105A80E-D8A5-884D-8A8F-446A1FC1C434}",
				"{F1CF131F-9859-9F43-BDF8-B6440F077D33}",
				"{C4676753-1E59-DF47-9C3C-9783F3860825}",
				"{B5B32117-25D1-7C40-8FA1-5E40503F637B}",
				"{6B77AAB8-6CBC-D24F-B0A8-E741AA67882B}",
				"{2538A81F-2545-2A40-BF62-D09B2146C510}",
				"{7C8CC6EF-1B67-9045-9384-B47DCE518B4D}",
				"{9F9A4242-81CF-A342-AAD9-FF671BB1B522}",
				"{6EEAACB5-1288-4C43-ABB9-BD3339CDC34B}",
				"{49510D9C-038B-0C43-8F1E-058A1C0231A1}",
				"{8403F208-9816-8443-AAE4-D606FF4B843C}",
				"{9A2C4F3E-6D0A-F44B-B636-D03F589E8DC8}",
				"{E2FB7EE7-C9C3-4B40-A984-86CB3EFA63D6}",
				"{5095E829-0063-AA46-A723-88EBA42E1DF1}",
				"{DC7FFB1C-EDEE-DE46-9C04-760C27B39A3B}",
				"{CB9D9CE1-2069-ED4F-94F4-9E22E57C3A67}",
				"{54236692-94F9-BA4D-AC33-36250C69304F}",
				"{D4A65816-100A-2A4C-B478-00C0212EAF89}",
				"{578CC322-BBAD-BF43-B7AA-7F80A61A794D}",
				"{3F16C5CC-10A5-504D-88E7-5047F7527FAC}",
				"{215759DE-302F-D241-ACFD-0F1204F42830}",
				"{31B7B6B4-DCE0-BA4E-ABDF-8BF5D77346EF}",
				"{A64158CD-2E2D-C748-BAF4-701D70DDA01B}",
				"{F7AB53EB-3D4F-D047-9E4B-B05FE71EF086}",
				"{6805A057-5400-5E43-A747-0979F668DDD9}",
				"{F7ABAEF5-5BEC-644E-AB50-2D5CBF2B0019}",
				"{B78482A0-2523-6242-9427-CB80C68330BD}",
				"{C6BA12FA-8AAF-0D46-8136-E8BA484BCA96}",
				"{60E18944-76D5-F444-BF6A-E09FDDBD2AA0}",
				"{E766EB1D-AB7C-5345-8FD0-C5B4D2DCC4BB}",
				"{583E7FCC-35A4-674D-AFEE-B8C792B5AF09}",
				"{3C59FDEE-1572-2645-9E12-B57BE1DDEB0F}",
				"{F20701F8-EEA7-5949-8B18-0117FAC6BC1D}",
				"{11B76C1D-0BBA-FC41-8EF8-B9F0F240EF99}",
				"{5B3520AC-DB11-544B-9FCD-3B00659EF4AB}",
				"{1AF55F2F-6EBA-2F41-A1CC-F6D46509484B}",
				"{895928DC-D0EC-5F4E-9793-2B736ADC72E6}",
				"{4E2E01CF-4A05-9441-BF44-BD17B69710E6}",
				"{2EE63036-FE23-7D4B-93FE-410C9DDA488B}",
				"{96FEC943-DF9A-BB43-A735-6DD8290509EB}",
				"{1C7DA8E1-2232-C34C-A400-EBC793606946}",
				"{AB752A66-87A3-F746-B385-8311291A5D6F}",
			};

			// The trailing backslash lets a CLSID be appended directly, as in
			// ...\NameSpace\{2107F2C2-1AFA-1744-BCCA-59912CCCA6DC}; both paths are relative to
			// HKEY_CURRENT_USER.
			string MyComputerKey_32 = @"Software\Microsoft\Windows\CurrentVersion\Explorer\MyComputer\NameSpace\";
			string CLSIDKey_32 = @"Software\Classes\CLSID\";

			// The two deletes for each CLSID are independent, so a failure on one does not skip
			// the other or the remaining CLSIDs.
			foreach (string clsid in clsids)
			{
				DeleteRegQuietly(MyComputerKey_32 + clsid);
				DeleteRegQuietly(CLSIDKey_32 + clsid);
			}
			return true;
		}

		private static bool DeleteRegQuietly(string path)
		{
			try
			{
				// Passing false makes a missing key a no-op that still returns true; only other
				// errors, such as denied access, reach the catch.
				Registry.CurrentUser.DeleteSubKeyTree(path, false);
				return true;
			}
			catch (Exception ex)
			{
				m_session.Log("delete reg failed, {0}\n{1}", path, ex.ToString());
			}
			// This false is reached only after an exception has been logged;
			// RmMyComputerNameSpaceKeys ignores the result.
			return false;
		}

		#endregion
	}
}
