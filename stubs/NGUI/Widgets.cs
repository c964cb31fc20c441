// Stand-in for NGUI's widgets: UIRect, UIWidget, UISprite, UILabel, UITexture, UIPanel, UIGrid, UIScrollView,
// UIInput. Nothing is drawn: they keep what the scripts set (text, sprite, size, depth, colour, alpha) in
// serialised fields, so an instantiated view keeps them, and the example prints them.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	/// <summary>One side's anchor: the target it follows, where on it (relative) and an offset in pixels.</summary>
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public AnchorPoint(float relative)
		{
			this.relative = relative;
		}
	}

	AnchorPoint mLeft = new AnchorPoint(0), mRight = new AnchorPoint(1), mBottom = new AnchorPoint(0), mTop = new AnchorPoint(1);
	public AnchorPoint leftAnchor { get { return mLeft; } }
	public AnchorPoint rightAnchor { get { return mRight; } }

	public abstract float alpha { get; set; }

	/// <summary>Anchors all four sides to the target's edges.</summary>
	public void SetAnchor(Transform t)
	{
		foreach (AnchorPoint a in new[] { mLeft, mRight, mBottom, mTop })
		{
			a.target = t;
			a.absolute = 0;
		}
		mLeft.relative = mBottom.relative = 0;
		mRight.relative = mTop.relative = 1;
	}
}

public class UIWidget : UIRect
{
	public Color color = Color.white;
	public int width = 100, height = 100, depth;

	public override float alpha
	{
		get { return color.a; }
		set { color.a = Mathf.Clamp01(value); }
	}

	public void SetDimensions(int w, int h)
	{
		width = w;
		height = h;
	}

	public virtual void MakePixelPerfect() {}
}

public class UISprite : UIWidget
{
	public string spriteName;

	[SerializeField] float mFillAmount = 1;
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = Mathf.Clamp01(value); }
	}

	/// <summary>There is no atlas here: any named sprite counts as present.</summary>
	public bool isValid { get { return !string.IsNullOrEmpty(spriteName); } }
}

public class UITexture : UIWidget
{
	public Texture mainTexture;

	public override void MakePixelPerfect()
	{
		if (mainTexture != null)
		{
			SetDimensions(mainTexture.width, mainTexture.height);
		}
	}
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	public string text
	{
		get { return mText; }
		set { mText = value ?? ""; }
	}

	/// <summary>Prepares the text settings for measuring; nothing is measured here.</summary>
	public void UpdateNGUIText() {}
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1;
	public int depth;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = Mathf.Clamp01(value); }
	}
}

public class UIGrid : MonoBehaviour {}

public class UIScrollView : MonoBehaviour
{
	/// <summary>Scrolls back to the start; with nothing laid out there is no offset to undo.</summary>
	public void ResetPosition() {}
	/// <summary>Marks the content bounds for recalculation; no bounds are kept here.</summary>
	public void InvalidateBounds() {}
}

/// <summary>A text field: setting value (the player's typing) passes each character through onValidate and shows the result on the label (its own text while empty).</summary>
public class UIInput : MonoBehaviour
{
	public delegate char OnValidate(string text, int charIndex, char addedChar);
	public OnValidate onValidate;
	public UILabel label;
	[SerializeField] string mValue = "";
	string mDefaultText;

	public string value
	{
		get { return mValue; }
		set
		{
			string v = "";
			foreach (char c in value ?? "")
			{
				char k = onValidate == null ? c : onValidate(v, v.Length, c);
				if (k != '\0')
				{
					v += k;
				}
			}
			mValue = v;
			if (label != null)
			{
				if (mDefaultText == null)
				{
					mDefaultText = label.text;
				}
				label.text = v.Length == 0 ? mDefaultText : v;
			}
		}
	}
}
