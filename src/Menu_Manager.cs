using UnityEngine;
using UnityEngine.SceneManagement;

public class Menu_Manager : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if (Input.anyKeyDown)
        {
            // Build index 1 loads on the frame any key goes down.
            SceneManager.LoadSceneAsync(1);
            enabled = false;
        }
    }
}
