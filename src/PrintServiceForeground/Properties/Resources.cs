/*
 * Loads the embedded icon resource as a new Icon on every access.
 */
using System.Drawing;

namespace ForegroundService.Properties
{
	internal static class Resources
	{
		internal static Icon pdicon => new Icon(typeof(Resources).Assembly.GetManifestResourceStream("ForegroundService.Properties.pdicon.ico"));
	}
}
