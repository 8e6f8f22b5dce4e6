// Stands in for Plugin.Permissions' enums (Plugin.Permissions.Abstractions).
namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Camera,
        Storage,
    }

    public enum PermissionStatus
    {
        Denied,
        Granted,
    }
}
