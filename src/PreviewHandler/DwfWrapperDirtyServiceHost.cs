/*
 * WCF service object that turns incoming Save, GetDirty and SetDirty calls into events, with one
 * shared instance serving every request. Until something subscribes, Save and SetDirty do nothing
 * and GetDirty returns false.
 */
using System;
using System.ServiceModel;
using Connectivity.Explorer.Document;

namespace Connectivity.PreviewHandler
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class DwfWrapperDirtyServiceHost : IDwfWrapperDirtyService
    {
        public event Action<string> OnSave;
        public event Action<bool> OnSetDirty;
        public event Func<bool> OnGetDirty;

        public void Save(string fileName)
        {
            if (OnSave != null)
            {
                OnSave(fileName);
            } // if
        }

        public bool GetDirty()
        {
            return OnGetDirty != null && OnGetDirty();
        }

        public void SetDirty(bool dirty)
        {
            if (OnSetDirty != null)
            {
                OnSetDirty(dirty);
            } // if
        }
    }
}
