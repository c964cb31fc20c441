/*
 * Quest speech bubble that floats over a character and moves between a collapsed icon, an expanded
 * line of text and a hidden state. SetDialog binds it to a character, quest and room; taps then
 * expand the current step, continue the quest, switch to another quest or hide. Resizes run as
 * counted width and height tweens that end in the OnTweenComplete callback, and _isTransitioning
 * blocks taps until a fade or collapse ends.
 */
using UnityEngine;

public class DialogueBubble : MonoBehaviour
{
	public enum Mode
	{
		COLLAPSED,
		EXPANDED,
		HIDDEN
	};

	public UILabel		oMessageText;
	public UISprite 	oBubbleSprite;
	public UISprite 	oCollapsedIcon;

	// open / close the textbubble with this callback
	// yea i know that this name is a little dumb
	// its an open and close animation that first plays then calls
	// callback() - it adds alot of callbacks that you need to keep track of
	private delegate void TweenCompleteCallback();
	/// <summary>
	/// Both callers assign this before Resize, because Resize invokes it directly when no tween is
	/// needed.
	/// </summary>
	private TweenCompleteCallback OnTweenComplete;	
	
	private GameObject 	_bone;
	private Vector3 	_worldPosition;
	private string 		_questId;
	private string 		_characterId;
	private string 		_roomId;
	private Vector2 	_paddingSize;
	private Vector2 	_collapsedSize;
	private Vector2 	_expandedSize;
	/// <summary>
	/// Counts the tweens still running in the current resize; each started tween must be matched by
	/// one OnResized call.
	/// </summary>
	private int 		_activeTweens;
	private GameObject 	_character;

	private Mode _mode;

	public Mode mode
	{
		get { return _mode; }
	}

	private bool _isTransitioning;

	public delegate void DialogueTappedDelegate( string questID );
	public static DialogueTappedDelegate dialogueTappedEvent;

	public string characterId { get { return _characterId; } }
	public string roomId { get { return _roomId; } }
	
	private void Awake()
	{
		_mode = Mode.COLLAPSED;
		oMessageText.text = string.Empty;
		// The bubble sprite's size as authored serves as padding around the text, and the icon's
		// size as the collapsed size; the expanded height is computed for each line.
		_paddingSize = new Vector2( oBubbleSprite.width, oBubbleSprite.height );
		_collapsedSize = new Vector2( oCollapsedIcon.width, oCollapsedIcon.height );
		_expandedSize = new Vector2( oMessageText.width + _paddingSize.x, 0 );
	}
	
	private void LateUpdate()
	{
		// The position is the bone's world position saved in SetDialog, so the bubble follows the
		// camera but not later bone movement.
		transform.position = UIController.GetInstance().TransformGameCameraPositionToUICameraPosition(_worldPosition);
		// The flag also clears once the text is shown at full alpha.
		if( _isTransitioning && oMessageText.enabled && oMessageText.alpha == 1f )
		{
			_isTransitioning = false;
		}
	}
	
	public void SetDialog( GameObject character, string characterId, string questId, string room )
	{
		bool autoActivate = false;
		_questId = questId;
		_characterId = characterId;
		_character = character;
		_roomId = room;
		
		oMessageText.text = string.Empty;
		oBubbleSprite.width = (int)_collapsedSize.x;
		oBubbleSprite.height = (int)_collapsedSize.y;
		if( !string.IsNullOrEmpty( _questId ) )
		{
			Quest.QuestStep step = QuestManager.GetInstance().GetCurrentStep(_questId);
			if( step != null )
			{
				oCollapsedIcon.spriteName = step.icon;
				autoActivate = step.auto;

				SetMood( step.strMod );
			}
		}
		
		// The character needs a direct child named boneDialogueBubble; otherwise Transform.Find
		// returns null.
		Transform boneParent = character.transform.Find("boneDialogueBubble");
		_worldPosition = boneParent.position;
		_bone = boneParent.gameObject;
		_mode = Mode.COLLAPSED;
		_isTransitioning = false;
		
		oCollapsedIcon.enabled = true;
		oMessageText.enabled = false;
		oBubbleSprite.enabled = true;
		ActivityButtonController.GetInstance().RemoveAllActivityButtons();
		
		// Steps marked auto open at once through OnTap.
		if( autoActivate )
		{
			OnTap ();
		}
	}

