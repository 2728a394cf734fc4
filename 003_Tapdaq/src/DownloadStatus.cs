/// <summary>
/// State of an FDownloadRequest as reported by FDownloadRequest.Update().
/// </summary>
public enum DownloadStatus
{
    Pending,
    Success,
    SuccessFinishing,
    Error
}
