namespace ValvoTec.FendeVio.Licensing.Properties
{
	/// <summary>
	/// The library's resources (Properties/Resources.resx). The public key that verifies licence tokens
	/// (PublicKeyRelease) is not in the tree and none is made: it reads null, and no token verifies.
	/// </summary>
	internal class Resources
	{
		private static global::System.Resources.ResourceManager resourceMan;

		internal static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new global::System.Resources.ResourceManager("ValvoTec.FendeVio.Licensing.Properties.Resources", typeof(Resources).Assembly);
				return resourceMan;
			}
		}

		internal static global::System.Globalization.CultureInfo Culture { get; set; }

		/// <summary>The PEM of the public key that verifies licence tokens.</summary>
		internal static string PublicKeyRelease => ResourceManager.GetString("PublicKeyRelease", Culture);
	}
}