	private void ShowLine( string key, string mood )
	{
		if( !_isTransitioning )
		{
			// The header is the character's localized name in colour and bold markup on a line of
			// its own, followed by the localized line.
			string name = "[c][b][ffbb11]" + Localization.Get( "STR_CHARACTER_" + _characterId.ToUpper() ) + "[-][/b][/c]\n";
			string text = name + Localization.Get( key );
			_isTransitioning = true;

			oCollapsedIcon.enabled = false;
			oMessageText.enabled = true;
			oBubbleSprite.enabled = true;

			SetMood( mood );

			oMessageText.text = text;
			// The text starts invisible and fades in only after the resize completes.
			oMessageText.alpha = 0;
			
			OnTweenComplete = OnTextResizeComplete;
			// The height is the label's height with the new text plus vertical padding; the width
			// stays the fixed expanded width.
			_expandedSize.y = oMessageText.height + _paddingSize.y;
			Resize( _expandedSize );				

			Camera.main.GetComponent<CameraController>().TargetLock(_bone, new Vector2(-2,0), 50 );

			// hide the message and appointment stamps
			ScreenHUD hud = UIController.GetInstance().GetHUD();
			if (hud != null)
			{
				// The HUD stamps for this character stay hidden while the line shows, and are
				// shown again on collapse or hide.
				hud.Hide( _characterId );
			}
		}
	}
	
	private void Resize( Vector2 newSize )
	{
		// For example, expanding from collapsed usually changes both sides, so two tweens run and
		// the callback fires on the second OnResized.
		_activeTweens = 0;
		
		if( newSize.y != oBubbleSprite.height )
		{
			TweenHeight tweenComp = oBubbleSprite.GetComponent<TweenHeight>();
			tweenComp.from = oBubbleSprite.height;
			tweenComp.to = (int)newSize.y;
			tweenComp.ResetToBeginning();
			tweenComp.PlayForward();
			_activeTweens++;
		}
		if( newSize.x != oBubbleSprite.width )
		{
			TweenWidth tweenComp = oBubbleSprite.GetComponent<TweenWidth>();
			tweenComp.from = oBubbleSprite.width;
			tweenComp.to = (int)newSize.x;
			tweenComp.ResetToBeginning();
			tweenComp.PlayForward();
			_activeTweens++;
		}
		
		// Nothing to tween. Finish immediately.
		if( _activeTweens == 0 )
		{
			OnTweenComplete();
		}
	}
	
	public void OnResized()
	{
		_activeTweens--;
		if( _activeTweens == 0 && OnTweenComplete != null )
		{
			OnTweenComplete();			
			OnTweenComplete = null;
		}
	}
	
	public void OnTextResizeComplete()
	{
		TweenAlpha comp = oMessageText.GetComponent<TweenAlpha>();
		comp.ResetToBeginning();
		comp.PlayForward();
		// _isTransitioning stays set until OnTextFadeComplete or LateUpdate clears it.
		_mode = Mode.EXPANDED;
	}
	public void OnTextFadeComplete()
	{
		_isTransitioning = false;
	}
	
	public void CollapseWithIcon( string spriteName )
	{
		if( !_isTransitioning )
		{
			_isTransitioning = true;
			oMessageText.enabled = false;
			oCollapsedIcon.enabled = true;
			oBubbleSprite.enabled = true;
			// The new icon is hidden now and fades in after the collapse finishes.
			oCollapsedIcon.alpha = 0;
			oCollapsedIcon.spriteName = spriteName;
			
			OnTweenComplete = OnCollapseComplete;
			Resize( _collapsedSize );
			
			// show the message and appointment stamps
			ScreenHUD hud = UIController.GetInstance().GetHUD();
			if (hud != null)
			{
				hud.Show( _characterId );
			}
		}
	}

	public void OnCollapseComplete()
	{
		TweenAlpha comp = oCollapsedIcon.GetComponent<TweenAlpha>();
		comp.ResetToBeginning();
		comp.PlayForward();
		
		_mode = Mode.COLLAPSED;
		// Taps are allowed again at once, while the icon is still fading in.
		_isTransitioning = false;
	}
	
