/*
 * Shows one attribute's level, progress bar, percentage and next-level rewards in a row that
 * toggles on click between a 72-unit collapsed height and a 140-unit expanded height.
 * SetAttributeData fills in the name, icon and colour from InventoryManager, then RefreshProgress
 * works out the level and XP span. InventoryChanged reruns that refresh when this row's own
 * attribute changes. Rows with no positive XP are deactivated. SetPosition stacks only listed
 * rows, moving the running position down by each row's current height plus padding. Update
 * animates the frame height toward the target, and the XP details appear only once an expansion
 * reaches full height.
 */
using UnityEngine;

public class AttributeBar : MonoBehaviour
{

  private const float _collapsedHeight = 72.0f;
  private const float _expandedHeight = 140.0f;
  private const float _padding = 10.0f;
  private const float _growDuration = 0.1f;

  public UILabel oName;
  public UILabel oLevel;
  public UISprite oProgress;
  public UISprite oIcon;
  public UISprite oAnchor;
  public UISprite oFrame;
  public UISprite oMaximum;
  public UILabel oPercentage;
  public UIWidget oXpDetails;
  public UILabel oGrindReward;
  public UILabel oPremiumReward;

  private string _attribute;

  private bool _collapsed = true;
  /// <summary>
  /// Both heights start collapsed, and Update animates only while they differ.
  /// </summary>
  private float _currentHeight = _collapsedHeight;
  private float _targetHeight = _collapsedHeight;

  private void Awake()
  {
    Collapse(true);
  }
  
  private void Update()
  {
    if(_currentHeight != _targetHeight)
    {
      // The sign of current minus target is compared before and after the step, and a change means
      // the target was reached or overshot, so the height snaps to it. Mathf.Sign returns 1 for
      // zero, so landing exactly on the target also counts. For example, at 130 toward 140 the
      // sign is -1; once the height reaches 140 it becomes 1.
      float prevSign = Mathf.Sign(_currentHeight - _targetHeight);
      _currentHeight = Utils.MoveTowardsTarget(_currentHeight, _targetHeight, 680.0f);
      float currSign = Mathf.Sign(_currentHeight - _targetHeight);

      if(prevSign != currSign)
      {
        _currentHeight = _targetHeight;
        // Details become visible only after an expansion has finished, while Collapse hides them
        // at once.
        if(_targetHeight == _expandedHeight)
        {
          oXpDetails.gameObject.SetActive(true);
        }
      }
      oFrame.height = (int)_currentHeight;
    }
  }

  public void SetAttributeData(string attribute)
  {
    _attribute = attribute;

    oName.text = Localization.Get(InventoryManager.GetInstance().GetDisplayString(_attribute, -1));
    string icon = InventoryManager.GetInstance().GetUISprite(_attribute);
    oIcon.spriteName =  icon;
    Color color = InventoryManager.GetInstance().GetColor(_attribute);
    oProgress.color = color;
    oAnchor.color = color;

    RefreshProgress(InventoryManager.GetInstance().GetItemCount(_attribute));
  }

  private void RefreshProgress(int currentXp)
  {
    if(ShouldListAttribute(currentXp))
    {
      // A cached level of -1 means no cached value exists, so the level is derived from the XP
      // total instead.
      int currentLevel = GameState.GetInstance().getCachedLevelForAttribute(_attribute);
      if(currentLevel == -1)
      {
        currentLevel = GameSettings.GetInstance().GetLevelForAttribute(currentXp);
      }
      FormatAndSetLevel(currentLevel);

      int minXp = GameSettings.GetInstance().GetXPForAttributeLevel(currentLevel);
      int maxXp = GameSettings.GetInstance().GetXPForAttributeLevel(currentLevel + 1); //will return -1 for max level
      FormatAndSetXp(currentXp, minXp, maxXp);

      // The rewards shown are those for reaching the next level, not the current one.
      FormatAndSetRewards(currentLevel + 1, _attribute);
    }
    else
    {
      gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// The row reacts only to its own attribute and only when the new value is positive. A
  /// deactivated row is reactivated before its progress is refreshed.
  /// </summary>
  public void InventoryChanged(string item, int numAdded, int newValue)
  {
    if(item == _attribute && ShouldListAttribute(newValue))
    {
      if(!gameObject.activeSelf)
      {
        gameObject.SetActive(true);
      }
      RefreshProgress(newValue);
    }
  }

  /// <summary>
  /// Returns the position for the next row. For example, a collapsed listed row at y 0 hands back y
  /// -82. An unlisted row leaves the position unchanged, so it takes no space.
  /// </summary>
  public Vector3 SetPosition(Vector3 position)
  {
    //basically only display rows with one point or more
    if(ShouldListAttribute(InventoryManager.GetInstance().GetItemCount(_attribute)))
    {
      transform.localPosition = position;
      position.y -= _currentHeight + _padding;
    }
    return position;
  }

  private void FormatAndSetLevel(int level)
  {
    string format = Localization.Get("STR_LVL_X");
    oLevel.text = string.Format(format, level.ToString());
  }

  /// <summary>
  /// The fraction runs from this level's XP to the next level's. For example, with min 100, max 200
  /// and xp 150 the fraction is 0.5, the label shows 50 and the bar is half of oMaximum's width.
  /// When max is not above xp, the label shows STR_MAX instead.
  /// </summary>
  private void FormatAndSetXp(int xp, int min, int max)
  {
    float percentage = 1f;
    if(min != max)
    {
      percentage = ((float)xp - min) / ((float)max - min);
    }

    if(max > xp)
    {
      oPercentage.text = Utils.FormatPercentage(100.0f * percentage, 0);
    }
    else
    {
      oPercentage.text = Localization.Get("STR_MAX");
    }

    oProgress.width = (int)(oMaximum.width * percentage);
  }

  private void FormatAndSetRewards(int level, string attribute)
  {
    int grindReward = GameSettings.GetInstance().GetGrindRewardForAttributeLevel(level, attribute);
    int premiumReward = GameSettings.GetInstance().GetPremiumRewardForAttributeLevel(level, attribute);
    oGrindReward.text = "+" + grindReward;
    oPremiumReward.text = "+" + premiumReward;
  }

  private void OnClick()
  {
    if(_collapsed)
    {
      Expand(false);
    }
    else
    {
      Collapse(false);
    }
  }

  /// <summary>
  /// Awake passes immediate so the frame starts at collapsed height without animating.
  /// </summary>
  private void Collapse(bool immediate)
  {
    _targetHeight = _collapsedHeight;
    oXpDetails.gameObject.SetActive(false);
    if(immediate)
    {
      _currentHeight = _targetHeight;
      oFrame.height = (int)_targetHeight;
    }

    _collapsed = true;
  }

  private void Expand(bool immediate)
  {
    _targetHeight = _expandedHeight;
    if(immediate)
    {
      _currentHeight = _targetHeight;
      oFrame.height = (int)_targetHeight;
    }

    _collapsed = false;
  }

  private bool ShouldListAttribute(int xp)
  {
    return xp > 0;
  }
}
