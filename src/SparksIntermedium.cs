/// <summary>
/// Result holder of a ServiceGameSparks request that returns no data; callers poll state until it
/// leaves RequestState.unknown.
/// </summary>
public class SparksIntermedium
{
    public RequestState state = RequestState.unknown;
}
