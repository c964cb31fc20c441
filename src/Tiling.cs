/*
 * Sets a mesh material's _TilingX and _TilingY shader values from the object's scale and its main
 * texture size. It recomputes only when the size or the scale changes.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]

public class Tiling : MonoBehaviour {

	/// <summary>
	/// Stays -1 until a texture is seen, and Update replaces it once one appears.
	/// </summary>
	private int previousWidth = -1;
	private int previousHeight = -1;
	
	private float previousScaleX;
	private float previousScaleY;

	private Material material;
	
	private void Start () {
		previousScaleX = transform.localScale.x;
		previousScaleY = transform.localScale.y;
		material = GetComponent<MeshRenderer>().material;
		if (material.mainTexture != null) {
			previousWidth = material.mainTexture.width;
			previousHeight = material.mainTexture.height;
			CalculateTilingFactor();
		}
	}
	
	private void Update () {
		int w = previousWidth;
		int h = previousHeight;

		// With no texture the last size is kept, so only a scale change triggers a recompute.
		if (material.mainTexture != null) {
			w = material.mainTexture.width;
			h = material.mainTexture.height;
		}

		if (w != previousWidth || 
		    transform.localScale.x != previousScaleX || 
		    h != previousHeight || 
		    transform.localScale.y != previousScaleY) {

			previousWidth = w;
			previousScaleX = transform.localScale.x;

			previousHeight = h;
			previousScaleY = transform.localScale.y;

			CalculateTilingFactor();
		}
	}
	
	private void CalculateTilingFactor() {
		CalculateSingleFactor(32, previousScaleX, previousWidth, "_TilingX");
		CalculateSingleFactor(32, previousScaleY, previousHeight, "_TilingY");
	}

	private void CalculateSingleFactor(float relativeppu, float scale, int size, string parameter) {
		float baseppu = relativeppu * Device.ResolutionFactor;
		// The factor is scale * 32 * ResolutionFactor / size. For example, scale 4,
		// ResolutionFactor 2 and width 256 give 4*64/256 = 1.
		material.SetFloat(parameter, scale * baseppu/size);
	}
}
