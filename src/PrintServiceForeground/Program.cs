/*
 * Starts the tray-based foreground service only when the Windows service variant is not installed,
 * and lets one instance run at a time by means of a global named mutex. The first instance shows
 * the tray icon, creates an ApplicationThread whose stop action exits the message loop, and runs a
 * hidden form until Application.Exit is called. It then stops the thread.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Model;

namespace ForegroundService
{
	public static class ForegroundProgram
	{
		[DllImport("user32.dll", SetLastError = true)]
		static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

		/// <summary>
		/// The main entry point for the foreground service.
		/// </summary>
		[STAThread]
		static void Main()
		{
			try
			{
				// If the windows service version is installed, the desktop service must not start.
				if (WindowsServiceInstaller.IsServiceInstalled())
					return;

				// The out flag is true only for the process that created the mutex, so a second
				// instance reaches the throw below.
				using (new Mutex(true, "Global\\com.alrinix.printdistributorng.foreground-service", out bool mutexNeedsRelease))
				{
					if (mutexNeedsRelease)
					{
						using (new ServiceNotifyIcon())
						{
							ApplicationThread thread = new ApplicationThread() { OnStopAction = () => Application.Exit() };
							Application.Run(CreateHiddenForm());
							thread.Stop();

							return;
						}
					}

					throw new ApplicationException("An instance of the Print Distributor Foreground Service is already running.");
				}
			}
			catch (UnauthorizedAccessException) { }
			catch (Exception exception)
			{
				// Errors other than access denial, including the already-running case, appear as a
				// warning box.
				MessageBox.Show(exception.Message, "Print Distributor", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private static Form CreateHiddenForm()
		{
			Form form = new Form();

			// The form's handle is used on Load rather than at construction.
			form.Load += (sender, args) => { SetParent(form.Handle, new IntPtr(-3)); };

			return form;
		}
	}
}
