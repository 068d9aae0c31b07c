/*
 * Passes the camera's rendered image through a material built from the assigned shader before
 * display.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ApplyImageEffect: MonoBehaviour {
    [SerializeField]
    private Shader shader;

    private Material material;

	void Awake()
		{
		// Built once in Awake so that every frame's Blit reuses the same material.
		material = new Material(shader);
		}

    void OnRenderImage(RenderTexture src, RenderTexture dst)
		{
		Graphics.Blit(src, dst, material);
		}
}
