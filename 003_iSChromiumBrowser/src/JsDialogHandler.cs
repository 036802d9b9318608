/*
 * Answers every JavaScript alert, confirm, prompt and before-unload request with success, without
 * showing any dialog. A page's confirm returns true, and leaving or closing the page is never
 * blocked.
 */
using CefSharp;

namespace iSChromiumBrowser
{
	public class JsDialogHandler : IJsDialogHandler
	{
	  public bool OnJSDialog(
		IWebBrowser browserControl,
		IBrowser browser,
		string originUrl,
		CefJsDialogType dialogType,
		string messageText,
		string defaultPromptText,
		IJsDialogCallback callback,
		ref bool suppressMessage)
	  {
		callback.Continue(true);
		return true;
	  }

	  public bool OnJSBeforeUnload(
		IWebBrowser browserControl,
		IBrowser browser,
		string message,
		bool isReload,
		IJsDialogCallback callback)
	  {
		callback.Continue(true);
		return true;
	  }

	  public void OnResetDialogState(
		IWebBrowser browserControl, IBrowser browser) { }

	  public void OnDialogClosed(
		IWebBrowser browserControl, IBrowser browser) { }
	}
}
