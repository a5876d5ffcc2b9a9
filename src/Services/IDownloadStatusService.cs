/*
 * Describes shared progress state for a running process: item counts, the current item's type and
 * id, an error message and the process kind.
 */
namespace Haulier.Services;

public interface IDownloadStatusService
{
    int DeliveryCount { get; set; }
    int CurrentDelivery { get; set; }
    int CurrentId { get; set; }
    string CurrentType { get; set; }
    string ErrorMessage { get; set; }
    ProcessType CurrentProcessType { get; set; }
    /// <summary>
    /// Every parameter has a default, so calling Reset() with no arguments sets zeros, empty
    /// strings and ProcessType.Download.
    /// </summary>
    void Reset(int deliveryCount = 0, int currentDelivery = 0, int currentId = 0, string currentType = "",
        string errorMessage = "", ProcessType processType = ProcessType.Download);

    void SetCurrent(string type, int id);
}
