/// <summary>
/// Character's base states; the animator's state names are their names.
/// </summary>
public enum AnimationState
{
    Stand,
    Sit,
    Max
}
