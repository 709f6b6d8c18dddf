// Stand-in for the printer library (a device that can't be had here): a print job is a text file
// in the printer's folder; the viewer stand-in's PrintEx finds the job by its handle and writes
// into it.
using System;
using System.Collections.Generic;
using System.IO;

namespace PrintUtil
{
    public class DeviceContext
    {
        private static readonly Dictionary<long, DeviceContext> s_deviceContexts = new Dictionary<long, DeviceContext>();
        private static long s_lastHandle;

        private readonly long m_handle;
        private readonly string m_folder;
        private readonly Paper m_paper;
        private readonly short m_copies;
        private readonly bool m_collate;
        private StreamWriter m_job;

        public DeviceContext(string folder, Paper paper, short copies, bool collate)
        {
            m_folder = folder;
            m_paper = paper;
            m_copies = copies;
            m_collate = collate;
            lock (s_deviceContexts)
            {
                m_handle = ++s_lastHandle;
                s_deviceContexts.Add(m_handle, this);
            } // lock
        }

        /// <summary>
        /// The handle by which FromHandle finds this device context.
        /// </summary>
        public long asLong()
        {
            return m_handle;
        }

        public static DeviceContext FromHandle(long handle)
        {
            lock (s_deviceContexts)
            {
                return s_deviceContexts[handle];
            } // lock
        }

        /// <summary>
        /// Starts a new job file in the printer's folder.
        /// </summary>
        public void StartDocW(string docName)
        {
            m_job = new StreamWriter(Path.Combine(m_folder, Guid.NewGuid().ToString("N") + ".txt"));
            m_job.WriteLine("document {0}", docName);
            m_job.WriteLine("paper {0} orientation {1} copies {2} collate {3}", m_paper, m_paper.Orientation, m_copies, m_collate);
        }

        public void StartPage()
        {
            Write("StartPage");
        }

        public void Write(string line)
        {
            m_job.WriteLine(line);
        }

        public void EndPage()
        {
            Write("EndPage");
        }

        public void EndDoc()
        {
            m_job.Dispose();
            lock (s_deviceContexts)
            {
                s_deviceContexts.Remove(m_handle);
            } // lock
        }
    }
}
