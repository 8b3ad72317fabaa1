// Stand-in for the sign-in part of the host's plug-in SDK (VideoOS.Platform). The host's sign-in
// service is not here: no credential is stored and no token is issued.
using System;
using System.Collections.Generic;
using System.Net;

namespace VideoOS.Platform.Login
{
    public static class Util
    {
        public static CredentialCache BuildCredentialCache(Uri uri, string username, string password, string authenticationType)
        {
            var cache = new CredentialCache();
            cache.Add(uri, authenticationType, new NetworkCredential(username, password));
            return cache;
        }

        public static NetworkCredential GetCredential(ServerId serverId)
        {
            return null;
        }
    }

    public class LoginSettings
    {
        public LoginSettings(Uri uri, CredentialCache credentialCache, Guid integrationId, string name, bool isBasicUser)
        {
        }

        public string Token { get; private set; }

        public void FireRequestNewToken()
        {
            Token = null;
        }
    }
}

namespace VideoOS.Platform.ConfigurationItems
{
    public class BasicUserFolder
    {
        public ICollection<string> GetPropertyKeys()
        {
            return new List<string>();
        }
    }
}
