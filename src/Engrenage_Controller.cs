/*
 * Drives one gear. Unless it is hacked, the gear turns about its own forward axis, either under
 * arrow-key control or continuously in one direction. It also colours a child light and a child
 * mesh to show whether it is hacked, manual or automatic.
 */
using UnityEngine;

public class Engrenage_Controller : MonoBehaviour
{
    public float angle;
    /// <summary>
    /// Rotation mode: 0 follows the arrow keys, while 1 and -1 turn the gear on their own in
    /// opposite directions. Any other value logs an error every frame and leaves the gear still.
    /// </summary>
    public int isAutomatique;
    public bool isHacked = false;
    public bool isGrand = true;
    /// <summary>
    /// Feedback materials are indexed as hacked, manual and automatic, so at least three are
    /// needed.
    /// </summary>
    public Material[] states;

    public Light feedBackActif_light;
    public MeshRenderer feedBackActif_material;

    // Start is called before the first frame update
    void Start()
    {
        feedBackActif_light = GetComponentInChildren<Light>();
        // The state mesh belongs to the object holding the first child CapsuleCollider.
        feedBackActif_material = this.GetComponentInChildren<CapsuleCollider>().gameObject.GetComponent<MeshRenderer>();
        UpdateState();
    }

    void Update()
    {
        if (isHacked == false)
        {
            switch (isAutomatique)
            {
                case 0:
                    if (Input.GetKey(KeyCode.LeftArrow))
                    {
                        transform.RotateAround(transform.position, transform.forward, -angle * Time.deltaTime);
                    }
                    if (Input.GetKey(KeyCode.RightArrow))
                    {
                        transform.RotateAround(transform.position, transform.forward, angle * Time.deltaTime);
                    }
                    break;
                case 1:
                    transform.RotateAround(transform.position, transform.forward, angle * Time.deltaTime);
                    break;
                case -1:
                    transform.RotateAround(transform.position, transform.forward, -angle * Time.deltaTime);
                    break;
                default:
                    Debug.LogErrorFormat("La valeur attribuee a isAutomatique n'est pas valide. GameObject : {0}", this.gameObject.name);
                    break;
            }
        }
    }

    /// <summary>
    /// Feedback is refreshed only here and in Start, so this must be called again after isHacked or
    /// isAutomatique changes.
    /// </summary>
    public void UpdateState()
    {
        if (isHacked)
        {
            feedBackActif_light.color =  Color.red;
            feedBackActif_material.materials = new Material[] { states[0] };
        }
        else
        {
            if (isAutomatique == 0)
            {
                feedBackActif_light.color = Color.green;
                feedBackActif_material.materials = new Material[] { states[1] };
            }
            else
            {
                feedBackActif_light.color = Color.green;
                feedBackActif_material.materials = new Material[] { states[2] };
            }
        }
    }
}