	public void Hide()
	{
		_mode = Mode.HIDDEN;
		oMessageText.enabled = false;
		oBubbleSprite.enabled = false;
		oCollapsedIcon.enabled = false;

		// show the message and appointment stamps
		ScreenHUD hud = UIController.GetInstance().GetHUD();
		if (hud != null)
		{
			hud.Show( _characterId );
		}
	}
	
	public void OnTap()
	{
		// can't tap when transitioning between states
		if( _isTransitioning == false )
		{
			// A bubble with no quest or no current step has no line to show.
			Quest.QuestStep step = string.IsNullOrEmpty( _questId ) ? null : QuestManager.GetInstance().GetCurrentStep(_questId);
			// Any tap made outside a transition releases the camera lock, even when the bubble is
			// hidden.
			Camera.main.GetComponent<CameraController>().TargetUnlock();
			if( mode == Mode.COLLAPSED && step != null )
			{
				ShowLine( step.value, step.strMod );
			}
			else if( mode == Mode.EXPANDED )
			{
				if( dialogueTappedEvent != null)
				{
					dialogueTappedEvent(_questId);
				}
				// Which quest text the character has available in this room decides what happens
				// next: the same quest continues, another quest collapses to its icon, and none
				// hides the bubble.
				string questID = QuestManager.GetInstance().CharacterTextAvailable( _characterId, _roomId );
				if( questID == _questId )
				{
					// keep going in the same quest
					step = QuestManager.GetInstance().GetCurrentStep( _questId );	// every time we tap advance the step, we need to get the next step
					ShowLine( step.value, step.strMod );
				}
				else if( !string.IsNullOrEmpty( questID ) )
				{
					// affiliated quest is now available. Collapsed and switch 
					// the questId to the new one right after the collapse
					_questId = questID;
					step = QuestManager.GetInstance().GetCurrentStep( _questId );
					// If the new quest has no current step, the id still changes but the bubble
					// stays expanded.
					if( step != null )
					{
						CollapseWithIcon( step.icon );
					}
				}
				else
				{
					// no affiliated quest, close out bubble.
					Hide();
				}
			}
		}
	}

	/// <summary>
	/// The id of the changed quest is not used; the character's next quest is looked up instead.
	/// </summary>
	private void OnQuestStatusChanged( string questID, string newStatus, int curStep )
	{
		// Only a hidden bubble reacts; a visible one keeps its quest until it is tapped.
		if( mode == Mode.HIDDEN )
		{
			string questName = QuestManager.GetInstance().CharacterTextAvailable( _characterId, _roomId );
			if( !string.IsNullOrEmpty( questName ) )
			{
				// Reuses the stored character, so SetDialog must have run once before.
				SetDialog( _character, _characterId, questName, _roomId );
			}
			else
			{
				Hide();
			}
		}
	}

	private void OnEnable()
	{
		// The event is static, so the handler is removed on disable; a disabled bubble misses any
		// changes.
		QuestManager.questStatusChangeEvent += OnQuestStatusChanged;
	}

	private void OnDisable()
	{
		QuestManager.questStatusChangeEvent -= OnQuestStatusChanged;
	}


	private void SetMood( string mood )
	{
		// Unknown moods, including quest and null, keep the default sprite.
		string sprite = "hud_dialogue_bubble";
		switch( mood )
		{
		case "angry":
			sprite = "hud_dialogue_bubble_angry";
			break;
		// case "quest" default bubble
		case "thinking":
			sprite = "hud_dialogue_bubble_cloud";
			break;
		case "inlove":
			sprite = "hud_dialogue_bubble_love";
			break;
		case "lucky":
			sprite = "hud_dialogue_bubble_luck";
			break;
		case "sad":
			sprite = "hud_dialogue_bubble_sad";
			break;
		case "excited":
			sprite = "hud_dialogue_bubble_sparkle";
			break;
		case "happy":
			sprite = "hud_dialogue_bubble_sun";
			break;
		default:
			break;
		}
		// The bubble sprite must carry a ButtonDialog, which shows the same sprite whether pressed
		// or not.
		oBubbleSprite.GetComponent<ButtonDialog>().SetSprite( sprite );
	}

}
