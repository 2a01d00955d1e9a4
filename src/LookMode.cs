/// <summary>
/// How LookAtController turns its object each frame.
/// </summary>
public enum LookMode
{
    None,
    FaceCamera,
    FaceTarget,
    Forward,
    Backward,
    UseLocalForward
}
