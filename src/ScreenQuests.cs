/*
 * Builds the quest log from the quests QuestManager lists as available, keeping only those it
 * reports as active. It stacks one QuestLog row per active quest under oAnchor, each placed
 * directly below the previous one by that row's widget height.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Quest log screen; Start calls PopulateLog, which lists each quest in progress with its tasks.
/// </summary>
public class ScreenQuests : ScreenBase
{
  	/*------------------------------------------------------------------------------------------*/
    /*                                    MEMBER VARIABLES                                      */
	/*------------------------------------------------------------------------------------------*/
    public GameObject oScrollView;
    public Transform  oAnchor;
    /// <summary>
    /// Rows created by PopulateLog, in the same top-to-bottom order as they appear on screen.
    /// </summary>
    private List<QuestLog> _items;

    /*------------------------------------------------------------------------------------------*/
    /*                                     INITIALIZATION                                       */
    /*------------------------------------------------------------------------------------------*/
    void Start ()
    {
        PopulateLog();
    }

    void Update ()
    {
    }
    
    /*------------------------------------------------------------------------------------------*/
    /*                                            MISC                                          */
    /*------------------------------------------------------------------------------------------*/
    private void PopulateLog ()
    {
        _items = new List<QuestLog>();
        // The prefab is loaded once and instantiated once for each active quest.
        GameObject prefab = Resources.Load<GameObject>("UI/Prefabs/Parts/QuestLog");
        Vector3 position = Vector3.zero;
        List<string> quests = QuestManager.GetInstance().GetAvailableQuests();
        for (int i = 0; i < quests.Count; i++)
        {
            // Available quests that are not active get no row, so they leave no gap in the list.
            if (QuestManager.GetInstance().IsQuestActive(quests[i]))
            {
                GameObject row = NGUITools.AddChild(oAnchor.gameObject, prefab);
                row.transform.localPosition = position;
                QuestLog log = row.GetComponent<QuestLog>();
                log.SetData(quests[i]);
                // Each row shifts the next one down by its own height: heights of 100 and 120
                // place rows at y 0 and -100, and the next at -220.
                position.y -= log.GetComponent<UIWidget>().height;
                _items.Add(log);
            }
        }
    }
}
