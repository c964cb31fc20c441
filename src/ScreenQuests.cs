using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Quest log screen; Start calls PopulateLog, which adds no entries as shown.
/// </summary>
public class ScreenQuests : ScreenBase
{
  	/*------------------------------------------------------------------------------------------*/
    /*                                    MEMBER VARIABLES                                      */
	/*------------------------------------------------------------------------------------------*/
    public GameObject oScrollView;
    public Transform  oAnchor;
    private List<QuestLog> _items;

    /*------------------------------------------------------------------------------------------*/
    /*                                     INITIALIZATION                                       */
    /*------------------------------------------------------------------------------------------*/
    void Start ()
    {
        // Called once on start; the log is not rebuilt after that.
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
    }
}
