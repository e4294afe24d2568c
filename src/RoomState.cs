/// <summary>
/// What the room is busy with; ServiceShareData.roomState holds it, and room taps only act in
/// nothing, the state a new run starts in.
/// </summary>
public enum RoomState
{
    nothing,
    tutorial,
    decor,
    dog,
    achievements,
    storage,
    character,
    charCustomizeTutor,
    dialogues,
    cutscene,
    longtap
}
