/*
 * Gives managers a state machine that steps from INVALID to PROCESSING to PENDING_COMPLETE to
 * COMPLETE through BeginInitialization, ReadyToComplete and CompleteInitialization, in that order.
 * A call out of order logs an error but still moves to the new state. ValidateDependency lets a
 * manager require that others are complete first.
 */
using UnityEngine;

public class BaseManager : MonoBehaviour
{
    private enum State
    {
        INVALID           = 0,
        PROCESSING        = 1,
        PENDING_COMPLETE  = 2,
        COMPLETE          = 3,
    };

    private State _state;

    public static string StateId = "a8ff18cf";

    public bool IsProcessing()
    {
        // INVALID also counts, so a manager that has not begun reports true.
        return (_state == State.INVALID) || (_state == State.PROCESSING);
    }

    public bool IsPendingComplete()
    {
        return (_state == State.PENDING_COMPLETE);
    }

    public bool IsComplete()
    {
        return (_state == State.COMPLETE);
    }

    public virtual void BeginInitialization()
    {
        if (_state != State.INVALID)
        {
            Debug.LogError("Malformed BaseManager: should only transition to PROCESSING from INVALID, not " + _state.ToString());
        }

        _state = State.PROCESSING;
    }

    public void ReadyToComplete()
    {
        if (_state != State.PROCESSING)
        {
            Debug.LogError("Malformed BaseManager: should only transition to PENDING_COMPLETE from PROCESSING, not " + _state.ToString());
        }

        _state = State.PENDING_COMPLETE;
    }

    public virtual void CompleteInitialization()
    {
        if (_state != State.PENDING_COMPLETE)
        {
            Debug.LogError("Malformed BaseManager: should only transition to COMPLETE from PENDING_COMPLETE, not " + _state.ToString());
        }

        _state = State.COMPLETE;
    }

    public void ValidateDependency(BaseManager dependency)
    {
        if (dependency == null)
        {
            Debug.LogError("Failed dependency test: dependency is null!");
            // Debug.Break pauses the editor and has no effect in a player build.
            Debug.Break();
        }
        else if (!dependency.IsComplete())
        {
            Debug.LogError("Failed dependency test: dependency is incomplete!");
            Debug.Break();
        }
    }
};
