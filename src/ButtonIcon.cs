/// <summary>
/// Copies the inspector icon names into the base button's sprite fields on Awake and lets callers
/// swap icons later, refreshing only after Awake has run.
/// </summary>
public class ButtonIcon : ButtonBase
{
    public string IconName;
    public string IconNamePress;
    public string FunctionName;

    private bool _isStarted;

    //==========================================================================
    protected override void Awake()
    {
        base.Awake();
        _functionName = FunctionName;
        // Keeps a rest sprite already set by OverrideIcon before Awake.
        if (_spriteName == null)
        {
            _spriteName = IconName;
        }
        _spriteNamePress = IconNamePress;
        _isStarted = true;
        Refresh();
    }

    //==========================================================================
    public void OverrideIcon(string rest, string pressed)
    {
        _spriteName = rest;
        _spriteNamePress = pressed;
        // Before Awake, Refresh is skipped because Awake refreshes itself.
        if (_isStarted)
        {
            Refresh();
        }
    }
}
