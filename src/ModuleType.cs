/// <summary>
/// The licensed modules a button can be gated by.
/// </summary>
public enum ModuleType
{
    MR,
    Class,
    Quiz,
    Minigame
}
