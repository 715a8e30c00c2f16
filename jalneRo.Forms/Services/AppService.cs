/*
 * Base for platform app services: builds paths under the personal folder and holds the static
 * service instance.
 */
using System;

namespace jalneRo.Services {
	public abstract class AppService {
		public string PathCombine(string path) {
			if (path.IsEmpty()) {
				return null;
			}
			string folder = Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.Create);
			// Trims one slash on each side, so "/docs/" and "/a.png" give "/docs/a.png".
			if (folder.EndsWith("/", StringComparison.CurrentCultureIgnoreCase)) {
				folder = folder.Substring(0, folder.Length - 1);
			}
			if (path.StartsWith( "/", StringComparison.CurrentCultureIgnoreCase))
				path = path.Substring(1, path.Length - 1);
			return $"{folder}/{path}";
		}

		public static IAppServices MockService { get; set; }
	}
}
