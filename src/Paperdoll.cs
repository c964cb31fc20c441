/*
 * Dresses a layered sprite character through named sockets. GetSocket maps 25 socket names to
 * SpriteRenderer fields, and SetSocketSprite and ClearSocketSprite go through it to show or hide a
 * sprite. Awake records the sprites that the bow, top-back, bottom and pant renderers start with.
 * CheckDecency puts those sprites back into empty slots after clothing changes. Ears, whiskers and
 * the real tail are outside the socket names and are toggled on their own, and SetTan tints the
 * renderers listed in bodyParts.
 */
using UnityEngine;

public class Paperdoll : MonoBehaviour {

	/// <summary>
	/// Matches the number of names GetSocket recognizes and the number of renderers ClearAllSockets
	/// clears.
	/// </summary>
	public const int SOCKET_COUNT = 25;

	public enum FacingDirection {
		LEFT,
		RIGHT
	}

	public FacingDirection DefaultFacing;

	public Transform body;
	public Transform torso;
	public Transform head;

	public SpriteRenderer top;
	public SpriteRenderer bottom;
	public SpriteRenderer topback;
	public SpriteRenderer bow;
	public SpriteRenderer leftsleeve;
	public SpriteRenderer rightsleeve;
	public SpriteRenderer glasses;
	public SpriteRenderer leftglove;
	public SpriteRenderer rightglove;
	public SpriteRenderer leftprop;
	public SpriteRenderer rightprop;
	public SpriteRenderer back;
	public SpriteRenderer hairback;
	public SpriteRenderer hairfront;
	public SpriteRenderer necklackeback;
	public SpriteRenderer necklacefront;
	public SpriteRenderer headband;
	public SpriteRenderer hatfront;
	public SpriteRenderer hatback;
	public SpriteRenderer leftpant;
	public SpriteRenderer rightpant;
	public SpriteRenderer leftshoe;
	public SpriteRenderer rightshoe;
	public SpriteRenderer tail;
	public SpriteRenderer makeup;
	public SpriteRenderer ears;
	public SpriteRenderer whiskers;
	/// <summary>
	/// Not a socket. Only SetTail enables or disables it, while the socketTail name resolves to
	/// tail.
	/// </summary>
	public SpriteRenderer realtail;

	/// <summary>
	/// The renderers tinted by SetTan. It must be assigned before SetTan is called.
	/// </summary>
	public SpriteRenderer[] bodyParts;


	/// <summary>
	/// Filled in Awake from the renderers' starting sprites and put back by CheckDecency.
	/// </summary>
	private Sprite	UnderBow;
	private Sprite	UnderwearTop;
	private Sprite	UnderwearBottom;
	private Sprite	UnderwearLeftLeg;
	private Sprite	UnderwearRightLeg;


	void Awake()
	{
		// Captures whatever sprites are assigned when Awake runs. The default sprites on these
		// renderers therefore become the fallback clothing.
		if (bow != null)
		{
			UnderBow = bow.sprite;
		}

		if (topback != null)
		{
			UnderwearTop = topback.sprite;
		}

		if (bottom != null)
		{
			UnderwearBottom = bottom.sprite;
		}

		if (leftpant != null)
		{
			UnderwearLeftLeg = leftpant.sprite;
		}

		if (rightpant != null)
		{
			UnderwearRightLeg = rightpant.sprite;
		}
	}

	void Start()
	{
		Animator animator = GetComponent<Animator>();
		if (animator != null)
		{
			// Each instance gets its own animator speed between 0.9 and 1.1, so identical dolls
			// don't animate in step.
			animator.speed = Random.Range (0.9f, 1.1f);
		}
	}

	void Update()
	{
	}

	// flip the entire thing xscale regardless of parent xscale
	public void Flip()
	{
		// Negating local x twice restores the original scale, so each call toggles the facing.
		FlipScale(body.transform);
		FlipScale(head.transform);
	}

	void FlipScale(Transform t)
	{
		Vector3 s = t.localScale;
		s.x = -s.x;
		t.localScale = s;
	}

