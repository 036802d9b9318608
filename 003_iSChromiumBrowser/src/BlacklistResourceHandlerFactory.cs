using CefSharp;

namespace iSChromiumBrowser
{
	/// <summary>
	/// Blocks the addresses of Blacklist.txt; every other load goes to the network.
	/// </summary>
	public class BlacklistResourceHandlerFactory : IResourceHandlerFactory
	{
		private readonly string[] _blacklist;

		public BlacklistResourceHandlerFactory(string[] blacklist)
		{
			_blacklist = blacklist;
		}

		public bool HasHandlers
		{
			get { return _blacklist.Length > 0; }
		}

		public IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request)
		{
			if (WhitelistResourceHandlerFactory.IsListed(_blacklist, request.Url))
				return ResourceHandler.FromString("Blocked: " + request.Url);
			return null;
		}
	}
}
