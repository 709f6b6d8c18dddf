using System;

namespace Connectivity.EDMDwfWrapper
{
    /// <summary>
    /// A save starts: a handler may change the file name, or cancel the save with Continue = false.
    /// </summary>
    public class BeginSaveFileEventArgs : EventArgs
    {
        private string m_fileName;
        private bool m_continue = true;

        public BeginSaveFileEventArgs(string fileName)
        {
            m_fileName = fileName;
        }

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
    }

    /// <summary>
    /// A save wrote the file.
    /// </summary>
    public class SaveFileCompleteEventArgs : EventArgs
    {
        private readonly string m_fileName;

        public SaveFileCompleteEventArgs(string fileName)
        {
            m_fileName = fileName;
        }

        public string FileName
        {
            get
            {
                return m_fileName;
            }
        }
    }

    /// <summary>
    /// A save did not write the file; ReasonCode is an HRESULT.
    /// </summary>
    public class SaveFileFailedEventArgs : EventArgs
    {
        private readonly string m_fileName;
        private readonly int m_reasonCode;

        public SaveFileFailedEventArgs(string fileName, int reasonCode)
        {
            m_fileName = fileName;
            m_reasonCode = reasonCode;
        }

        public string FileName
        {
            get
            {
                return m_fileName;
            }
        }

        public int ReasonCode
        {
            get
            {
                return m_reasonCode;
            }
        }
    }
}
