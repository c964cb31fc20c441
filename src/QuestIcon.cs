using UnityEngine;

/// <summary>
/// HUD icon for one active quest that opens its QuestLog. It is shown only while the quest is
/// unfinished and the log has a title.
/// </summary>
public class QuestIcon : MonoBehaviour
{
  public UISprite oImage;
  public GameObject oQuestLog;

  private string _questId;

  private bool _hidden;
  public string questId
  {
    get
    {
      return _questId;
    }
  }
  public bool hidden
  {
    get
    {
      return _hidden;
    }
  }

  void Awake()
  {
    //this will cause on show to not get called
    Hide();
  }

  private void OnClick()
  {
    oQuestLog.GetComponent<QuestLog>().OnClick();
  }

  private void Update()
  {
  }
  
  public void SetData(string newQuestId)
  {
    //for questlog migration
    if(GameState.GetInstance().questProgress.ContainsKey(newQuestId) &&
      GameState.GetInstance().questProgress[newQuestId].status == "complete")
    {
      // Completed quests clear the id, so IsInUse and Show both treat the icon as free.
      _questId = null;
      Hide();
      return;
    }

    _questId = newQuestId;
    oImage.spriteName = QuestManager.GetInstance().GetIcon(newQuestId);

    QuestLog script = oQuestLog.GetComponent<QuestLog>();
    
    //set the data before calling show
    script.SetData(_questId);
    
    if(script.HasTitle())
    {
      Show();
    }
    else
    {
      Hide();
    }
  }

  //Another solution is to take a avatar life cycle event for when an avatar leaves one scene and another enters the other scene
  //In this case we want to hide the quests the child is leaving
  public void Hide()
  {
    this._hidden = true;
    
    oImage.gameObject.SetActive(false);
    oQuestLog.SetActive(false);
  }
  
  //Another solution is to take a life cycle event for when an avatar enters a scene
  //In this case we want to show the quests the child is entering
  public void Show()
  {
    // Show does nothing without a quest or a log title, so it can be called freely on entering a
    // scene.
    if(!string.IsNullOrEmpty(_questId))
    {
      QuestLog script = oQuestLog.GetComponent<QuestLog>();
      if(script.HasTitle())
      {
        this._hidden = false;

        oImage.gameObject.SetActive(true);
        oQuestLog.SetActive(true);
      }
    }
  }

  public bool IsInUse()
  {
    bool inUse = !string.IsNullOrEmpty(_questId);
    if(inUse)
    {
      QuestLog script = oQuestLog.GetComponent<QuestLog>();
      inUse = script.HasTitle();
    }
      
    if(inUse)
    {
      // A quest with no questProgress entry yet is not complete, so its icon stays in use.
      inUse = !(GameState.GetInstance().questProgress.ContainsKey(this._questId) &&
        GameState.GetInstance().questProgress[this._questId].status == "complete");
    }

    return inUse;
  }
}
