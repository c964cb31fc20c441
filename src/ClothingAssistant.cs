using System.Linq;
using UnityEngine;
using System;
using System.Collections.Generic;

// Assists in coordinating asynchronous loading of clothing data.
public class ClothingAssistant : MonoBehaviour
{
	/// <summary>
	/// success is false if any sprite load failed; updatedState is true when default clothes were
	/// added.
	/// </summary>
	public delegate void RequestCallback(bool success, bool updatedState);

	public Paperdoll Preview;
	private string _key;
    private bool _allowUnderwear;
	private Dictionary<string, SocketInfo> _sockets;

    private bool requestFailed = false;
    private bool updatedSet = false;
	/// <summary>
	/// Begins each pass at 1 as a guard so callbacks that finish synchronously cannot finalize
	/// before every request is sent.
	/// </summary>
	private int requestsInProgress = 0;
	/// <summary>
	/// Counts the passes; loads started by an earlier pass are dropped when they finish.
	/// </summary>
	private int requestPass = 0;
    private RequestCallback requestCallback;
	private string tailHiddenBy = null;
	private string earsHiddenBy = null;
	private string whiskersHiddenBy = null;
	
	// Clothing is done in two steps:
	// Order of Operations: 
	// - First we gather up the list of sprite files we need, using a bundle to do so.
	// - Then we make requests off this info to the BundleManager to load the sprites we asked for.
	// - Each success is verified: it should correspond to a request, its asset will be stored off locally.
	// - If all succeed, once the last request is done, we apply it to the paperdoll. If any fail, error 
	//   message is logged and we return, without modifying the paperdoll.
	
	// A socket info hold reference to item so that it can stay in the _sockets dictionary while
	// it waits for file.
	private class SocketInfo
	{
		public Sprite sprite = null;
		public string file;
		public string item;
	}

	void Awake()
	{
		_sockets = new Dictionary<string, SocketInfo>(25);
	}

	void Start()
	{
		if (Preview == null)
		{
			Preview = GetComponent<Paperdoll>();
		}
	}
	
	void Update()
	{
	}
	
	public void ClearAllSockets()
	{
		_sockets.Clear ();
		tailHiddenBy = null;
		earsHiddenBy = null;
		whiskersHiddenBy = null;

		Preview.SetTan (Color.white);
        Preview.gameObject.SetActive(false);
	}
	
	void ClearSocketAndRelated(string socket)
	{
		if (_sockets.ContainsKey(socket) == true)
		{
			string removedItem = _sockets[socket].item;
			// This will cause us to unequip any related socket
			Unequip(removedItem);
		}
	}
	
	
	/// <summary>
	/// Replaces whatever held any of this item's sockets, including every other socket of those
	/// items, so an item always owns its whole set.
	/// </summary>
	public void Equip(string item)
	{
		ClothingManager.ClothingData data = ClothingManager.GetInstance ().GetClothingDataForItem (item);

		// Unknown items and dev-only items are ignored without any error.
		if (data == null)
		{
			// The clothing manager doesn't know anything about the item you are trying to equip.
			// Note that we will only get item data from the clothing manager that is visible.
			// If we are equipping an dev item, the clothing manager will return null and we won't
			// be able to add any socket info
			return;
		}

		// Clear any other sockets related to this socket
		for (int i = 0; i < data.parts.Length; ++i)
		{
			ClearSocketAndRelated(data.parts[i].socket);
		}

		if (data.tail == false)
		{
			tailHiddenBy = item;
		}

		if (data.ears == false)
		{
			earsHiddenBy = item;
		}

		if (data.whiskers == false)
		{
			whiskersHiddenBy = item;
		}

		if ( data.color != null )
		{
			Paperdoll paperdoll = Preview.GetComponent<Paperdoll>();
			paperdoll.SetTan( Utils.DecodeColor( data.color ) );
		}

		//Add each item we need to request
		for (int i = 0; i < data.parts.Length; ++i)
		{
			ClothingManager.SocketSpritePair pair = data.parts[i];
			
			SocketInfo info = new SocketInfo();
			info.item = item;
			info.file = pair.sprite;
			info.sprite = null;
			
			// Add throws on a duplicate socket. This can happen only if one item lists the same
			// socket twice.
			_sockets.Add(pair.socket, info);
		}
	}
	
	public void Unequip(string item)
	{
		string[] keys = _sockets.Keys.ToArray ();

		for (int i = 0; i < keys.Length; ++i)
		{
			string itemName = _sockets[keys[i]].item;
			if (itemName == item)
			{
				_sockets.Remove(keys[i]);
				if(keys[i] == ClothingManager.SOCKET_MAKEUP)
				{
					Paperdoll paperdoll = Preview.GetComponent<Paperdoll>();
					paperdoll.SetTan(Color.white);
				}
			}
		}
		if (earsHiddenBy == item)
		{
			earsHiddenBy = null;
		}
		if (whiskersHiddenBy == item)
		{
			whiskersHiddenBy = null;
		}
		if (tailHiddenBy == item)
		{
			tailHiddenBy = null;
		}
	}
	
