namespace Haulier.Services;

public enum ProcessType
{
    Download,
    Upload
}
