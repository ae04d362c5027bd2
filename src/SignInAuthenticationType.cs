/// <summary>
/// How AuthService acquires a token: a new interactive sign-in, the cached account (interactive
/// if needed), or the cached account silently only.
/// </summary>
internal enum SignInAuthenticationType
{
    NewAccount,
    ReUsingExistingAccount,
    ReUsingExistingAccountSilent,
}
