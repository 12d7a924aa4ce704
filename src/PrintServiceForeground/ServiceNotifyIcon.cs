/*
 * Puts an icon in the system tray with a context menu. Its Show item launches Manager.exe from the
 * application's base directory, and its Exit item ends the message loop through Application.Exit.
 * The icon is visible from construction until Dispose, and Program keeps it alive with a using
 * block around Application.Run.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace ForegroundService
{
	/// <summary>
	/// Manages the system tray presence for the application.
	/// </summary>
	internal class ServiceNotifyIcon : IDisposable
	{
		private readonly NotifyIcon _icon;
		private readonly Container _container;

		/// <summary>
		/// Creates a new service notification icon.
		/// </summary>
		public ServiceNotifyIcon()
		{
			MenuItem showMenuItem = new MenuItem() { Index = 0, Text = "&Show" };
			MenuItem exitMenuItem = new MenuItem() { Index = 1, Text = "E&xit" };
			ContextMenu contextMenu = new ContextMenu();
			contextMenu.MenuItems.AddRange(new MenuItem[] { showMenuItem, exitMenuItem });
			_container = new Container();

			// Passing the container to the constructor registers the icon with it, so disposing
			// the container also covers the icon.
			_icon = new NotifyIcon(_container)
			{
				Text = "Print Distributor Service",
				ContextMenu = contextMenu,
				Visible = true,
				Icon = Properties.Resources.pdicon
			};

			showMenuItem.Click += OnShowMenu;
			exitMenuItem.Click += OnExitMenu;
		}

		private void OnShowMenu(object sender, EventArgs e)
		{
			string directory = AppDomain.CurrentDomain.BaseDirectory;

			// Every Show click starts another Manager.exe process.
			new Process() { StartInfo = new ProcessStartInfo(Path.Combine(directory, "Manager.exe")) }.Start();
		}

		private void OnExitMenu(object sender, EventArgs e) { Application.Exit(); }

		public void Dispose()
		{
			_icon.Dispose();
			_container.Dispose();
		}
	}
}
