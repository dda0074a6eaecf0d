using System;
using System.Runtime.Serialization;

namespace RalbeBexCommon
{
    /// <summary>
    /// State of a plug-in, typically used in User Interface states.
    /// </summary>
    [Serializable]
    [DataContract]
    public class PlugInState
    {
        /// <summary>
        /// Weither the plug-in is active or not.
        /// </summary>
        [DataMember]
        public bool Active
        {
            get { return _Active; }
            set { _Active = value; }
        }
        private bool _Active;

        /// <summary>
        /// Custom data for plug-in state.
        /// </summary>
        [DataMember]
        public string CustomStateInfo
        {
            get { return _customStateInfo; }
            set { _customStateInfo = value; }
        }
        private string _customStateInfo;
    }
}
