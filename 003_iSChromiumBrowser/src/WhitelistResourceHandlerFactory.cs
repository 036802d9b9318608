using System;
using CefSharp;

namespace iSChromiumBrowser
{
	/// <summary>
	/// Lets through only the addresses of Whitelist.txt; every other load is answered with a
	/// blocked page instead of going to the network.
	/// </summary>
	public class WhitelistResourceHandlerFactory : IResourceHandlerFactory
	{
		private readonly string[] _whitelist;

		public WhitelistResourceHandlerFactory(string[] whitelist)
		{
			_whitelist = whitelist;
		}

		public bool HasHandlers
		{
			get { return true; }
		}

		public IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request)
		{
			if (IsListed(_whitelist, request.Url))
				return null;
			return ResourceHandler.FromString("Blocked: " + request.Url);
		}

		/// <summary>
		/// A list line matches an address that starts with it, or whose host is it or one of its
		/// subdomains; empty lines match nothing.
		/// </summary>
		internal static bool IsListed(string[] list, string url)
		{
			Uri uri;
			string host = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host : "";
			foreach (string line in list)
			{
				string entry = line.Trim();
				if (entry.Length == 0)
					continue;
				if (url.StartsWith(entry, StringComparison.OrdinalIgnoreCase)
					|| host.Equals(entry, StringComparison.OrdinalIgnoreCase)
					|| host.EndsWith("." + entry, StringComparison.OrdinalIgnoreCase))
					return true;
			}
			return false;
		}
	}
}
