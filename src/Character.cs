/*
 * Routes a click on a character to its dialogue bubble when one is attached and not hidden;
 * otherwise it fires the tickle animation trigger.
 */
using UnityEngine;

public class Character : MonoBehaviour
{
    DialogueBubble _dialogueBubble = null;

    public DialogueBubble dialogueBubble { get { return _dialogueBubble; } set { _dialogueBubble = value; } }

    void OnClick()
    {
        if (_dialogueBubble != null && _dialogueBubble.mode != DialogueBubble.Mode.HIDDEN)
        {
            _dialogueBubble.OnTap();
        }
        else
        {
            TriggerAnim("tickle");
        }
    }

    public void TriggerAnim(string animTrigger)
    {
        Animator animator = GetComponent<Animator>();
        animator.SetTrigger(animTrigger);
    }
}
