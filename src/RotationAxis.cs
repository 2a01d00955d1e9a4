/// <summary>
/// The axis a volume is turned about.
/// </summary>
public enum RotationAxis
{
    X,
    Y,
    Z
}
