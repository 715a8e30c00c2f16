/*
 * Read-only name, package ID and version details of the installed app.
 */
namespace jalneRo.Services {
	public interface IAppInfo {
		string AppDisplayName { get; }

		string AppPackageID { get; }

		string VersionName { get; }

		int VersionCode { get; }
	}
}
