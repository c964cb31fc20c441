/*
 * Runs the intro screen. All widgets start invisible, and taps are ignored until Ready is called.
 * A tap or the back key then fades out the grouped tweens. OnTweenOut records that the intro was
 * shown and moves to the next screen.
 */
using UnityEngine;

public class Intro : MonoBehaviour
{
    public UITexture oTexture;
    public UITexture oTexture2;
    public UILabel oLabel1;
    public UILabel oLabel2;
    public UISprite oContinue;

    bool ready;

    // Use this for initialization
    void Awake()
    {
        ready = false;
        
        oTexture.alpha = 0.0f;
        oTexture2.alpha = 0.0f;
        oLabel1.alpha = 0.0f;
        oLabel2.alpha = 0.0f;

        oContinue.enabled = false;

        // The back key acts like a tap until this object is destroyed.
        InputManager.backPressedEvent += OnClick;
    }

    public void Ready()
    {
        ready = true;
        oContinue.enabled = true;
    }
    
    public void OnTweenOut()
    {
        GameState.GetInstance().introShown = true;
        
        UIController.GetInstance().MoveForward(string.Empty);
    }

    void OnClick()
    {
        if (ready)
        {
            // Clearing ready makes any later taps do nothing, so the fade-out starts only once.
            ready = false;

            oContinue.enabled = false;
            oTexture.enabled = false;

            TriggerFadeOut(oTexture2);
            TriggerFadeOut(oLabel1);
            TriggerFadeOut(oLabel2);
        }
    }

    public void FadeOut()
    {
        TweenAlpha tween = GetComponent<TweenAlpha>();
        tween.PlayForward();
    }

    /// <summary>
    /// Plays only the alpha tweens in group 1, leaving the widget's other tweens untouched.
    /// </summary>
    void TriggerFadeOut(UIWidget target)
    {
        TweenAlpha[] fadeOutAlphaTweeners = target.GetComponents<TweenAlpha>();
        foreach (TweenAlpha tween in fadeOutAlphaTweeners)
        {
            if (tween.tweenGroup == 1)
            {
                tween.PlayForward();
            }
        }
    }

    void OnDestroy()
    {
        InputManager.backPressedEvent -= OnClick;
    }
}
