/*
 * Validates e-mail address strings and splits address lists, building on
 * System.Net.Mail.MailAddress parsing. TryParseAddress is the core check, and the other methods
 * reuse it. They use it to accept one address, to split a comma- or semicolon-separated list while
 * dropping case-insensitive duplicates, and to test whether every entry of such a list is valid.
 * IsValidAddress adds two regex checks and accepts only a bare user@host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
 
internal static class EmailAddressHelper
{
    /// <summary>
    /// Unanchored, so it only asks for some text, an @, more text and at least one dot followed by
    /// text anywhere in the combined string.
    /// </summary>
    private static readonly Regex VALID_EMAIL = new Regex(".+@.+(\\..+)+");
    /// <summary>
    /// The host must end with a dot and 2 to 6 ASCII letters: mail.example.com passes, localhost
    /// fails.
    /// </summary>
    private static readonly Regex VALID_HOSTNAME = new Regex("^(?!:\\/\\/)([a-zA-Z0-9-_]+\\.)*[a-zA-Z0-9][a-zA-Z0-9-_]+\\.[a-zA-Z]{2,6}?$");
    private static readonly char[] MAIL_SEPARATORS = new[] { ',', ';' };
 
    public static bool IsValidEmail(string email)
    {
        // Text that splits into two or more entries is rejected. A null input gives null here, the
        // comparison is false, and TryParseAddress then returns false.
        if (EmailAddressHelper.SplitAddresses(email)?.Length > 1)
        {
            return false;
        }
 
        return EmailAddressHelper.TryParseAddress(email, out _, out _, out _);
    }
 
    public static bool TryParseAddress(string address, out string user, out string host, out string display)
    {
        MailAddress mailAddress = default(MailAddress);
        user = null;
        host = null;
        display = null;
        bool isValid;
        if (string.IsNullOrWhiteSpace(address))
        {
            return false;
        }
 
        try
        {
            var parsed = new MailAddress(address);
            mailAddress = parsed;
            user = mailAddress.User;
            host = mailAddress.Host;
            display = mailAddress.DisplayName;
            // A display name that only repeats the address is cleared, so callers see a name only
            // when a real one was given.
            if (display != null && display.Equals(mailAddress.Address, StringComparison.InvariantCultureIgnoreCase))
            {
                display = string.Empty;
            }
 
            bool validMailAddress = !string.IsNullOrWhiteSpace(user)
                                    && user.Length <= 64
                                    && !string.IsNullOrWhiteSpace(host)
                                    && Uri.CheckHostName(host) == UriHostNameType.Dns;
            isValid = validMailAddress;
            return isValid;
        }
        catch (ArgumentException)
        {
            bool invariantAsIs = false;
            isValid = invariantAsIs;
        }
        catch (FormatException)
        {
            isValid = false;
        }
 
        return isValid;
    }
 
    public static bool IsValidLocalAndDomain(string user, string host)
    {
        return EmailAddressHelper.VALID_EMAIL.IsMatch($"{user}@{host}") && EmailAddressHelper.VALID_HOSTNAME.IsMatch(host);
    }
 
    public static bool IsValidAddress(string mailpart)
    {
        if (!EmailAddressHelper.TryParseAddress(mailpart, out string user, out string host, out _))
        {
            return false;
        }
 
        if (!EmailAddressHelper.IsValidLocalAndDomain(user, host))
        {
            return false;
        }
 
        return mailpart == $"{user}@{host}";
    }
 
    public static string[] SplitAddresses(string addresses)
    {
        if (addresses == null)
        {
            return null;
        }
 
        if (string.IsNullOrWhiteSpace(addresses))
        {
            return new string[0];
        }
 
        var result = new List<string>();
        int startIndex = 0;
        int index = 0;
        while (index < addresses.Length)
        {
            // IndexOfAny returns -1 when no separator remains; that is below index, so it becomes
            // the end of the string.
            int separatorIndex = addresses.IndexOfAny(EmailAddressHelper.MAIL_SEPARATORS, index);
            if (separatorIndex < index)
            {
                separatorIndex = addresses.Length;
            }
 
            string entry = separatorIndex > startIndex
                ? addresses.Substring(startIndex, separatorIndex - startIndex).Trim()
                : string.Empty;
 
            // A segment that fails to parse is not dropped: startIndex stays put, so the next pass
            // retries it joined with the following segment and the separator between them.
            if (!string.IsNullOrEmpty(entry) && TryParseAddress(entry, out string user, out string host, out _))
            {
                // Only the first spelling of a duplicate is kept, compared case-insensitively on
                // user and host.
                if (!EmailAddressHelper.Contains(result, user, host))
                {
                    result.Add(entry);
                }
 
                startIndex = separatorIndex + 1;
            }
 
            index = separatorIndex + 1;
        }
 
        if (startIndex < addresses.Length)
        {
            var trailing = addresses.Substring(startIndex).Trim();
            if (!string.IsNullOrEmpty(trailing))
            {
                // Text that never became part of a parsed entry is still returned as one last
                // entry, even if it does not parse, so AreAllValid sees it and rejects the list.
                if (!TryParseAddress(trailing, out string user, out string host, out _) || !EmailAddressHelper.Contains(result, user, host))
                {
                    result.Add(trailing);
                }
            }
        }
 
        return result.ToArray();
    }
 
    private static bool Contains(List<string> mailAddresses, string user, string host)
    {
        foreach (var entry in mailAddresses)
        {
            if (TryParseAddress(entry, out string parsedUser, out string parsedHost, out _))
            {
                if (user.Equals(parsedUser, StringComparison.InvariantCultureIgnoreCase)
                    && host.Equals(parsedHost, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }
        }
 
        return false;
    }
 
    public static bool AreAllValid(string encoded)
    {
        if (string.IsNullOrWhiteSpace(encoded))
        {
            return false;
        }
 
        string[] mailAddresses = EmailAddressHelper.SplitAddresses(encoded);
        // An empty split yields false rather than the true that All would give for no entries.
        if (mailAddresses.Length != 0)
        {
            return mailAddresses.All(EmailAddressHelper.IsValidEmail);
        }
 
        return false;
    }
}
