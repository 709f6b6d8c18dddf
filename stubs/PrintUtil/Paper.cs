// Stand-in for the printer library (a device that can't be had here): a paper of a printer.
namespace PrintUtil
{
    public class Paper
    {
        private readonly string m_name;
        private int m_orientation;

        public Paper(string name)
        {
            m_name = name;
        }

        public int Orientation
        {
            get
            {
                return m_orientation;
            }
        }

        public void setOrientation(int orientation)
        {
            m_orientation = orientation;
        }

        public override string ToString()
        {
            return m_name;
        }
    }
}
