/*
 * Holds observable progress for a download or upload run: the delivery count, the current
 * position, the current item's type and id, an error message and the process direction. Every
 * setter goes through Set, which stores the value and raises PropertyChanged so bound views
 * refresh. Reset replaces all six values at once, and SetCurrent changes only the current item.
 */
namespace Haulier.Services;

public enum ProcessType
{
    Download,
    Upload
}

public class DownloadStatusService : Interface.IDownloadStatusService, System.ComponentModel.INotifyPropertyChanged
{
    private int _deliveryCount, _currentDelivery, _currentId;
    private string _currentType = string.Empty, _errorMessage = string.Empty;
    private ProcessType _currentProcessType;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public int DeliveryCount { get => _deliveryCount; set => Set(ref _deliveryCount, value); }
    public int CurrentDelivery { get => _currentDelivery; set => Set(ref _currentDelivery, value); }
    public int CurrentId { get => _currentId; set => Set(ref _currentId, value); }
    public string CurrentType { get => _currentType; set => Set(ref _currentType, value); }
    public string ErrorMessage { get => _errorMessage; set => Set(ref _errorMessage, value); }
    public ProcessType CurrentProcessType { get => _currentProcessType; set => Set(ref _currentProcessType, value); }

    /// <summary>
    /// With no arguments it zeroes the counts, empties the strings and selects Download. Each of
    /// the six assignments raises its own change event.
    /// </summary>
    public void Reset(int deliveryCount = 0, int currentDelivery = 0, int currentId = 0, string currentType = "", string errorMessage = "", ProcessType processType = ProcessType.Download)
    {
        DeliveryCount = deliveryCount;
        CurrentDelivery = currentDelivery;
        CurrentId = currentId;
        CurrentType = currentType;
        ErrorMessage = errorMessage;
        CurrentProcessType = processType;
    }

    public void SetCurrent(string type, int id)
    {
        CurrentType = type;
        CurrentId = id;
    }

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setting CurrentId raises a change
    /// for "CurrentId". The event fires on every assignment, even when the value is the same.
    /// </summary>
    private void Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string name = "")
    {
        field = value;
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(name));
    }
}
