using System.Net;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml.Serialization;
using RalbeBexCommon.Properties;
using System;

namespace RalbeBexCommon.ObjectModel
{
    /// <summary>
    /// Provides a simple credential to authenticate devices and users.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Credential
    {
        private string _username = string.Empty;
        private string _password = string.Empty;
        private string _domain = string.Empty;

        /// <summary>
        /// Constructs a new Credential object without specifying username or password.
        /// </summary>
        public Credential() : this(null, null, null) { }

        /// <summary>
        /// Constructs a new Credential object using a given username and password.
        /// </summary>
        /// <param name="username">The username for the new credential.</param>
        /// <param name="password">The password for the new credential.</param>
        public Credential(string username, string password) :
            this(username, password, null) { }

        /// <summary>
        /// Constructs a new Credential object using a given username, password, and domain.
        /// </summary>
        /// <param name="username">The username for the new credential.</param>
        /// <param name="password">The password for the new credential.</param>
        /// <param name="domain">The domain for the new credential.</param>
        public Credential(string username, string password, string domain)
        {
            _username = (username != null ? username : string.Empty);
            _password = (password != null ? password : string.Empty);
            _domain = (domain != null ? domain : string.Empty);
        }

        /// <summary>
        /// Gets or sets the username for the Credential.
        /// </summary>
        [DataMember]
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        /// <summary>
        /// Gets or sets the password for the Credential.
        /// </summary>
        [DataMember]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        /// <summary>
        /// Gets or sets the domain for the Credential. Domain should be present for
        /// domain user, but can be empty for local users.
        /// </summary>
        [DataMember]
        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }

        /// <summary>
        /// Gets a NetworkCredential equivalent for this Credential.
        /// </summary>
        [XmlIgnore]
        public NetworkCredential NetCredential
        {
            get
            {
                if (string.IsNullOrEmpty(Username) && string.IsNullOrEmpty(Password))
                {
                    return CredentialCache.DefaultNetworkCredentials;
                }
                if (string.IsNullOrEmpty(Domain))
                {
                    return new NetworkCredential(this.Username, this.Password);
                }
                return new NetworkCredential(this.Username, this.Password, this.Domain);
            }
        }

        #region object override
        /// <summary>
        /// Overridden. Determines whether the specified object is equal
        /// to the current object.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            Credential other = obj as Credential;
            if (other == null)
            {
                return false;
            }

            // Same domain, user and password represents same credential
            if (this.Domain.Equals(other.Domain)
                && this.Password.Equals(other.Password)
                && this.Username.Equals(other.Username))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Overridden. Serves as a hash function that agrees with <see cref="Equals"/>.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Domain.GetHashCode() ^ this.Password.GetHashCode() ^ this.Username.GetHashCode();
        }
        #endregion
    }
}
