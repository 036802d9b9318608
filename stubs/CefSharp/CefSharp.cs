// Stand-in for the CefSharp browser engine (interfaces and types the kiosk browser calls).
// No page is fetched or rendered by this assembly; the engine itself is not rebuilt.
namespace CefSharp
{
	public interface IWebBrowser
	{
		string Address { get; }
		IResourceHandlerFactory ResourceHandlerFactory { get; set; }
		IJsDialogHandler JsDialogHandler { get; set; }
		ILifeSpanHandler LifeSpanHandler { get; set; }
		void Load(string url);
	}

	public interface IBrowser { }

	public interface IFrame
	{
		string Url { get; }
	}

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

	public enum CefJsDialogType
	{
		Alert = 0,
		Confirm,
		Prompt
	}

	public enum WindowOpenDisposition
	{
		Unknown = 0,
		CurrentTab,
		SingletonTab,
		NewForegroundTab,
		NewBackgroundTab,
		NewPopup,
		NewWindow,
		SaveToDisk,
		OffTheRecord,
		IgnoreAction
	}

	public interface IResourceHandlerFactory
	{
		bool HasHandlers { get; }
		IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request);
	}

	public interface IJsDialogHandler
	{
		bool OnJSDialog(IWebBrowser browserControl, IBrowser browser, string originUrl, CefJsDialogType dialogType, string messageText, string defaultPromptText, IJsDialogCallback callback, ref bool suppressMessage);
		bool OnJSBeforeUnload(IWebBrowser browserControl, IBrowser browser, string message, bool isReload, IJsDialogCallback callback);
		void OnResetDialogState(IWebBrowser browserControl, IBrowser browser);
		void OnDialogClosed(IWebBrowser browserControl, IBrowser browser);
	}

	public interface ILifeSpanHandler
	{
		bool DoClose(IWebBrowser browserControl, IBrowser browser);
		void OnAfterCreated(IWebBrowser browserControl, IBrowser browser);
		void OnBeforeClose(IWebBrowser browserControl, IBrowser browser);
		bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName, WindowOpenDisposition targetDisposition, bool userGesture, IPopupFeatures popupFeatures, IWindowInfo windowInfo, IBrowserSettings browserSettings, ref bool noJavascriptAccess, out IWebBrowser newBrowser);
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

	public class ConsoleMessageEventArgs : System.EventArgs
	{
		public ConsoleMessageEventArgs(string message, string source, int line)
		{
			Message = message;
			Source = source;
			Line = line;
		}

		public string Message { get; private set; }
		public string Source { get; private set; }
		public int Line { get; private set; }
	}

	public class StatusMessageEventArgs : System.EventArgs
	{
		public StatusMessageEventArgs(IWebBrowser browserControl, string value)
		{
			Browser = browserControl;
			Value = value;
		}

		public IWebBrowser Browser { get; private set; }
		public string Value { get; private set; }
	}
}
