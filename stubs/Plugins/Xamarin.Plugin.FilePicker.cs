// Stand-in for Xamarin.Plugin.FilePicker (not served): picking a file asks the person, on the top page,
// for its path and reads that file; cancelling gives no file.
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using Stubs;

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new PathFilePicker();
    }

    sealed class PathFilePicker : IFilePicker
    {
        public async Task<FileData> PickFile(string[] allowedTypes = null)
        {
            var types = allowedTypes is null ? "" : " (" + string.Join(", ", allowedTypes) + ")";
            var path = await Screen.Ask("Pick File", "Path of the file to pick" + types);
            return path is null ? null : new FileData { FileName = Path.GetFileName(path), DataArray = File.ReadAllBytes(path) };
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }

    public class FileData
    {
        public string FileName { get; set; }
        public byte[] DataArray { get; set; }
    }
}
