// Stand-in for Plugin.Permissions (not served): a permission not yet granted is asked for on the top page
// (Allow / Deny); the answer is kept for the rest of the run.
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;
using Stubs;
using Xamarin.Forms;

namespace Plugin.Permissions
{
    public class BasePermission
    {
        static readonly ConcurrentDictionary<Permission, PermissionStatus> Answers = new ConcurrentDictionary<Permission, PermissionStatus>();
        readonly Permission permission;

        public BasePermission(Permission permission) => this.permission = permission;

        public Task<PermissionStatus> CheckPermissionStatusAsync() =>
            Task.FromResult(Answers.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);

        public async Task<PermissionStatus> RequestPermissionAsync()
        {
            if (await CheckPermissionStatusAsync() == PermissionStatus.Granted)
                return PermissionStatus.Granted;
            var allow = await Device.InvokeOnMainThreadAsync(() =>
                Screen.Top.DisplayAlert("Permission", $"Allow access to {permission}?", "Allow", "Deny"));
            return Answers[permission] = allow ? PermissionStatus.Granted : PermissionStatus.Denied;
        }
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Camera, MediaLibrary, Photos, Storage }
    public enum PermissionStatus { Unknown, Denied, Granted }
}
