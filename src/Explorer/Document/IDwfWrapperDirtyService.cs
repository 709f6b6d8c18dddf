using System.ServiceModel;

namespace Connectivity.Explorer.Document
{
    /// <summary>
    /// The preview's service through which the host reads or sets the dirty flag and asks for a
    /// save.
    /// </summary>
    [ServiceContract]
    public interface IDwfWrapperDirtyService
    {
        [OperationContract]
        void Save(string fileName);

        [OperationContract]
        bool GetDirty();

        [OperationContract]
        void SetDirty(bool dirty);
    }
}
