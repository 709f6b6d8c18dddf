using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Interop.AdCommon;
using Interop.EPlotModel;

namespace Connectivity.PreviewHandler
{
    internal partial class DesignReviewPlotHelper
    {
        /// <summary>
        /// The sections of the open file, in file order.
        /// </summary>
        private IEnumerable<IAdSection> Sections
        {
            get { return ((IEnumerable)m_iAdECompositeViewer.Sections).Cast<IAdSection>(); }
        }

        /// <summary>
        /// The pages the viewer offers, in file order.
        /// </summary>
        private IEnumerable<IAdPage> Pages
        {
            get { return ((IEnumerable)m_iAdPageViewer.Pages).Cast<IAdPage>(); }
        }
    }
}
