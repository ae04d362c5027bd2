// Stand-in for the sign-in library (MSAL 1.x, Microsoft.Identity.Client), not a rebuilt identity
// service: it keeps the local sign-in results per authority and writes them to bytes and back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Identity.Client
{
    public sealed class TokenCache
    {
        private readonly object _lock = new object();

        private readonly List<Entry> _entries = new List<Entry>();

        private Action<TokenCacheNotificationArgs> _beforeAccess;

        private Action<TokenCacheNotificationArgs> _afterAccess;

        public bool HasStateChanged { get; set; }

        public void SetBeforeAccess(Action<TokenCacheNotificationArgs> beforeAccess)
        {
            _beforeAccess = beforeAccess;
        }

        public void SetAfterAccess(Action<TokenCacheNotificationArgs> afterAccess)
        {
            _afterAccess = afterAccess;
        }

        /// <summary>
        /// Writes each cached result as authority, user name, ID token and access token.
        /// </summary>
        public byte[] Serialize()
        {
            lock (_lock)
            {
                using (var stream = new MemoryStream())
                {
                    using (var writer = new BinaryWriter(stream))
                    {
                        writer.Write(_entries.Count);

                        foreach (var entry in _entries)
                        {
                            writer.Write(entry.Authority);
                            writer.Write(((LocalUser) entry.Result.User).Name);
                            writer.Write(entry.Result.IdToken);
                            writer.Write(entry.Result.AccessToken);
                        }
                    }

                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Replaces the cached results with those read from <paramref name="state"/>.
        /// </summary>
        public void Deserialize(byte[] state)
        {
            var entries = new List<Entry>();

            // This reads only the layout written by Serialize above, not the library's cache
            // format.
            using (var reader = new BinaryReader(new MemoryStream(state)))
            {
                var count = reader.ReadInt32();

                for (var i = 0; i < count; i++)
                {
                    var authority = reader.ReadString();
                    var user = new LocalUser(reader.ReadString());
                    var idToken = reader.ReadString();
                    var accessToken = reader.ReadString();

                    entries.Add(new Entry(authority, new AuthenticationResult(user, idToken, accessToken)));
                }
            }

            lock (_lock)
            {
                _entries.Clear();
                _entries.AddRange(entries);
            }
        }

        /// <summary>
        /// One user per name, in the order they were first cached.
        /// </summary>
        internal IUser[] GetUsers()
        {
            OnBeforeAccess();

            IUser[] users;
            lock (_lock)
            {
                users = _entries.Select(entry => entry.Result.User)
                    .GroupBy(user => ((LocalUser) user).Name)
                    .Select(group => group.First())
                    .ToArray();
            }

            OnAfterAccess();

            return users;
        }

        internal AuthenticationResult Find(string authority, IUser user)
        {
            OnBeforeAccess();

            AuthenticationResult result;
            lock (_lock)
            {
                result = _entries.FirstOrDefault(entry => entry.Authority == authority &&
                    ((LocalUser) entry.Result.User).Name == ((LocalUser) user).Name)?.Result;
            }

            OnAfterAccess();

            return result;
        }

        /// <summary>
        /// Caches the result in place of any earlier one for the same user and authority.
        /// </summary>
        internal void Add(string authority, AuthenticationResult result)
        {
            OnBeforeAccess();

            lock (_lock)
            {
                var name = ((LocalUser) result.User).Name;
                _entries.RemoveAll(entry => entry.Authority == authority && ((LocalUser) entry.Result.User).Name == name);
                _entries.Add(new Entry(authority, result));
                HasStateChanged = true;
            }

            OnAfterAccess();
        }

        internal void Remove(IUser user)
        {
            OnBeforeAccess();

            lock (_lock)
            {
                var name = ((LocalUser) user).Name;
                if (_entries.RemoveAll(entry => ((LocalUser) entry.Result.User).Name == name) != 0)
                {
                    HasStateChanged = true;
                }
            }

            OnAfterAccess();
        }

        private void OnBeforeAccess()
        {
            // The arguments are empty here, while the library's carry the cache, client id and
            // user.
            _beforeAccess?.Invoke(new TokenCacheNotificationArgs());
        }

        private void OnAfterAccess()
        {
            _afterAccess?.Invoke(new TokenCacheNotificationArgs());
        }

        private sealed class Entry
        {
            public Entry(string authority, AuthenticationResult result)
            {
                Authority = authority;
                Result = result;
            }

            public string Authority { get; }

            public AuthenticationResult Result { get; }
        }
    }
}
