using UnityEngine;

public class GetUserNameTest : MonoBehaviour
{


    // Use this for initialization
    void Start()
    {

    }


    // Update is called once per frame
    void Update()
    {
        // Logs the Steam persona name every frame while Steam is initialized.
        if (SteamManager.Initialized)
        {
            Debug.Log(Steamworks.SteamFriends.GetPersonaName());
        }
    }//end Update()
}//end class GetUserNameTest
