// Stand-in for the browser plug-in host: the application object with its host (source address,
// settings), the page's query string, and a window that shows the application's root visual.
// The page address a browser would have loaded is handed to Application.Run instead.
using System;
using System.Collections.Generic;
using System.Windows.Browser;
using System.Windows.Interop;

namespace System.Windows
{
	public class Application
	{
		public static Application Current { get; private set; }

		public Application()
		{
			Current = this;
		}

		public SilverlightHost Host { get; private set; }

		/// <summary>The page content; a Windows Forms control stands in for the plug-in's visual tree.</summary>
		public Forms.Control RootVisual { get; set; }

		public event StartupEventHandler Startup;

		/// <summary>Plays the plug-in host for the page at pageUrl: loads the application (Start) and
		/// shows its root visual until the window closes.</summary>
		public static void Run(Application app, string pageUrl)
		{
			Start(app, pageUrl);
			Uri page = HtmlPage.Document.DocumentUri;
			using (Forms.Form window = new Forms.Form())
			{
				window.Text = page.ToString();
				if (app.RootVisual != null)
				{
					app.RootVisual.Dock = Forms.DockStyle.Fill;
					window.ClientSize = app.RootVisual.Size;
					window.Controls.Add(app.RootVisual);
				}
				Forms.Application.Run(window);
			}
		}

		/// <summary>Loads the application as the plug-in does for the page at pageUrl: its package is
		/// taken to come from the same server, the page's query string is published through HtmlPage,
		/// then Startup runs.</summary>
		public static void Start(Application app, string pageUrl)
		{
			Uri page = new Uri(pageUrl);
			HtmlPage.Document = new HtmlDocument(page);
			app.Host = new SilverlightHost(new Uri(page, "ClientBin/" + app.GetType().Assembly.GetName().Name + ".xap"));
			if (app.Startup != null)
				app.Startup(app, new StartupEventArgs());
		}
	}

	public delegate void StartupEventHandler(object sender, StartupEventArgs e);

	public class StartupEventArgs : EventArgs
	{
	}
}

namespace System.Windows.Interop
{
	public class SilverlightHost
	{
		public SilverlightHost(Uri source)
		{
			Source = source;
			Settings = new Settings();
		}

		/// <summary>Address of the application package (.xap) the plug-in loaded.</summary>
		public Uri Source { get; private set; }

		public Settings Settings { get; private set; }
	}

	/// <summary>The plug-in's settings; the player reads none of them.</summary>
	public class Settings
	{
	}
}

namespace System.Windows.Browser
{
	public static class HtmlPage
	{
		public static HtmlDocument Document { get; internal set; }
	}

	public class HtmlDocument
	{
		public HtmlDocument(Uri documentUri)
		{
			DocumentUri = documentUri;
			QueryString = new Dictionary<string, string>();
			foreach (string pair in documentUri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int eq = pair.IndexOf('=');
				string key = Uri.UnescapeDataString(eq < 0 ? pair : pair.Substring(0, eq));
				QueryString[key] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
			}
		}

		public Uri DocumentUri { get; private set; }

		public IDictionary<string, string> QueryString { get; private set; }
	}
}

// Namespaces of the plug-in's class library that the player's files import without using a type.
namespace System.Windows.Controls { public static class NamespaceMarker { } }
namespace System.Windows.Ink { public static class NamespaceMarker { } }
namespace System.Windows.Media.Animation { public static class NamespaceMarker { } }
namespace System.Windows.Resources { public static class NamespaceMarker { } }
