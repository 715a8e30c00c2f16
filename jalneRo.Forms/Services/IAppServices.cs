/*
 * Platform services that shared code calls: path building, file sharing, saving to the gallery,
 * logging and app details.
 */
using jalneRo.ViewModel;
using jalneRo.Services;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace jalneRo.Services {
	public interface IAppServices {
		string PathCombine(string path);

		void ShareFile(string filePath, string message);

		void SaveImageToGallery(string path, System.Action<string> onError=null);

		void Log(string message, string tag = null);

		IAppInfo AppInfo { get; }
		
	}
}
