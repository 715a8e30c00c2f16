/*
 * Holds the path and display name of an image for a viewer page and shares them through
 * AppService.ShareFile. SetData sets both and also uses the file name as the page title. Changing
 * either value also raises a change notice for ShareCommand, which builds a new command on each
 * read.
 */
using System;
using System.Windows.Input;
using WorkOrder.Model;
using WorkOrder.Delegates;
using Xamarin.Forms.Internals;
using jalneRo;
using Xamarin.Forms;
using jalneRo.Forms;
using Rg.Plugins.Popup.Extensions;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Newtonsoft.Json;

namespace WorkOrder.ViewModel {
	public class WOViewImageVM : WOViewModel {
		string _path;
		public string ImagePath { get => _path; set { if (string.Equals(_path, value, StringComparison.Ordinal)) return; SetValue(ref _path, value); OnPropertyChanged("ShareCommand"); OnPropertyChanged(); } }

		string _fileName;
		string FileName { get => _fileName; set { if (string.Equals(_fileName, value, StringComparison.Ordinal)) return; _fileName = value; OnPropertyChanged("ShareCommand"); OnPropertyChanged(); } }

		public void SetData (string imgPath, string fileName) {
			ImagePath = imgPath;
			FileName = Title = fileName;
		}

		public ICommand ShareCommand => new Command(() => {
			AppService.ShareFile(ImagePath, FileName);
		});

		public WOViewImageVM() { }
	}
}