	public SpriteRenderer GetSocket(string name)
	{
		// Names are matched exactly. An unknown name returns null, which the set and clear methods
		// log as an error.
		if (name == "socketBodyTop")
		{
			return top;
		} else if (name == "socketBodyTopBack")
		{
			return topback;
		} else if (name == "socketBodyBottom")
		{
			return bottom;
		} else if (name == "socketBow")
		{
			return bow;
		} else if (name == "socketLeftArm")
		{
			return leftsleeve;
		} else if (name == "socketRightArm")
		{
			return rightsleeve;
		} else if (name == "socketGlasses")
		{
			return glasses;
		} else if (name == "socketLeftHand")
		{
			return leftglove;
		} else if (name == "socketRightHand")
		{
			return rightglove;
		} else if (name == "socketLeftProp")
		{
			return leftprop;
		} else if (name == "socketRightProp")
		{
			return rightprop;
		} else if (name == "socketBack")
		{
			return back;
		} else if (name == "socketHairBack")
		{
			return hairback;
		} else if (name == "socketHairFront")
		{
			return hairfront;
		} else if (name == "socketNecklaceBack")
		{
			return necklackeback;
		} else if (name == "socketNecklace")
		{
			return necklacefront;
		} else if (name == "socketHeadband")
		{
			return headband;
		} else if (name == "socketHatFront")
		{
			return hatfront;
		} else if (name == "socketHatBack")
		{
			return hatback;
		} else if (name == "socketLeftLeg")
		{
			return leftpant;
		} else if (name == "socketRightLeg")
		{
			return rightpant;
		} else if (name == "socketLeftShoe")
		{
			return leftshoe;
		} else if (name == "socketRightShoe")
		{
			return rightshoe;
		} else if (name == "socketTail")
		{
			return tail;
		} else if (name == "socketMakeup")
		{
			return makeup;
		}

		return null;
	}

	public void SetTail(bool on)
	{
		if (realtail != null)
		{
			realtail.enabled = on;
		}
	}

	public void SetEars(bool on)
	{
		if (ears != null)
		{
			ears.enabled = on;
		}
	}

	public void SetWhiskers(bool on)
	{
		if (whiskers != null)
		{
			whiskers.enabled = on;
		}
	}

	public void SetTan(Color tan)
	{
		for (int i=0; i<bodyParts.Length; i++)
		{
			bodyParts[i].color = tan;
		}
	}

	public void SetSocketSprite(string name, Sprite sprite)
	{

		SpriteRenderer sr = GetSocket (name);
		if (sr != null)
		{
			sr.sprite = sprite;
			// Also enables the renderer, because ClearSocketSprite disables it.
			sr.enabled = true;
		}
		else
		{
			Debug.LogError("PaperDoll::SetSocketSprite: unable to find socket for name "+name);
		}
	}

	public void ClearSocketSprite(string name)
	{
		SpriteRenderer sr = GetSocket (name);
		if (sr != null)
		{
			// Takes a snapshot of UnderBow and logs an error if UnderBow was set before the clear
			// but is null after it.
			Sprite oldBow = UnderBow;
			sr.sprite = null;
			sr.enabled = false;
			if (oldBow != null && UnderBow == null)
			{
				Debug.LogError("WTF!");
			}
		}
		else
		{
			Debug.LogError("PaperDoll::SetSocketSprite: unable to find socket for name "+name);
		}
	}

	public void ClearAllSockets()
	{
		// Only nulls sprites and leaves the renderers enabled. Every socket field must be
		// assigned, or this throws.
		top.sprite = null;
		topback.sprite = null;
		bottom.sprite = null;
		bow.sprite = null;
		leftsleeve.sprite = null;
		rightsleeve.sprite = null;
		glasses.sprite = null;
		leftglove.sprite = null;
		rightglove.sprite = null;
		leftprop.sprite = null;
		rightprop.sprite = null;
		back.sprite = null;
		hairback.sprite = null;
		hairfront.sprite = null;
		necklackeback.sprite = null;
		necklacefront.sprite = null;
		headband.sprite = null;
		hatfront.sprite = null;
		hatback.sprite = null;
		leftpant.sprite = null;
		rightpant.sprite = null;
		leftshoe.sprite = null;
		rightshoe.sprite = null;
		tail.sprite = null;
		makeup.sprite = null;
	}

	public void CheckDecency()
	{
		// Top underwear is used only when both the top and top-back slots are empty, and it goes
		// into top-back.
		if (top.sprite == null && topback.sprite == null)
		{
			topback.sprite = UnderwearTop;
		}
		
		if (bottom.sprite == null)
		{
			// An empty bottom also resets both legs, replacing any pants sprites with the
			// underwear legs.
			bottom.sprite = UnderwearBottom;
			leftpant.sprite = UnderwearLeftLeg;
			rightpant.sprite = UnderwearRightLeg;
		}
		
		// These assignments only set sprites and don't enable renderers, so a slot hidden by
		// ClearSocketSprite stays hidden.
		if (bow.sprite == null)
		{
			bow.sprite = UnderBow;
		}
	}
}
