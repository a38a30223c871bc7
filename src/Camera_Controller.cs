/*
 * Keeps the camera framing a set of targets. Their average position is the look-at point. The
 * camera turns toward that point and slides toward a spot with the same y and z, backed off along
 * x by a base distance plus how far the first target lies from the average.
 */
using System.Collections.Generic;
using UnityEngine;

public class Camera_Controller : MonoBehaviour
{
    public Transform spawnEgg;
    public List<Transform> targets ;
    private Camera mainCam;
    
    public float speed;
    public float speedRotation;
    public float distanceCameraInitiale;

    void Start()
    {
        mainCam = Camera.main;
        SetInitialTargets ();
        Vector3 CamPos = WhereToLookAt (targets);
        // Only y and z snap at start, so the camera keeps its scene x until LateUpdate moves it.
        mainCam.transform.position = new Vector3 (mainCam.transform.position.x,CamPos.y,CamPos.z);
    }

    void LateUpdate ()
    {
        Vector3 CamPos = WhereToLookAt (targets);
        float offsetPos = 0;
        transform.rotation =  Quaternion.RotateTowards(mainCam.transform.rotation, Quaternion.LookRotation( (CamPos-transform.position).normalized ), (speedRotation * Time.deltaTime));
        if (targets.Count > 1) {
            // The wider the targets spread, the further back the camera sits: targets at (0,0,0)
            // and (4,0,0) average to (2,0,0), so the offset is 2 and the goal x is
            // distanceCameraInitiale + 2.
            offsetPos = (targets [0].position - CamPos).magnitude;
        }

        transform.position = Vector3.MoveTowards(mainCam.transform.position, new Vector3(distanceCameraInitiale+offsetPos,CamPos.y,CamPos.z), speed * Time.deltaTime);

    }

    private Vector3 WhereToLookAt(List<Transform> targets){
        Vector3 positionAVoir = Vector3.zero;  
        // An empty list returns the origin, which avoids dividing by zero.
        if (targets.Count > 0) {
            foreach (var objet in targets) {
                positionAVoir += objet.position;
            }
            positionAVoir = positionAVoir / targets.Count;
        } 
        return positionAVoir;
    }

    void SetInitialTargets(){
        var engrenages = FindObjectsOfType <Engrenage_Controller>();
        foreach(var engrenage in engrenages){
            targets.Add (engrenage.transform);
        }
        targets.Add (GameObject.Find ("DropEggs").transform);
        targets.Add (GameObject.Find ("SpawnEggs").transform);
    }
}
