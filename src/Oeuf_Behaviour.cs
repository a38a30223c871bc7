/*
 * Tracks a falling egg, reporting its destruction or validation to any subscribers and switching
 * it to a clean look when it touches a cleaner. Start caches the child light, the mesh renderer
 * and a child FX_Manager, counts the egg in a static total and plays sound 4. The collision and
 * trigger handlers use fxManager, so they rely on Start having run. Touching a "Ground" collider
 * raises OnEggDestruction, while entering a "DropEggs" trigger raises OnEggValidation; both then
 * destroy the egg.
 */
using UnityEngine;

public class Oeuf_Behaviour : MonoBehaviour
{
 
    /// <summary>
    /// Shared by every egg instance, and raised by one in each Start.
    /// </summary>
    public static int nbEggOnScene = 0;

    /// <summary>
    /// The Cleaner branch reads states[1], so this array needs at least two entries.
    /// </summary>
    public Material[] states;
    public Light feedBackActif_light;
    public MeshRenderer feedBackActif_material;
    FX_Manager fxManager;
    public bool isClean = false;
    public delegate void OeufCollision(GameObject oeuf);
    public static event OeufCollision OnEggDestruction;
    public static event OeufCollision OnEggValidation;

    void Start()
    {
        feedBackActif_light = GetComponentInChildren<Light>();
        feedBackActif_material = gameObject.GetComponent<MeshRenderer>();
        fxManager = GetComponentInChildren<FX_Manager>();
        nbEggOnScene++;
        fxManager.PlaySound(4);
    }
     private void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Ground"))
        {
            // A static event with no subscribers is null, so the Invoke is skipped.
            if (OnEggDestruction != null)
            {
                OnEggDestruction.Invoke(this.gameObject);
            }
            Debug.Log("Oeuf Detruit");
            Destroy(this.gameObject);

        }

    }
    private void OnTriggerEnter(Collider other)
    {
    
        if (other.gameObject.CompareTag("DropEggs"))
        {
            if (OnEggValidation != null)
            {
                OnEggValidation.Invoke(this.gameObject);
            }
            Debug.Log("Oeuf Valide");
            // A cleaned egg plays sound 0 on validation, and an uncleaned one plays sound 2.
            if (isClean)
            {
                fxManager.PlaySound(0);
            }
            else
            {
                fxManager.PlaySound(2);
            }
            Destroy(this.gameObject);
        }
        
        if (other.gameObject.CompareTag("Cleaner"))
        {
            feedBackActif_light.color = Color.white;
            // Replaces the whole materials array with the single clean material.
            feedBackActif_material.materials = new Material[] { states[1] };
            isClean = true;
            fxManager.PlaySound(3);
            Debug.Log("Oeuf Propre");

        }
    }

   
}
