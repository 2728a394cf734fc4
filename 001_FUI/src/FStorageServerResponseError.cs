using Newtonsoft.Json;

/// <summary>
/// The server response recieved when a HTTP error occurs
/// </summary>
public class FStorageServerResponseError {
    public int Status { get; set; }
    public string Message { get; set; }
}
