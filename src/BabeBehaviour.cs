/// <summary>
/// The girlfriend in the room: a prop the player walks up to and talks with.
/// </summary>
public class BabeBehaviour : PropBehaviour
{
}
