/// <summary>
/// Serializable data holder pairing a password with a course ID.
/// </summary>
[System.Serializable]
public class PasswordUpdateRequest
{
    public string password;
    public string courseId;
}
