/*
 * Subclasses the Xamarin.Essentials base platform permission without overriding anything, so
 * inherited behavior applies.
 */
using Android;
using Xamarin.Essentials;

namespace DaltaTro
{
    public class BLEPermission : Xamarin.Essentials.Permissions.BasePlatformPermission
    {
        public BLEPermission()
        {
        }
    }
}
