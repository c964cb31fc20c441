/*
 * Raises the sorting order of every child SpriteRenderer, inactive ones included, by a chosen
 * depth.
 */
using UnityEngine;

public class ZToDepth : MonoBehaviour
{
	public const int LAYER_DEPTH = 110;

	private int sortingOrderOffset;

	public void SetDepth(int order)
	{
		SpriteRenderer[] spriteRenderers = base.GetComponentsInChildren<SpriteRenderer>(true);
		for (int i = 0; i < spriteRenderers.Length; i++)
		{
			// Adds only the change since the last call, so SetDepth(5) then SetDepth(3) adds 5,
			// then -2.
			spriteRenderers[i].sortingOrder += order - this.sortingOrderOffset;
		}
		this.sortingOrderOffset = order;
	}

	private void Awake()
	{
		this.sortingOrderOffset = 0;
	}
}
