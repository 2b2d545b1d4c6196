/*
 * Holds the users allowed on the network more than once. Each LoginException pairs a username with
 * a Host string of space-separated IP addresses. IsUserExempt reports whether any entry has
 * exactly that username and lists the given address.
 */
namespace DuplicateLoginManager.Server
{
    using System;
    using System.Collections.Generic;
    using System.IO.Compression;
    using System.IO.IsolatedStorage;
    using System.Net;
    using System.Net.Sockets;

    //This is the object that gets serialized for exceptions of users
    //that are allowed to exist more than once on the network.
    public class LoginException
    {
        private string username;
        private string host;

        #region Properties

        public string Username
        {
            set
            {
                this.username = value;
            }
            get
            {
                return this.username;
            }
        }

        public string Host
        {
            set
            {
                this.host = value;
            }
            get
            {
                return this.host;
            }
        }

        #endregion
    }

    public class ExceptionsList : System.Collections.Generic.List<LoginException>
    {
        private bool matchHostFromString(string hosts, IPAddress ipa)
        {
            string[] ips = hosts.Split(' ');
            foreach (string address in ips)
            {
                if (address == ipa.ToString()) { return true; }
            }
            return false;
        }

        public bool IsUserExempt(string user, IPAddress ip)
        {
            foreach (LoginException exception in this)
            {
                // The username test is the case-sensitive string == comparison.
                if (exception.Username == user && matchHostFromString(exception.Host, ip)) { return true; }
            }
            return false;
        }
    }
}
