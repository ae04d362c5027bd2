/*
 * Holds one notification for a user login: subject, body with an HTML flag, and a UTC expiry time.
 */
using System;

namespace Gallabex.Communication.Shared
{
    internal sealed class UserNotificationData
    {
        public string UserLogin { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public bool IsHtml { get; set; }

        public DateTime ValidTillUtc { get; set; }
    }
}
