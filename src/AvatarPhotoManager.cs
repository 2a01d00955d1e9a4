using UnityEngine;

public class AvatarPhotoManager : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// This method has no body, so any id leaves all state unchanged.
    /// </summary>
    public void CreateAvatarPhoto(string id)
    {

    }
}
