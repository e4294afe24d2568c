/// <summary>
/// State of a server request held by SparksIntermedium and ServiceGameSparks.ShareData. unknown is
/// the default while the answer is pending; error means the account has no server save.
/// </summary>
public enum RequestState
{
    unknown,
    complite,
    incomplite,
    error
}
