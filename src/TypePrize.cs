/// <summary>
/// Which reward preview comes next: a duplicate's or another's.
/// </summary>
public enum TypePrize
{
    dublicate,
    other
}
