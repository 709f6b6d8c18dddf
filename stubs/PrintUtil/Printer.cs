// Stand-in for the printer library (a device that can't be had here): a printer is a folder that
// its print jobs are written to as text files.
using System.IO;

namespace PrintUtil
{
    public class Printer
    {
        private readonly string m_folder;

        public Printer(string folder)
        {
            m_folder = folder;
        }

        public string name()
        {
            return Path.GetFileName(m_folder);
        }

        public Paper[] papers()
        {
            return new Paper[] { new Paper("A4"), new Paper("A3"), new Paper("Letter") };
        }

        public DeviceContext createDC(Paper paper, short copies, bool collate)
        {
            return new DeviceContext(m_folder, paper, copies, collate);
        }
    }
}
