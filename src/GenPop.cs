/*
 * Shows a generic modal popup with a title, a message, an optional image and one or two buttons.
 * While it exists the game is paused by setting timeScale to 0, which is restored to 1 when it is
 * destroyed. The back key is routed to the popup. SetPopup fills the content; a button press plays
 * a sound, unloads the popup through UIController, then fires the callback once.
 */
using UnityEngine;

public class GenPop : MonoBehaviour
{
    public delegate void GenPopCallback(bool value);

    public enum Type
    {
        GREEN,
        RED
    }
    
    public UISprite oYes;
    public UISprite oNo;
    public UILabel oMessage;
    public UILabel oMessageForImage;
    public UILabel oTitle;
    public UITexture oImage;

    GenPopCallback Callback;
    int _numButtons;

    // Use this for initialization
    void Awake()
    {
        Time.timeScale = 0.0f;
        // The back key answers the popup until it is destroyed.
        InputManager.backPressedEvent += ActionBack;
    }

    void OnDestroy()
    {
        Time.timeScale = 1.0f;
        InputManager.backPressedEvent -= ActionBack;
    }

    void Start()
    {
    }
    
    // Update is called once per frame
    void Update()
    {
    }

    public void SetPopup(string title, string message, string yes, string no, string sprite, Type type)
    {
        oTitle.text = Localization.Get(title);

        if (!string.IsNullOrEmpty(sprite))
        {
            // Images load from a resolution-specific folder; with an image, the message moves to
            // the label laid out beside it.
            string folder = "UI/Textures/" + Device.Resolution.ToUpper() + "/";
            Texture2D image = Resources.Load<Texture2D>(folder + sprite);
            
            oImage.enabled = true;
            oImage.mainTexture = image;
            {
                oMessage.enabled = false;
                oMessageForImage.enabled = true;
                oMessageForImage.text = Localization.Get(message);
            }
        }
        else
        {
            oImage.enabled = false;
            
            oMessage.enabled = true;
            oMessageForImage.enabled = false;
            oMessage.text = Localization.Get(message);
        }
        
        // A null button text hides that button; the count decides whether to center the remaining
        // one.
        _numButtons = 0;
        if (yes != null)
        {
            ButtonPopup buttonPopup = oYes.GetComponent<ButtonPopup>();
            buttonPopup.SetLabel(Localization.Get(yes));
            _numButtons++;
        }
        if (no != null)
        {
            ButtonPopup buttonPopup = oNo.GetComponent<ButtonPopup>();
            buttonPopup.SetLabel(Localization.Get(no));
            _numButtons++;
        }

        oYes.gameObject.SetActive(yes != null);
        oNo.gameObject.SetActive(no != null);

        // A lone button is centered with symmetric anchors: width 200 gives -100 to 100.
        if (_numButtons == 1)
        {
            if (yes != null)
            {
                oYes.leftAnchor.absolute = -(oYes.width / 2);
                oYes.rightAnchor.absolute = (oYes.width / 2);
            }
            else
            {
                oNo.leftAnchor.absolute = -(oNo.width / 2);
                oNo.rightAnchor.absolute = (oNo.width / 2);
            }
        }

        SoundManager.PlaySfxById(SoundManager.Sfx.POPUP_OPEN, 1f);
    }    

    public void SetCallback(GenPopCallback function)
    {
        Callback = function;
    }

    void ClearCallback()
    {
        Callback = null;
    }

    void ActionYes()
    {
        SoundManager.PlaySfxById(SoundManager.Sfx.POPUP_CLOSE, 1f);

        // The popup unloads before the callback runs; the callback is then cleared so it can't
        // fire twice.
        UIController.GetInstance().UnloadPopup();

        if (Callback != null)
        {
            Callback(true);
            ClearCallback();
        }
    }

    void ActionNo()
    {
        SoundManager.PlaySfxById(SoundManager.Sfx.POPUP_CLOSE, 1f);

        UIController.GetInstance().UnloadPopup();

        if (Callback != null)
        {
            Callback(false);
            ClearCallback();
        }
    }

    /// <summary>
    /// Back means "no" when that button is shown, otherwise "yes".
    /// </summary>
    void ActionBack()
    {
        if (oNo.gameObject.activeSelf)
        {
            ActionNo();
        }
        else
        {
            ActionYes();
        }
    }
}
