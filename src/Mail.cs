/*
 * Shows quest mail in stages. SetData picks a random stamp, loads the quest and its current step,
 * and slides the mailman in. When the mailman arrives his bubble appears, and the next click sends
 * him out and slides the letter in. Tapping the letter raises mailReadEvent, then shows the next
 * text if the same quest still has mail; otherwise it slides the letter out and unloads once that
 * tween ends.
 */
using UnityEngine;

public class Mail : MonoBehaviour
{
    public delegate void MailReadDelegate(string questID);
    /// <summary>
    /// Static, so every listener hears which quest's mail was tapped.
    /// </summary>
    public static MailReadDelegate mailReadEvent;
    
    public UILabel oMessage;
    public UILabel oPageCount;
    public UISprite oImage;
    public UITexture oStamp;
    public UITexture oMailman;
    public UIWidget oMailmanBubble;
    public UIWidget oFrame;
    public UIWidget oScrim;

    string[] _stampSprites = { "stamp01", "stamp02", "stamp03", "stamp04" };
    string _questID;
    Quest.QuestProgress _questProgress;
    Quest _quest;
    bool _isTransitioning;
    TweenPosition _tweenPosition;
    TweenPosition _tweenMailman;
    bool _transitionIn;
    bool _mailmanTransitionIn;
    bool _showingMailman;

    public void SetData(string questID)
    {
        _questID = questID;
        _tweenPosition = oFrame.gameObject.GetComponent<TweenPosition>();
        _tweenMailman = oMailman.gameObject.GetComponent<TweenPosition>();

        oFrame.gameObject.SetActive(false);

        string folder = "UI/Textures/" + Device.Resolution.ToUpper() + "/";
        // Each opening picks one of the four stamp textures at random.
        string spriteName = _stampSprites[Random.Range(0, _stampSprites.Length)];
        Texture2D image = Resources.Load<Texture2D>(folder + spriteName);
        oStamp.mainTexture = image;

        if (!string.IsNullOrEmpty(_questID))
        {
            _quest = QuestManager.GetInstance().GetQuest(_questID);
            // An unknown quest ID closes the mail right away.
            if (_quest == null)
            {
                Unload();
                return;
            }

            if (GameState.GetInstance().questProgress.ContainsKey(_questID))
            {
                _questProgress = GameState.GetInstance().questProgress[_questID];
            }
            else
            {
                // With no saved progress, a "notStarted" record is used so ShowText still runs.
                _questProgress = new Quest.QuestProgress();
                _questProgress.status = "notStarted";
            }

            Quest.QuestStep step = QuestManager.GetInstance().GetCurrentStep(_questID);
            string imageName = step.character;

            if (!string.IsNullOrEmpty(imageName))
            {
                oImage.enabled = true;
                oImage.spriteName = imageName;
            }
            else
            {
                oImage.enabled = false;
            }
        }

        SoundManager.PlaySfxById(SoundManager.Sfx.POPUP_OPEN, 1f);

        TweenMailmanIn();
        // The text is set while the letter frame is still inactive, so it is ready when the letter
        // slides in.
        ShowText();
    }

    void Update()
    {
        if (_showingMailman)
        {
            // Any click while the bubble is up dismisses the mailman and brings the letter in.
            if (Input.GetMouseButtonDown(0))
            {
                _showingMailman = false;
                TweenMailmanOut();
            }
        }
    }

    public void OnTap()
    {
        if (mailReadEvent != null)
        {
            mailReadEvent(_questID);
        }

        string mailAvailable = QuestManager.GetInstance().MailAvailable();
        // More mail for the same quest refreshes the text in place instead of closing.
        if (mailAvailable == _questID)
        {
            ShowText();
        }
        else
        {
            TweenMailOut();
        }
    }    

    public void ShowText()
    {
        if (_isTransitioning)
        {
            return;
        }

        if (_questProgress != null)
        {
            Quest.QuestStep step = QuestManager.GetInstance().GetCurrentStep(_questID);

            oMessage.text = Localization.Get(step.value);
            
            TweenAlpha tweenAlpha = oMessage.GetComponent<TweenAlpha>();
            tweenAlpha.ResetToBeginning();
            tweenAlpha.PlayForward();
            
            oPageCount.gameObject.SetActive(false);
        }
    }

    void TweenMailmanIn()
    {
        _mailmanTransitionIn = true;
        oMailmanBubble.gameObject.SetActive(false);
        _tweenMailman.PlayForward();
    }

    void TweenMailmanOut()
    {
        _mailmanTransitionIn = false;
        oMailmanBubble.gameObject.SetActive(false);
        _tweenMailman.PlayReverse();

        oFrame.gameObject.SetActive(true);
        TweenMailIn();
    }

    /// <summary>
    /// Tween-finished handler; the bubble appears only after the forward slide, not after the
    /// return.
    /// </summary>
    public void OnTweenMailman()
    {
        if (_mailmanTransitionIn)
        {
            _showingMailman = true;
            oMailmanBubble.gameObject.SetActive(true);
        }
    }

    void TweenMailIn()
    {
        _transitionIn = true;
        
        Vector3 from = oFrame.transform.localPosition;
        // The letter starts at x = -822 and slides to its resting place.
        from.x = -822f;
        _tweenPosition.from = from;

        _tweenPosition.PlayForward();
    }

    void TweenMailOut()
    {
        _transitionIn = false;
        
        Vector3 from = oFrame.transform.localPosition;
        // Reversing toward x = 822 slides the letter off to that side.
        from.x = 822f;
        _tweenPosition.from = from;

        _tweenPosition.PlayReverse();
    }

    /// <summary>
    /// The close happens only when the outgoing tween finishes.
    /// </summary>
    public void OnTweenPosition()
    {
        if (!_transitionIn)
        {
            Unload();
        }
    }

    void Unload()
    {
        SoundManager.PlaySfxById(SoundManager.Sfx.POPUP_CLOSE, 1f);

        UIController.GetInstance().UnloadMail();
    }

    void ActionYes()
    {
        OnTap();
    }

    /// <summary>
    /// Back behaves exactly like tapping the letter.
    /// </summary>
    void ActionBack()
    {
        ActionYes();
    }
}
