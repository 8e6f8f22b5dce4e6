// Stands in for Plugin.Permissions' CrossPermissions: runtime permissions of the app. None is
// held at start; a request is answered "allow" by the stand-in user, and a grant lasts for the
// rest of the run.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        readonly Dictionary<Permission, PermissionStatus> _status = new Dictionary<Permission, PermissionStatus>();

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            lock (_status)
                return Task.FromResult(_status.TryGetValue(permission, out var status) ? status : PermissionStatus.Denied);
        }

        public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            lock (_status)
            {
                foreach (var permission in permissions)
                    results[permission] = _status[permission] = PermissionStatus.Granted;
            }
            return Task.FromResult(results);
        }
    }
}
