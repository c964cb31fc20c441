/*
 * Builds a paged photo album from the entries that PhotoManager enumerates, twelve per page. Start
 * counts the pages and picks the first page, or the page holding PhotoToPop if one was set.
 * PopulateAlbum then spawns that page's buttons. Selecting a button checks it, fills in the date
 * and caption of an unlocked photo, and requests the image asynchronously. When the image arrives,
 * the polaroid overlay's alpha tween replays. PhotoToPop and PhotoQuestId are static, so another
 * screen can set them before this one starts to have a photo opened on arrival.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;

public class ScreenPhotoAlbum : ScreenBase
{
  	/*------------------------------------------------------------------------------------------*/
    /*                                      CONSTANTS                                           */
	/*------------------------------------------------------------------------------------------*/
	const int PhotosPerLine = 3;
    const int LinesPerPage  = 4;
    /// <summary>
    /// Twelve photos fit on a page, laid out by PopulateAlbum as three columns by four rows.
    /// </summary>
    const int PhotosPerPage = PhotosPerLine * LinesPerPage;

  	/*------------------------------------------------------------------------------------------*/
    /*                                    MEMBER VARIABLES                                      */
	/*------------------------------------------------------------------------------------------*/
    public UISprite        oPolaroidEffect	= null;
    public Transform       oAnchor			= null;
    /// <summary>
    /// Holds only the buttons of the page on screen; ClearAlbum destroys them and empties the list
    /// before each repopulate.
    /// </summary>
    private List<PhotoButton> _items			= null;

    public UILabel   		oPageNumber = null;
	/// <summary>
	/// Zero-based index of the page on screen, kept between 0 and _numPages - 1 by ActionPrevious
	/// and ActionNext.
	/// </summary>
	private int		 		_page		= 0;
	private int		 		_numPages	= 0;
	
	public UIWidget			oPrevious;
	public UIWidget			oNext;
	
  	public UILabel    		oDescription		= null;
  	public UILabel    		oDate				= null;
  	
  	/// <summary>
  	/// Sent to LoadPhotoPop together with PhotoToPop when a photo is popped on arrival.
  	/// </summary>
  	public static string PhotoQuestId;

    /*------------------------------------------------------------------------------------------*/
    /*                                     INITIALIZATION                                       */
    /*------------------------------------------------------------------------------------------*/
    private void Awake ()
    {
    }

    private void OnDestroy ()
    {
    }

    void Start ()
    {
		int numPhotos = PhotoManager.GetInstance().GetNumberOfPhotos();
		_items = new List<PhotoButton>(numPhotos);
		_page = 0;

		// Rounds up to whole pages: 25 photos gives 25 / 12 = 2, and the remainder of 1 adds a
		// third page.
		_numPages = (numPhotos / PhotosPerPage);
		if (numPhotos % PhotosPerPage != 0)
		{
			_numPages++;
		}
		
        ClearPhotograph();
        
        // FindPhotoPage resets PhotoToPop to null when the id is not found, so the second check
        // below then skips the pop.
        if (PhotoToPop != null)
        {
	        _page = FindPhotoPage(PhotoToPop);
        }
        
        PopulateAlbum(_page);
        
        if (PhotoToPop != null)
        {
			PopPhoto(PhotoToPop);
			// Cleared only after PopPhoto, because PopPhoto reads this static value for
			// LoadPhotoPop; clearing it stops the pop from repeating the next time the screen
			// starts.
			PhotoToPop = null;
        }
    }
	// Optional destination
	public static string PhotoToPop = null;
	
    public override void ActionBack()
    {
        // Clean up
        PhotoManager.GetInstance().ClearPhoto();
		// The manager's current photo is cleared first, then ScreenBase carries out the back
		// navigation.
		base.ActionBack();
    }

    /*------------------------------------------------------------------------------------------*/
    /*                                        CALLBACKS                                         */
    /*------------------------------------------------------------------------------------------*/
    public void ActionSelect (GameObject source)
    {
        PhotoButton item = source.GetComponent<PhotoButton>();
        
        // Unchecking every button on the page before checking the tapped one keeps a single
        // selection.
        for (int i = 0; i < _items.Count; ++i)
        {
	        _items[i].Uncheck();
        }
        
        item.Check();
        
        // Resets the overlay so the fade replays from the start for the newly selected photo.
        HidePhotograph();

		PhotoManager.PhotoProgress progress = PhotoManager.GetInstance().GetProgress(item.GetKey());

		// Only unlocked photos have a progress record; a locked photo leaves the date and caption
		// blank and requests no image.
		bool isUnlocked = (progress != null);
        if (isUnlocked)
        {
            PhotoDefinition definition = item.GetDefinition();
	        if (progress != null)
	        {
		    	oDate.text = progress.date.ToString();
		        progress.viewed = true;
		        // Marking the photo viewed before refreshing the HUD lets the HUD's photo info
		        // reflect this view.
		        UIController.GetInstance().GetHUD().SetPhotoInfo();
	        }

            oDescription.text = Localization.Get(definition.caption);

            // The image loads asynchronously, and ShowPhotograph runs as the callback once it is
            // ready.
            PhotoManager.GetInstance().RequestNewPhotoAsync(item.GetKey(), ShowPhotograph);
        }
        else
        {
	        oDate.text = string.Empty;
            oDescription.text = string.Empty;
        }
    }

    void ShowPhotograph(string photo, bool success)
    {
        // Restarting the tween from its beginning on each call makes every loaded photo replay the
        // full fade.
        TweenAlpha tweenAlpha = oPolaroidEffect.GetComponent<TweenAlpha>();
		tweenAlpha.enabled = true;
		tweenAlpha.ResetToBeginning();
		tweenAlpha.PlayForward();
    }

    void HidePhotograph()
    {
		TweenAlpha tweenAlpha = oPolaroidEffect.GetComponent<TweenAlpha>();
		tweenAlpha.enabled = false;
        // Stops the tween and sets the alpha back to 1; ActionZoom does nothing until the alpha is
        // 0 again.
        oPolaroidEffect.alpha = 1;
    }
    
    void ClearPhotograph()
    {
		HidePhotograph();
        oDescription.text = string.Empty;
        oDate.text = string.Empty;
    }

    /*------------------------------------------------------------------------------------------*/
    /*                                            MISC                                          */
    /*------------------------------------------------------------------------------------------*/
    private void PopulateAlbum(int page)
    {
        Vector3    position            = Vector3.zero;
        // Loaded once per repopulate and passed to every SpawnPhotoButton call for this page.
        GameObject prefabPhotoButton   = Resources.Load<GameObject>("UI/Prefabs/Parts/PhotoButton");
        int        horizontalItems     = 0;
        int        verticalItems       = 0;

		ClearAlbum();
		
		
		// Move to Page
		_page = page;
		// _page is set before the buttons are refreshed so that they and the page label match the
		// requested page.
		RefreshPageButtons();
		
		// The enumeration order decides which page each photo lands on; FindPhotoPage walks the
		// same order to locate a photo.
		var node = PhotoManager.GetInstance().GetEnumerator();

		// Advance to page requested.
		int index = page * PhotosPerPage;
		int spawned = 0;
		while (node.MoveNext() && spawned < PhotosPerPage)
		{
			if (index > 0)
			{
				index--;
			}
			else
			{
				horizontalItems++;
				
				SpawnPhotoButton(prefabPhotoButton, position, node.Current.Key, node.Current.Value);

				// Positions step 130 units right and wrap after three: items 1 to 5 land at (0,0),
				// (130,0), (260,0), (0,-140) and (130,-140).
				if (horizontalItems < PhotosPerLine)
				{
					// Next horizontal position
					position.x += 130f;
				}
				else
				{
					// Go back to the start, one row down
					position.x = 0;
					horizontalItems = 0;
					position.y -= 140f;
					verticalItems++;
				}
				
				spawned++;
			}
		}
    }

    private void ClearAlbum()
    {
        // The count is captured first because RemoveAt(0) shrinks the list; each pass removes and
        // destroys the current head.
        int itemCount = _items.Count;
        for (int i = 0; i < itemCount; ++i)
        {
            GameObject item = _items[0].gameObject;
            Destroy(item);
            _items.RemoveAt(0);
        }
        _items.Clear();
    }

    private void SpawnPhotoButton (GameObject prefab, Vector3 position, string key, PhotoDefinition definition)
    {
        // AddChild parents the instance under oAnchor, so the position set next is relative to the
        // anchor.
        GameObject instance = NGUITools.AddChild(oAnchor.gameObject, prefab);
        PhotoButton photoButton = instance.GetComponent<PhotoButton>();
        instance.transform.localPosition     = position;
        photoButton.SetDefinition(key, definition);
        _items.Add(photoButton);
    }

    private void ActionPrevious()
    {
		// Does nothing on the first page, so _page never goes below 0.
		if (_page > 0)
		{
			_page--;
	       	PopulateAlbum(_page);
		}
    }

    private void ActionNext()
    {
        // Does nothing on the last page, so _page stays below _numPages.
        if (_page < _numPages - 1)
        {
        	_page++;
        	PopulateAlbum(_page);
        }
    }
    
    private void RefreshPageButtons()
    {
	    // The previous button is hidden on the first page, and the next button is hidden on the
	    // last.
	    if (_page == 0)
	    {
		    oPrevious.gameObject.SetActive(false);
	    }
	    else
	    {
		    oPrevious.gameObject.SetActive(true);
	    }
	    
	    if (_page == (_numPages - 1))
	    {
		    oNext.gameObject.SetActive(false);
	    }
	    else
	    {
			oNext.gameObject.SetActive(true);
		}
		
		string text          = Localization.Get("STR_PAGE_X_OF_Y");
		// Shows a one-based page number: _page 0 of 3 pages passes "1" and "3" into the localized
		// format.
		oPageNumber.text = string.Format(text, (_page + 1).ToString(), _numPages.ToString());
    }
	
	private int FindPhotoPage(string photoId)
	{
		var node = PhotoManager.GetInstance().GetEnumerator();
		
		int index = 0;
		// Counts the entries before the matching key, in the same order PopulateAlbum uses.
		while (node.MoveNext())
		{
			if (node.Current.Key == photoId) break;
			index++;
		}
		
		// Integer division gives the page: a photo at index 13 is on page 13 / 12 = 1.
		int page = index / PhotosPerPage;
		// When no key matches, index ends equal to the photo count, so the page falls back to 0
		// and the pending pop is cancelled.
		if (index >= PhotoManager.GetInstance().GetNumberOfPhotos())
		{
			page = 0;
			PhotoToPop = null;
		}
		
		return page;
	}
	
	private void PopPhoto(string photoId)
	{
		// Checks the matching button on the current page and opens the pop-up, passing the static
		// PhotoToPop and PhotoQuestId rather than the photoId argument.
		for (int i = 0; i < _items.Count; ++i)
        {
	        if (_items[i].GetKey() == photoId)
	        {
		        _items[i].Check();
				UIController.GetInstance().LoadPhotoPop(PhotoToPop, PhotoQuestId, true);
			}
        }
	}
	
	public void RevealPhotoPop(bool unlock)
	{
		// On unlock, the button that PopPhoto checked is selected again through ActionSelect,
		// which loads its date, caption and image and marks it viewed.
		if (unlock)
		{
			for (int i = 0; i < _items.Count; ++i)
			{
				if (_items[i].IsChecked())
				{
					ActionSelect(_items[i].gameObject);
					break;
				}
			}
		}
	}
	
	private void ActionZoom()
	{
		// Zoom only proceeds once the overlay alpha is 0; HidePhotograph sets it to 1 on each new
		// selection.
		if (oPolaroidEffect.alpha != 0) return;
		
        // Opens the pop-up for the first checked button, which ActionSelect keeps as the only one.
        for (int i = 0; i < _items.Count; ++i)
        {
	        if (_items[i].IsChecked())
	        {
				UIController.GetInstance().LoadPhotoPop(_items[i].GetKey(), null, false);
		        break;
	        }
		}
	}
}
