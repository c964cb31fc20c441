using UnityEngine;

public class ZToDepth : MonoBehaviour
{
	public const int LAYER_DEPTH = 110;

	private int sortingOrderOffset;

	public void SetDepth(int order)
	{
		SpriteRenderer[] componentsInChildren = base.GetComponentsInChildren<SpriteRenderer>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			SpriteRenderer spriteRenderer = componentsInChildren[i];
			// Only the change from the last offset is applied, so calls do not stack and each
			// sprite keeps its spacing relative to the others.
			spriteRenderer.sortingOrder += order - this.sortingOrderOffset;
		}
		this.sortingOrderOffset = order;
	}

	private void Awake()
	{
		this.sortingOrderOffset = 0;
	}
}
