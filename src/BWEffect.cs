/*
 * Grayscale-blend image effect: a material built from a hidden shader receives intensity as
 * _bwBlend on each rendered frame, and an intensity of zero copies the frame unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
public class BWEffect : MonoBehaviour {
    public float intensity;

    private Material material;

    void Awake () {
        material = new Material(Shader.Find("Hidden/BWDiffuse"));
    }

    void OnDestroy () {
        // Frees the material that Awake created.
        DestroyImmediate(material);
    }

    // Called by camera to apply image effect
    void OnRenderImage (RenderTexture source, RenderTexture destination) {
        if (intensity == 0) {
            Graphics.Blit(source, destination);
            return;
        }

        material.SetFloat("_bwBlend", intensity);
        Graphics.Blit (source, destination, material);
    }
    
}
