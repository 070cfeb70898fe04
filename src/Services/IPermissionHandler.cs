/*
 * Contract for requesting any Xamarin.Essentials platform permission by its type and getting back
 * the resulting status.
 */
using System.Threading.Tasks;
using Xamarin.Essentials;

public interface IPermissionHandler
{
	Task<PermissionStatus> RequestPermission<TPermission>() where TPermission : Permissions.BasePlatformPermission, new();
}
