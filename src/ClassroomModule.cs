/// <summary>
/// Names the kind of classroom module; its one value is VideosAndSlides.
/// </summary>
public enum ClassroomModule
{
    VideosAndSlides
}
