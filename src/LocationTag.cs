/*
 * Places a room's floating label over the world, showing its name, a lock icon, a "coming soon"
 * panel and a "new" tag. SetData reads the lock and coming-soon state, then LateUpdate projects
 * the stored world position into the UI camera each frame. SetDepth raises every child widget's
 * depth by an offset taken from normalized depth, and Reset subtracts that same offset so the tag
 * can be reused.
 */
using UnityEngine;

public class LocationTag : MonoBehaviour
{
  public UILabel oName;

  public UISprite oUnlockAttribute;
  public UILabel oUnlockLevel;
  
  public UILabel oTag;

  public UIWidget oNameContainer;
  public UIWidget oLockedContainer;
  public UIWidget oTagContainer;
  public UIWidget oComingSoonContainer;

  public UISprite oLockIcon;

  private Vector3 _worldPosition;
  private bool _isComingSoon = false;
  private bool _isLocked = false;
  private bool _isNew = false;
  private int _depthOffset;

  private void Awake()
  {
    this._depthOffset = 0;
  }

  private void LateUpdate()
  {
    this.SetPosition(this._worldPosition);
  }

  public void SetData(RoomDef definition, Vector3 position, float normalizedDepth)
  {
    // A room is locked until its quest is "complete". A room with no quest lock is never locked.
    this._isLocked = (string.IsNullOrEmpty(definition.questLock) ? false : (QuestManager.GetInstance().GetStatus(definition.questLock) != "complete"));
    this._isComingSoon = definition.comingSoon;
    this._worldPosition = position;
    this.SetPosition(this._worldPosition);
    
    string displayName = string.Empty;
    if (definition != null)
    {
      displayName = definition.displayName;
    }

    this.oName.text = Localization.Get(displayName);

    this.SetContainers();
    this.SetDepth(normalizedDepth);
  }

  private void SetContainers()
  {
    bool showComingSoon = GameSettings.GetInstance().showComingSoon;

    // The lock icon is hidden for coming-soon rooms. The coming-soon panel also needs the global
    // showComingSoon setting, and the name is hidden whenever the room is coming soon.
    this.oLockIcon.enabled = (this._isLocked && !this._isComingSoon);
    this.oComingSoonContainer.gameObject.SetActive(this._isComingSoon && showComingSoon);
    this.oNameContainer.gameObject.SetActive(!this._isComingSoon);

    this.RefreshTag();
  }

  private void RefreshTag()
  {
    this.oTagContainer.gameObject.SetActive(this._isNew);
    this.oTag.text = Localization.Get("STR_NEW");
  }

  private void SetPosition(Vector3 worldPosition)
  {
    Vector3 position = UIController.GetInstance().TransformGameCameraPositionToUICameraPosition(worldPosition);
    // Only the projected x and z are kept, because y is forced to 0.
    position.y = 0.0f;
    transform.position = position;
  }

  /// <summary>
  /// Applies the negative of the stored offset, which undoes the raise made by SetDepth, and then
  /// clears it.
  /// </summary>
  public void Reset()
  {
    this.SetDepthOffsetInternal(-this._depthOffset);
    this._depthOffset = 0;
  }

  private void SetDepth(float normalizedZ)
  {
    // For example, a normalized depth of 0.37 gives an offset of 37, which is added to every
    // widget found by each of the three child searches.
    this._depthOffset = (int)(normalizedZ * 100.0f);
    this.SetDepthOffsetInternal(this._depthOffset);
  }

  private void SetDepthOffsetInternal(int offset)
  {
    UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
    UISprite[] sprites = GetComponentsInChildren<UISprite>();
    UILabel[] labels = GetComponentsInChildren<UILabel>();

    for(int index = 0; index < widgets.Length; ++index)
    {
      widgets[index].depth += offset;
    }

    for(int index = 0; index < sprites.Length; ++index)
    {
      sprites[index].depth += offset;
    }

    for(int index = 0; index < labels.Length; ++index)
    {
      labels[index].depth += offset;
    }
  }
}
