/*
 * Plays one-shot sounds, each on a fresh copy of a prefab that carries an AudioSource, which is
 * removed after three seconds whatever the clip's length.
 */
using UnityEngine;

public class FX_Manager : MonoBehaviour
{
    public GameObject prefab_FX_Player;
    public AudioClip[] clips;

    //Sounds effects
    public void PlaySound(int clipIndex)
    {
        GameObject FXGameObject = Instantiate(prefab_FX_Player);
        AudioSource FXSource = FXGameObject.GetComponent<AudioSource>();
        FXSource.clip = clips[clipIndex];
        FXSource.Play();

        Destroy(FXGameObject, 3f);
    }
}
