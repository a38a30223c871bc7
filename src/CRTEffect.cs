/*
 * Passes every rendered camera frame through the assigned material.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CRTEffect : MonoBehaviour {
    public Material material;

    void OnRenderImage (RenderTexture source, RenderTexture destination) {
        Graphics.Blit(source, destination, material);
    }
}
