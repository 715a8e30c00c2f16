/*
 * Lets a view model implementing IFileTrait attach one file or photo. PickFile builds a command
 * that, after confirmation dialogs, routes either to the file picker or to the media plugin's
 * gallery or camera. Every route ends in SetFilePath, which applies IsWithinSizeLimit and sets
 * FilePath, FileObject and ReachedMaxSize on the trait. Picker results arrive as bytes kept in
 * FileObject, while photos arrive as paths whose size is read from disk. Media access first
 * requests each needed permission in turn.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;
using jalneRo;

namespace WorkOrder
{
	public static class WOFileTrait
	{
		public static ICommand PickFile(this IFileTrait pick) =>
			new Command(async () =>
			{
				// On iOS the file-or-image dialog is skipped and the image source dialog opens
				// directly.
				if (Device.RuntimePlatform == Device.iOS)
				{
					await ChooseImageSource(pick);
					return;
				}

				pick.Confirm("Choose your files type", "Confirm", 
					"Pick File", async () => await ChooseFileSource(pick), 
					"Pick Image", async () => await ChooseImageSource(pick));
			});

		static async Task ChooseFileSource(IFileTrait pick)
		{
			try
			{
				string[] fileType;
				switch (Device.RuntimePlatform)
				{
					case Device.Android:
						fileType = new string[] { "image/*", "application/pdf" };
						break;

					case Device.iOS:
						fileType = new string[] { "UTType.Image", "UTType.PDF" };
						break;

					default:
						// Other platforms pass no type filter.
						fileType = null;
						break;
				}

				var picker = CrossFilePicker.Current;
				var data   = await picker.PickFile(fileType);
				if (data is null)
					return;

				SetFilePath(data.FileName, pick, data.DataArray);
			}
			catch (Exception e)
			{
				e.PrintStackTrace();
			}
		}

		/// <summary>
		/// Returns true when the size is within the attachment limit.
		/// </summary>
		public static bool IsWithinSizeLimit(long bytes)
		{
			// Counts how many times the rounded value still reaches one 1024 unit. For 3,000,000
			// bytes this gives 2929.7 and then 2.86, so counter is 2 and the file passes. For
			// 5,000,000 bytes number ends at 4.77 and fails. In effect the limit is 4 × 1024² =
			// 4,194,304 bytes.
			int counter = 0;
			decimal number = bytes;
			while (Math.Round(number / 1024) >= 1)
			{
				number /= 1024;
				counter++;
			}
			if (counter <= 1)
				return true;

			// Only at megabyte scale are up to 4 units accepted; gigabytes and above never pass.
			return counter == 2 && number <= 4;
		}

		static void SetFilePath(string filePath, IFileTrait pick, byte[] fileObject = default)
		{
			#region nullable
			// Null or empty means nothing was chosen, for example a cancelled photo, so the
			// attachment is cleared.
			if (filePath.IsEmpty())
			{
				pick.FilePath = null;
				return;
			}
			#endregion

			#region paramExist
			// When bytes are supplied, their array length is checked and the bytes are kept in
			// memory.
			if (!(fileObject is null))
			{
				if (!IsWithinSizeLimit(fileObject.Length))
				{
					pick.ReachedMaxSize = true;
					pick.FilePath = null;
					return;
				}

				pick.FileObject = fileObject;
				pick.FilePath = filePath;
				return;
			}
			#endregion

			#region loadFile
			// With only a path, the size comes from disk. FileObject is cleared so bytes from an
			// earlier pick do not linger.
			var file = new FileInfo(filePath);
			if (file.Exists)
			{
				var size = file.Length;
				if (!IsWithinSizeLimit(size))
				{
					pick.ReachedMaxSize = true;
					pick.FilePath = null;
					return;
				}

				pick.FileObject = null;
				pick.FilePath = filePath;
				return;
			}
			#endregion

			// fallback: reset param
			pick.FilePath = null;
		}

		static Plugin.Media.Abstractions.IMedia PluginMedia => Plugin.Media.CrossMedia.Current;
		static async Task ChooseImageSource(IFileTrait pick)
		{
			// Initialize is awaited before the IsPickPhotoSupported and IsTakePhotoSupported flags
			// are read.
			await PluginMedia.Initialize();
			pick.Confirm("Choose your image source", "Confirm",
				"Gallery", async () =>
				{
					if (PluginMedia.IsPickPhotoSupported)
						await PickPicture(pick);
					else 
						pick.Alert("Pick Photo not supported");
				},
				"Camera", async () =>
				{
					if (PluginMedia.IsTakePhotoSupported)
						await TakePicture(pick);
					else 
						pick.Alert("Take Photo not supported");
				});
		}

		static async Task PickPicture(IFileTrait pick)
		{
			bool isPermitted = await CheckPermission(Plugin.Permissions.Abstractions.Permission.MediaLibrary, Plugin.Permissions.Abstractions.Permission.Photos, Plugin.Permissions.Abstractions.Permission.Storage);
			if (!isPermitted)
			{
				pick.Alert("Need photo access. Please open setting.", "Permission");
				return;
			}

			var options = new PickMediaOptions
			{
				CompressionQuality = 80
			};

			try
			{
				var mediaFile = await PluginMedia.PickPhotoAsync(options);
				SetFilePath(mediaFile?.Path, pick);
			}
			catch (Exception e)
			{
				// Only errors whose message mentions "permission" reach the user; all others are
				// just logged.
				if(e.Message.Contains("permission"))
					pick.Alert(e.Message);
				e.PrintStackTrace();
			}
		}

		static async Task TakePicture(IFileTrait pick)
		{
			bool isPermitted = await CheckPermission(Plugin.Permissions.Abstractions.Permission.MediaLibrary, Plugin.Permissions.Abstractions.Permission.Camera, Plugin.Permissions.Abstractions.Permission.Storage);
			if (!isPermitted)
			{
				pick.Alert("Need camera access. Please open setting.", "Permission");
				return;
			}

			var options = new StoreCameraMediaOptions
			{
				CompressionQuality = 80,
				SaveToAlbum = true,
				DefaultCamera = CameraDevice.Rear,
			};

			try
			{
				var mediaFile = await PluginMedia.TakePhotoAsync(options);
				SetFilePath(mediaFile?.Path, pick);
			}
			catch (Exception e)
			{
				if (e.Message.Contains("permission"))
					pick.Alert(e.Message);
				e.PrintStackTrace();
			}
		}

		/// <summary>
		/// Checks each permission in order and requests it when not granted. It stops at the first
		/// refusal, returning true only if all are granted and false for an empty list.
		/// </summary>
		static async Task<bool> CheckPermission(params Permission[] perms)
		{
			var isPermitted = false;
			foreach (var perm in perms)
			{
				var permission = new Plugin.Permissions.BasePermission(perm);
				if (await permission.CheckPermissionStatusAsync() != PermissionStatus.Granted)
				{
					isPermitted = await permission.RequestPermissionAsync() == PermissionStatus.Granted;
				}
				else
					isPermitted = true;

				if (!isPermitted)
					break;
			}

			return isPermitted;
		}
	}
}
