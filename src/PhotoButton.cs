using UnityEngine;

/// <summary>
/// Photo album entry. It is tinted black until the photo is earned, shows "new" until viewed, and
/// uses its frame as the selected marker.
/// </summary>
public class PhotoButton : ButtonBase
{
  public UISprite oFrame;
  public UISprite oPreview;
  public UIWidget oNew;

  private string _key;
  private PhotoDefinition _definition;

  protected override void Awake()
  {
    base.Awake();
    _functionName = "ActionSelect";
    _sfx = SoundManager.Sfx.SELECT;

    // Every button starts unselected. IsChecked reads the frame, so the frame's enabled state is
    // the selection state.
    Uncheck();
  }

  public void SetDefinition(string key, PhotoDefinition definition)
  {
    _key = key;
    _definition = definition;

    PhotoManager.PhotoProgress progress = PhotoManager.GetInstance().GetProgress(key);

    bool newIndicator = false;
    bool hasAccess = false;

    if(progress != null)
    {
      hasAccess = true;
      // A photo counts as earned whenever it has any progress record.
      newIndicator = !progress.viewed;
    }

    //set the greyscale depending on whether you got the photo
    if(hasAccess)
    {
      oPreview.color = Color.white;
    }
    else
    {
      oPreview.color = Color.black;
    }

    //set the preview or default image
    oPreview.spriteName = definition.preview;
    if(!oPreview.isValid)
    {
      oPreview.spriteName = "quest_friend_unknown";
    }

    //set the sprite names so when the button is clicked it will still work
    _spriteName = oPreview.spriteName;
    _spriteNamePress = oPreview.spriteName;

    //set up the locks and preview
    Refresh();

    oNew.gameObject.SetActive(newIndicator);
  }

  public string GetKey()
  {
    return _key;
  }

  public PhotoDefinition GetDefinition()
  {
    return _definition;
  }

  public void Check()
  {
    oFrame.enabled = true;

    // Selecting a photo clears its "new" badge on the button only. It does not mark the photo as
    // viewed.
    oNew.gameObject.SetActive(false);
  }

  public void Uncheck()
  {
    oFrame.enabled = false;
  }

  public bool IsChecked()
  {
    return oFrame.enabled;
  }
}
