using System.ServiceModel;

namespace Connectivity.Explorer.Document
{
    /// <summary>
    /// The host's service that the preview reports its saves to: the host may redirect or cancel a
    /// save when it starts, and learns how it ended.
    /// </summary>
    [ServiceContract]
    public interface IDwfWrapperSaveService
    {
        [OperationContract]
        DwfWrapperData BeginSaveDwfFile(string fileName, bool dirty);

        [OperationContract]
        void SaveDwfFileComplete(string fileName);

        [OperationContract]
        void SaveDwfFileFailed(string fileName, int reasonCode, bool dirty);
    }
}
