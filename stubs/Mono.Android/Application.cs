// Stands in for the Android runtime: the application context and its assets, read from the
// Assets folder under the app's base folder.
using System;
using System.IO;

namespace Android.Content.Res
{
	public enum Access
	{
		Streaming
	}

	public class AssetManager
	{
		/// <summary>
		/// Throws FileNotFoundException when the asset is missing.
		/// </summary>
		public Stream Open(string fileName, Access accessMode)
		{
			return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
		}
	}
}

namespace Android.Content
{
	public class Context
	{
		public Res.AssetManager Assets { get; } = new Res.AssetManager();
	}
}

namespace Android.App
{
	public static class Application
	{
		public static Content.Context Context { get; } = new Content.Context();
	}
}
