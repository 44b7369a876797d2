/// <summary>
/// Request states: none, requesting, success or failure, with None as 0.
/// </summary>
public enum RequestState : int
{
    None,
    Requesting,
    Success,
    Failure
}