	/// <summary>
	/// Issues one bundle request for each socket that has a file, and calls back once when all of
	/// them have finished.
	/// </summary>
	public void RequestClothingSetAsync(RequestCallback callback, bool allowUnderwear = false)
	{
		if (requestsInProgress > 0)
		{
			Debug.LogError("Requesting clothing with previous requests still pending");
		}
		
        updatedSet = false;
		requestFailed = false;
		requestsInProgress = 0;
		requestPass += 1;
		int pass = requestPass;
		requestCallback = callback;
        _allowUnderwear = allowUnderwear;


        if (_allowUnderwear == false)
        {
            CheckClothes();
        }
        
		
		requestsInProgress += 1;
		
		foreach (KeyValuePair<string, SocketInfo> entry in _sockets)
		{
			if (entry.Value.file != null && entry.Value.file != String.Empty) {
				requestsInProgress += 1;
				BundleManager.GetInstance().RequestAsync(entry.Value.file, typeof(Sprite),
				                                         (id, bundle, file, asset) => SocketSuccess(pass, bundle, file, asset),
				                                         (id, bundle, file, error) => SocketFailure(pass, bundle, file, error),
				                                         false, false);
			}
		}
		
		// Drops the guard. If nothing was requested, the count is bumped again so FinalizeRequest
		// can take it to zero and complete.
		requestsInProgress -= 1;
		if (requestsInProgress == 0)
		{
			requestsInProgress += 1;
			FinalizeRequest(true);
		}
	}
	
	private void SocketSuccess(int pass, string bundle, string file, UnityEngine.Object asset)
	{
		if (pass != requestPass)
		{
			return;
		}

		string foundBundle = bundle + "/" + file;
		string[] keys = _sockets.Keys.ToArray ();
		for (int i = 0; i < keys.Length; ++i)
		{
			SocketInfo info = _sockets[keys[i]];
			// Matching on an unset sprite lets two sockets that share a file each receive one load
			// result.
			if (info.file == foundBundle && info.sprite == null)
			{
				info.sprite = (Sprite)asset;
				break;
			}
		}
		
		FinalizeRequest(true);
	}
	
	private void SocketFailure(int pass, string bundle, string file, string error)
	{
		if (pass != requestPass)
		{
			return;
		}

		Debug.LogError("Unable to load item " + file + " with error " + error);
		
		FinalizeRequest(false);
	}
	
	private void FinalizeRequest(bool success)
	{
		if (!success)
		{
			requestFailed = true;
		}
		
		requestsInProgress -= 1;
		
		if (requestsInProgress == 0)
		{
			FinalizeClothing();
			
			if (requestCallback != null)
			{
				requestCallback(!requestFailed, updatedSet);
				requestCallback = null;
			}
		}
	}
	
	/// <summary>
	/// Any failure leaves the paperdoll untouched, though the callback still reports failure.
	/// </summary>
	private void FinalizeClothing()
	{
		//Sprites are in key | item | file, but request is file based
		//Apply clothing cached as sockets
		if (!requestFailed)
		{
			if (Preview == null)
			{
				Debug.LogWarning("Trying to call FinalizeClothing on a ClothingAssistant with a null Preview");
				return;
			}

			Paperdoll paper_doll = Preview.GetComponent<Paperdoll>();

			if (paper_doll == null)
			{
				Debug.LogWarning("Trying to call FinalizeClothing on a ClothingAssistant without a Paperdoll script");
				return;
			}

			paper_doll.ClearAllSockets();
			string[] keys = _sockets.Keys.ToArray ();
			for (int i = 0; i < keys.Length; ++i)
			{
				if (_sockets[keys[i]].sprite != null)
                {
					paper_doll.SetSocketSprite(keys[i], _sockets[keys[i]].sprite);
                }
			}
			paper_doll.SetTail(tailHiddenBy == null);
			paper_doll.SetEars(earsHiddenBy == null);
			paper_doll.SetWhiskers(whiskersHiddenBy == null);

            if (_allowUnderwear == true)
            {
                paper_doll.CheckDecency();
            }

            Preview.gameObject.SetActive(true);
		}
	}
	
	public void SetItemKey(string value)
	{
		_key = value;
	}
	
	public string GetItemKey()
	{
		return _key;
	}
	
	public void SaveToGameState()
	{
		GameState.GetInstance().ClearActiveClothing();

		foreach (KeyValuePair<string, SocketInfo> entry in _sockets)
		{
			GameState.GetInstance().SetSocketToItem(entry.Value.item, entry.Key);
			
		}
	}

	private void CheckClothes()
	{
		// Just in case the player somehow gets clothing equiped without top or bottom.
		if (_sockets.ContainsKey(ClothingManager.SOCKET_BODYTOP) == false && _sockets.ContainsKey(ClothingManager.SOCKET_BODYTOP_BACK) == false)
		{
			Equip(ClothingManager.DEFAULT_TOP);
            updatedSet = true;
        }

        if (_sockets.ContainsKey(ClothingManager.SOCKET_BODYBOTTOM) == false)
        {
			Equip(ClothingManager.DEFAULT_BOTTOM);
            updatedSet = true;
		}

        if (_sockets.ContainsKey(ClothingManager.SOCKET_BOW) == false)
        {
			Equip(ClothingManager.DEFAULT_BOW);
			updatedSet = true;
		}
	}
}
