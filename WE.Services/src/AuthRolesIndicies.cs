namespace WE.Services;

/// <summary>
/// Places of the licensed roles in the array of online user counts (AdminService.GetOnlineUserRoles)
/// </summary>
internal enum AuthRolesIndicies
{
    Listener,
    Attestable,
    Method,
    AuthRolesIndiciesLength
}
