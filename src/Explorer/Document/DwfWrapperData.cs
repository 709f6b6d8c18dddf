/*
 * Serializable data contract with a file name and a continue flag, each a plain get/set property
 * over its own field and marked DataMember so it is included when the contract is serialized.
 */
using System.Runtime.Serialization;

namespace Connectivity.Explorer.Document
{
    [DataContract]
    public class DwfWrapperData
    {
        private string m_fileName;
        private bool m_continue;

        [DataMember]
        public bool Continue
        {
            get
            {
                return m_continue;
            }
            set
            {
                m_continue = value;
            }
        }

        [DataMember]
        public string FileName
        {
            get
            {
                return m_fileName;
            }
            set
            {
                m_fileName = value;
            }
        }
    }
}
