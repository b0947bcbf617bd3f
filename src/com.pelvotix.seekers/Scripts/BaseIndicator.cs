/*
 * Holds an on/off state and passes it down to child indicators, and subclasses show it by
 * overriding SetStateOn and SetStateOff. Nothing is set up until the first SetState call, which
 * initializes and snaps to the given state. Later calls act only when the state really changes.
 * Inverted swaps which handler runs. Re-enabling rebuilds and snaps to the stored state.
 */
using UnityEngine;

public class BaseIndicator : MonoBehaviour
{
    private bool _state;
    private bool _initialized;
    public BaseIndicator[] childIndicators;
    public bool latching;
    public bool inverted;

    protected virtual void Initialize()
    {
    }
    
    protected virtual void Reinitialize()
    {
        Initialize();
    }

    protected virtual void Deinitialize()
    {
    }

    private void OnEnable()
    {
        // Before the first SetState there is no stored state to restore.
        if (!_initialized) return;
        Reinitialize();
        OnStateChanged(true);
    }

    private void OnDisable()
    {
        if (_initialized)
        {
            Deinitialize();
        }
    }
    
    private void OnDestroy()
    {
        if (_initialized)
        {
            Deinitialize();
        }
        _initialized = false;
    }
    
    public void SetState(bool inState, bool skip = false)
    {
        if (!_initialized)
        {
            // The first call always snaps without animation, whatever skip was passed.
            Initialize();
            _initialized = true;
            _state = inState;
            OnStateChanged(skip: true);
        }
        else
        {
            // A latching indicator drops off requests, so once on it stays on.
            if (!inState && latching)
            {
                return;
            }
            // A repeated value does nothing, so children are not re-triggered.
            if (inState == _state)
            {
                return;
            }
            _state = inState;
            OnStateChanged(skip);
        }
    }
    
    void OnStateChanged(bool skip = false)
    {
        if (_state)
        {
            if (inverted)
            {
                SetStateOff(skip);
            }
            else
            {
                SetStateOn(skip);
            }
        }
        else
        {
            if (inverted)
            {
                SetStateOn(skip);
            }
            else
            {
                SetStateOff(skip);
            }
        }
    }
    
    protected virtual void SetStateOn(bool skip = false)
    {
        SetChildrenState(true, skip);
    }

    protected virtual void SetStateOff(bool skip = false)
    {
        SetChildrenState(false, skip);
    }

    protected virtual void SetChildrenState(bool state, bool skip = false)
    {
        foreach(BaseIndicator child in childIndicators)
        {
            child.SetState(state, skip);
        }
    }
}
