/// <summary>
/// What the unboxing scene is busy with; PresenterUnboxing.state holds it. Tapping, the first,
/// is the state a new run starts in, so a saved box goes on being tapped.
/// </summary>
public enum UnboxingState
{
    Tapping,
    Preview,
    Selection
}
