using System;
using System.Runtime.Serialization;
using Intel.Manageability;

namespace RalbeBexCommon.ObjectModel
{
	/// <summary>
	///
	/// </summary>
	[Serializable]
	[DataContract]
	public class AmtDevice
	{
		private IpAddressFamilyType _ipAddrType;
		private bool _useTls;
		private Credential _loginCred;
		/// <summary>
		///
		/// </summary>
		public AmtDevice() : this(null, null, IpAddressFamilyType.Default){}

		/// <summary>
		///
		/// </summary>
		/// <param name="hostname"></param>
		public AmtDevice(string hostname) : this(hostname, null, IpAddressFamilyType.Default){}

		/// <summary>
		///
		/// </summary>
		/// <param name="hostname"></param>
		/// <param name="ipAddrType"></param>
		public AmtDevice(string hostname, IpAddressFamilyType ipAddrType) : this(hostname, null, ipAddrType){}

		/// <summary>
		///
		/// </summary>
		/// <param name="hostname"></param>
		/// <param name="loginCred"></param>
		public AmtDevice(string hostname, Credential loginCred) : this(hostname, loginCred, IpAddressFamilyType.Default){}

		/// <summary>
		///
		/// </summary>
		/// <param name="hostname"></param>
		/// <param name="loginCred"></param>
		/// <param name="ipAddrType"></param>
		public AmtDevice(string hostname, Credential loginCred, IpAddressFamilyType ipAddrType)
		{
			_host = (hostname == null)? string.Empty : hostname;
			_loginCred = (loginCred == null) ? new Credential() : loginCred;
			_ipAddrType = ipAddrType;
		}

		private string _host = String.Empty;
		/// <summary>
		/// Gets or sets the hostname.
		/// </summary>
		/// <value>The hostname.</value>
		[DataMember]
		public string Host
		{
			get
			{
				return _host;
			}
			set
			{
				_host = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the preferred IP address.
		/// </summary>
		/// <value>The type of the preferred IP address.</value>
		[DataMember]
		public IpAddressFamilyType PreferredIPAddressType
		{
			get
			{
				return _ipAddrType;
			}
			set
			{
				_ipAddrType = value;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether [use TLS].
		/// </summary>
		/// <value><c>true</c> if [use TLS]; otherwise, <c>false</c>.</value>
		[DataMember]
		public bool UseTls
		{
			get
			{
				return _useTls;
			}
			set
			{
				_useTls = value;
			}
		}

		/// <summary>
		/// Gets or sets the login credential.
		/// </summary>
		/// <value>The login credential.</value>
		[DataMember]
		public Credential LoginCredential
		{
			get
			{
				return _loginCred;
			}
			set
			{
				_loginCred = value;
			}
		}

		private string _versionInfo = string.Empty;
		/// <summary>
		/// Gets or sets the version info.
		/// </summary>
		/// <value>The version info.</value>
		[DataMember]
		public string VersionInfo
		{
			get
			{
				return _versionInfo;
			}
			set
			{
				_versionInfo = value;
			}
		}

		/// <summary>
		/// Gets the connection info.
		/// </summary>
		/// <value>The connection info.</value>
		public ConnectionInfo ConnectInfo
		{
			get
			{
				return new ConnectionInfo(Host, LoginCredential.Username,
					LoginCredential.Password, UseTls);
			}
		}

        /// <summary>
        /// Determines whether the specified object is equal to the current object.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current object.</param>
        /// <returns>
        /// true if the specified object is equal to the current object; otherwise, false.
        /// </returns>
        public override bool Equals(object obj)
        {
            AmtDevice other = obj as AmtDevice;
            if (other == null) return false;
            if (Host.Equals(other.Host))
                if (LoginCredential.Equals(other.LoginCredential))
                    if (PreferredIPAddressType.Equals(other.PreferredIPAddressType))
                        if (UseTls.Equals(other.UseTls))
                            if (VersionInfo.Equals(other.VersionInfo))
                                return true;
            return false;
        }
	}
}
