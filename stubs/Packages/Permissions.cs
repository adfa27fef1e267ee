// Stand-in for Plugin.Permissions (not served here): location is not yet asked at start, and a request grants it,
// as the person holding the phone allows it.
using System.Threading.Tasks;

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus { Unknown, Granted }
    public enum Permission { Location }
}

namespace Plugin.Permissions
{
    using Plugin.Permissions.Abstractions;

    public class LocationPermission { }

    public sealed class CrossPermissions
    {
        PermissionStatus location = PermissionStatus.Unknown;

        public static CrossPermissions Current { get; } = new CrossPermissions();

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() => Task.FromResult(location);

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission) => Task.FromResult(false);

        public Task<PermissionStatus> RequestPermissionAsync<T>()
        {
            location = PermissionStatus.Granted;
            return Task.FromResult(location);
        }
    }
}
