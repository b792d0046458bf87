using System.Threading.Tasks;
using Android.Content;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace DorlaFen.Droid
{
    static class Permissions
    {
        /// <summary>
        /// True when the permission is already granted or the user grants it now. The activity in
        /// front must pass OnRequestPermissionsResult on to the plugin, or the request never ends.
        /// </summary>
        public static async Task<bool> grantPermissions(Context context, Permission permission)
        {
            if (await CrossPermissions.Current.CheckPermissionStatusAsync(permission) == PermissionStatus.Granted)
                return true;
            var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
            return results.ContainsKey(permission) && results[permission] == PermissionStatus.Granted;
        }
    }
}
