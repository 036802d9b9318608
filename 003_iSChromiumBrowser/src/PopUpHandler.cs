/*
 * Life-span handler whose OnBeforePopup returns true with no new browser, so every window.open or
 * target-blank popup is cancelled and the page stays in the single window. DoClose returns false,
 * so normal close handling continues.
 */
using System.Windows.Forms;
using CefSharp;

namespace iSChromiumBrowser
{
	  public class PopupHandler : ILifeSpanHandler
	  {
		public bool DoClose(IWebBrowser browserControl, IBrowser browser)
		{
		  return false;
		}

		public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
		{
		}

		public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
		{
		}

		public bool OnBeforePopup(
		  IWebBrowser browserControl,
		  IBrowser browser,
		  IFrame frame,
		  string targetUrl,
		  string targetFrameName,
		  WindowOpenDisposition targetDisposition,
		  bool userGesture,
		  IPopupFeatures popupFeatures,
		  IWindowInfo windowInfo,
		  IBrowserSettings browserSettings,
		  ref bool noJavascriptAccess,
		  out IWebBrowser newBrowser)
		{
		  newBrowser = (IWebBrowser) null;
		  return true;
		}
	  }
}
