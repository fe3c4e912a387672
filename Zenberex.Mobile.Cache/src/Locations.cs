/*
 * Points the cache root at a Library folder beside Documents, via an unnormalized relative path.
 */
using System;
using System.IO;

namespace Zenberex.Mobile.Cache 
{
	public class Locations
	{
		public static readonly string LibraryPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "../Library/");
		public static string CacheFolder
		{
			get { return LibraryPath; }
		}
	}
}
