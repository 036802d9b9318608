// Stand-in for the CefSharp.WinForms browser control. It takes the address it is given, asks the
// resource handler factory about each load, raises StatusMessage/ConsoleMessage and the life-span
// callbacks, and paints the address (or the text a resource handler served) instead of a page.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CefSharp.WinForms
{
	public class ChromiumWebBrowser : Control, IWebBrowser
	{
		private class Browser : IBrowser { }

		private class Request : IRequest, IFrame
		{
			public string Url { get; set; }
		}

		private readonly IBrowser cefBrowser = new Browser();
		private bool created;

		public ChromiumWebBrowser(string address)
		{
			Address = address;
		}

		public string Address { get; private set; }
		public IResourceHandlerFactory ResourceHandlerFactory { get; set; }
		public IJsDialogHandler JsDialogHandler { get; set; }
		public ILifeSpanHandler LifeSpanHandler { get; set; }

		public event EventHandler<ConsoleMessageEventArgs> ConsoleMessage;
		public event EventHandler<StatusMessageEventArgs> StatusMessage;

		/// <summary>Navigates to url; before the control has a window the load waits for it, as the engine does.</summary>
		public void Load(string url)
		{
			Address = url;
			if (created)
				Navigate();
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			created = true;
			LifeSpanHandler?.OnAfterCreated(this, cefBrowser);
			Navigate();
		}

		private void Navigate()
		{
			var request = new Request { Url = Address };
			StatusMessage?.Invoke(this, new StatusMessageEventArgs());
			IResourceHandler handler = null;
			if (ResourceHandlerFactory != null && ResourceHandlerFactory.HasHandlers)
				handler = ResourceHandlerFactory.GetResourceHandler(this, cefBrowser, request, request);
			var served = handler as ResourceHandler;
			Text = served != null ? served.Text : Address;
			ConsoleMessage?.Invoke(this, new ConsoleMessageEventArgs());
			Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && created)
			{
				LifeSpanHandler?.OnBeforeClose(this, cefBrowser);
				created = false;
			}
			base.Dispose(disposing);
		}
	}
}
