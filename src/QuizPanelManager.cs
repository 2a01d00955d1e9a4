/*
 * Sets up the room's quiz panels on start, showing the quiz list only to the Photon master client,
 * and switches the student panel per platform; on quit it removes this client's networked
 * character if it owns it and leaves the room.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections.Generic;

public class QuizPanelManager : MonoBehaviour
{
    public static QuizPanelManager instance;

    public GameObject quizListPanel;
    public GameObject teacherPanel;
    public GameObject studentPanel;
    public GameObject resultsPanel;
	
	List<string> IdList = new List<string>
	{
		"66913230d77fc1238cb0aa6b",
		"669132607a0772243cf08206",
		"668d28033369b0756b9c8dd6",
		"668d28d41847c40762af89f3",
	};
    private GameObject character;

    void Start()
    {
        Debug.LogError("PHOTON INSTANTIATE");
		// Each client's camera starts at a random spot within 1.5 units of the origin on the X and
		// Z axes.
		Camera.main.transform.position = new Vector3(Random.Range(-1.5f, 1.5f), 0, Random.Range(-1.5f, 1.5f));
		instance = this;

        if (PhotonNetwork.IsMasterClient)
            quizListPanel.SetActive(true);
        else
            quizListPanel.SetActive(false);
        teacherPanel.SetActive(false);
        studentPanel.SetActive(false);

    }

	public void ActivateStudentPanel(bool isActive)
	{
        resultsPanel.SetActive(false);

        // On Android the menu is only opened when isActive is true; the student panel itself is
        // not touched there.
        if(GlobalVariables.instance != null && GlobalVariables.instance.isAndroid)
		{
			if(isActive)
			{
				AndroidUIManager.instance.ToggleMenu(2);
			}
		}
		else
			studentPanel.SetActive(isActive);
	
	}

    private string GetRandomAvatarString()
    {
        // Rastgele bir isim seçme indeksi oluştur
        int randomIndex = Random.Range(0, IdList.Count);

        // Seçilen ismi döndür
        return IdList[randomIndex];
    }

    void OnApplicationQuit()
    {
        Debug.Log("Application quitting. Cleaning up Photon objects.");

        PhotonView photonView = character != null ? character.GetComponent<PhotonView>() : null;

        // Owner here means the master client or the client whose PhotonView it is.
        bool isOwner = (photonView != null) && (PhotonNetwork.IsMasterClient || (!PhotonNetwork.IsMasterClient && photonView.IsMine));

        if (character != null && PhotonNetwork.IsConnected && photonView != null && isOwner)
        {
            PhotonNetwork.Destroy(character);
            Debug.Log("Destroyed character on application quit.");
        }

        PhotonNetwork.LeaveRoom();
    }
}
