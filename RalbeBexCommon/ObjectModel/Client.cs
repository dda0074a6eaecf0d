/*
 * Represents a client whose data properties each read and write one named entry in the Properties
 * bag inherited from BaseObject. The constructor gives a new client an AmtDevice and the Client
 * category, and sets the custom-column strings to empty when none are stored. Alias falls back to
 * the device host when no alias has been stored. IsValid runs the check for each name in
 * ValidatedProperties, so far only Hostname, which inspects AmtDevice.Host, and keeps the first
 * error for the Error property.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using ObjectDAL;
using RalbeBexCommon.Properties;

namespace RalbeBexCommon.ObjectModel
{
    [Serializable]
    public class Client : BaseObject
    {
        public Client()
        {
            AmtDevice = new AmtDevice();
            Category = ObjectType.Client.ToString();

            if (CustomColumn1Header == null)
            {
                CustomColumn1Header = string.Empty;
            }

            if (CustomColumn1Value == null)
            {
                CustomColumn1Value = string.Empty;
            }
        }

        protected Client(SerializationInfo info, StreamingContext context)
        : base(info, context)
        {
        }

        [DataMember]
        public SystemType Type
        {
            // The stored value goes through ToString and then Enum.Parse, so an entry holding
            // either a SystemType or its name as text reads back as a SystemType.
            get { return (SystemType)Enum.Parse(typeof(SystemType), Properties["Type"].ToString()); }
            set { Properties["Type"] = value; }
        }

        [DataMember]
        public AmtDevice AmtDevice
        {
            get { return (AmtDevice)Properties["AmtDevice"]; }
            set { Properties["AmtDevice"] = value; }
        }

        [DataMember]
        public string Alias
        {
            // Order of precedence: an explicitly stored alias (even an empty one), then
            // AmtDevice.Host when it is non-empty, otherwise an empty string.
            get
            {
                if (Properties.Contains("Alias"))
                {
                    return (string)Properties["Alias"];
                }

                if (!string.IsNullOrEmpty(AmtDevice.Host))
                {
                    return AmtDevice.Host;
                }

                return string.Empty;
            }

            set
            {
                // Assigning the value already stored leaves the bag untouched.
                if (value == (string)Properties["Alias"])
                {
                    return;
                }

                Properties["Alias"] = value;
            }
        }

        [DataMember]
        public string CustomColumn1Value
        {
            get { return (string)Properties["CustomColumn1Value"]; }
            set { Properties["CustomColumn1Value"] = value; }
        }

        [DataMember]
        public string CustomColumn1Header
        {
            get { return (string)Properties["CustomColumn1Header"]; }
            set { Properties["CustomColumn1Header"] = value; }
        }

        private static readonly string[] ValidatedProperties =
        {
            "Hostname"
        };
        /// <summary>
        /// Holds the result of the most recent IsValid check. GetValidationString does not update
        /// it.
        /// </summary>
        private string _FormError;

        public string Error { get { return _FormError; } }

        public string GetValidationString(string columnName)
        {
            return GetValidationError(columnName);
        }

        public bool IsValid
        {
            get
            {
                foreach (string propertyname in ValidatedProperties)
                {
                    // Each property's result is assigned here, so the first failure is kept, and a
                    // fully valid client leaves Error null.
                    if ((_FormError = GetValidationError(propertyname)) != null)
                        return false;
                }
                return true;
            }
        }

        private string GetValidationError(string propertyName)
        {
            // Names outside ValidatedProperties count as valid.
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0)
                return null;

            string error = null;
            switch (propertyName)
            {
                case "Hostname":
                    error = ValidateHostname();
                    break;
            }
            return error;
        }

        private string ValidateHostname()
        {
            if (string.IsNullOrEmpty(AmtDevice.Host))
                return Resources.HostnameRequiredErrorString;

            // if it is an ip, jump out
            IPAddress ip;
            string input = AmtDevice.Host;
            // Any address that IPAddress.TryParse accepts, IPv4 or IPv6, skips the hostname rules
            // below.
            if (IPAddress.TryParse(input, out ip))
                return null;

            // hostname
            var invalidHostnameCharactersRegex = new Regex("[^a-zA-Z0-9._-]");
            if (invalidHostnameCharactersRegex.IsMatch(input))
            {
                return Resources.HostnameInvalidCharactersErrorString;
            }

            if (input.StartsWith("-") || input.EndsWith("-") || input.StartsWith(".") || input.EndsWith("."))
            {
                return Resources.HostnameInvalidFormatErrorString;
            }

            // Each dot-separated label must hold 1 to 63 characters, so "a..b" fails on its empty
            // middle label.
            foreach (var label in input.Split('.'))
            {
                if (label.Length > 63 || label.Length == 0)
                {
                    return Resources.HostnameInvalidFormatErrorString;
                }
            }

            return null;
        }
    }
}
