using System.Linq;

public sealed partial class AuthService
{
    /// <summary>
    /// Signs every cached user out of the sign-in library and deletes the token cache file.
    /// </summary>
    private void ClearTokenCache()
    {
        foreach (var user in _clientApplication.Users.ToList())
        {
            _clientApplication.Remove(user);
        }

        _fileTokenCache.Clear();
    }
}
