namespace iSChromiumBrowser.Properties
{
	/// <summary>
	/// Strongly typed access to Resources.resx (control panel pictures).
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		internal Resources()
		{
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (object.ReferenceEquals(resourceMan, null))
				{
					resourceMan = new global::System.Resources.ResourceManager("iSChromiumBrowser.Properties.Resources", typeof(Resources).Assembly);
				}
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		internal static global::System.Drawing.Bitmap iS
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("iS", resourceCulture); }
		}

		internal static global::System.Drawing.Bitmap iS_Connect
		{
			get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("iS_Connect", resourceCulture); }
		}
	}
}
