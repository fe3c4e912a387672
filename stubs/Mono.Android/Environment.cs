// Stands in for the Android runtime: external storage is the folder that EXTERNAL_STORAGE names,
// else the temp folder.
namespace Java.IO
{
	public class File
	{
		public File(string path)
		{
			AbsolutePath = System.IO.Path.GetFullPath(path);
		}

		public string AbsolutePath { get; }
	}
}

namespace Android.OS
{
	public static class Environment
	{
		public static Java.IO.File ExternalStorageDirectory
		{
			get
			{
				var path = System.Environment.GetEnvironmentVariable("EXTERNAL_STORAGE");
				return new Java.IO.File(string.IsNullOrEmpty(path) ? System.IO.Path.GetTempPath() : path);
			}
		}
	}
}
