// Stand-in for the CefSharp browser engine (interfaces and types the kiosk browser calls).
// No page is fetched or rendered by this assembly; the engine itself is not rebuilt.
namespace CefSharp
{
	public interface IWebBrowser { }

	public interface IBrowser { }

	public interface IFrame { }

	public interface IRequest
	{
		string Url { get; }
	}

	public interface IResourceHandler { }

	public interface IPopupFeatures { }

	public interface IWindowInfo { }

	public interface IBrowserSettings { }

	public interface IJsDialogCallback
	{
		void Continue(bool success, string userInput = null);
	}

	public enum CefJsDialogType { }

	public enum WindowOpenDisposition { }

	public interface IResourceHandlerFactory
	{
		bool HasHandlers { get; }
		IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request);
	}

	// No page runs script or opens a pop-up here, so the engine calls none of the dialog handler's
	// members and only the life-span handler's creation and closing.
	public interface IJsDialogHandler { }

	public interface ILifeSpanHandler
	{
		void OnAfterCreated(IWebBrowser browserControl, IBrowser browser);
		void OnBeforeClose(IWebBrowser browserControl, IBrowser browser);
	}

	/// <summary>Response served in place of the network: the page text a handler answers with.</summary>
	public class ResourceHandler : IResourceHandler
	{
		public string Text { get; private set; }

		public static ResourceHandler FromString(string text)
		{
			return new ResourceHandler { Text = text };
		}
	}

	public class ConsoleMessageEventArgs : System.EventArgs { }

	public class StatusMessageEventArgs : System.EventArgs { }
}
