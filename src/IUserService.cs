/// <summary>
/// Asynchronous, cancellable user calls: one sets an expiry date and returns a boolean, one fetches
/// the current user's info, and one checks whether a UserRight is held for an org unit.
/// </summary>
public interface IUserService
{
    System.Threading.Tasks.Task<System.Boolean> SetExpiryDate(
        System.DateTime expiry,
        System.Threading.CancellationToken cancellationToken);
    System.Threading.Tasks.Task<Gallabex.Communication.Shared.UserInfo> GetCurrentUser(
        System.Threading.CancellationToken cancellationToken);
    System.Threading.Tasks.Task<System.Boolean> HasRight(
        Gallabex.BaseDataTypes.OrgUnitCode orgUnit,
        Gallabex.BaseDataTypes.UserRight right,
        System.Threading.CancellationToken cancellationToken);
}
