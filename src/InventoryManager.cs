/*
 * Singleton owning the player's item counts, which it takes from GameState's inventory and writes
 * back through SaveInventory. Initialization is asynchronous: BeginInitialization requests the
 * Inventory text asset from the economy bundle, and both the success and failure callbacks call
 * ReadyToComplete. CompleteInitialization then checks its dependencies and grants start amounts
 * and default clothing. AddItem and ConsumeItem change counts and raise inventoryChangedEvent, and
 * items whose name starts with Att_ also drive attribute levels, level-up rewards and the level-up
 * screen. A GameState update swaps in the new dictionary and refills missing defaults once
 * initialization is complete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class InventoryManager : BaseManager
{
	public delegate void InventoryChangedDelegate( string item, int numAdded, int newValue );
	public static event InventoryChangedDelegate inventoryChangedEvent;
	
	protected InventoryManager(){}
	public static InventoryManager GetInstance()
	{
		return _instance;
	}
	
	protected void Awake()
	{
		if( _instance != null && _instance != this )
		{
			Destroy( this.gameObject );
			return;
		}
		
		_instance = this;
		
		// Subscribed here and removed in OnDestroy; a destroyed duplicate returns above before
		// subscribing.
		GameState.gameStateUpdatedEvent += OnGameStateUpdated;
	}
	
	public override void BeginInitialization()
	{
		base.BeginInitialization();
		
		LoadDefinitions();
	}
	
	public override void CompleteInitialization()
	{
		ValidateDependency( GameState.GetInstance() );
		ValidateDependency( GameSettings.GetInstance() );
		ValidateDependency( BundleManager.GetInstance() );
		ValidateDependency( ClothingManager.GetInstance() );
		
		// definitions is null when the bundle load failed. Starting amounts and default clothing
		// are then not granted.
		if( definitions != null )
		{
			RefreshInventory();
		}
		
		base.CompleteInitialization();
	}
	
	private void Start()
	{
		// Until Start runs _inventory is null, and GetItemCount guards against this by returning
		// 0.
		_inventory = GameState.GetInstance().inventory;
	}

	private void OnDestroy()
	{
		GameState.gameStateUpdatedEvent -= OnGameStateUpdated;
	}

	private static InventoryManager _instance = null;
	
	/// <summary>
	/// Null until the bundle load succeeds, and it stays null if the load fails; the lookup methods
	/// then return null or white.
	/// </summary>
	private InventoryDefs definitions;
	private Dictionary<string, int> _inventory;
	
	
	private void LoadDefinitions()
	{
		BundleManager.GetInstance().RequestAsync( "economy", "Inventory", typeof(TextAsset),
										  new BundleManager.RequestSuccess( DefinitionSuccess ),
								    	  new BundleManager.RequestFailure( DefinitionFailure ),
								    	  false,
								    	  false);
	}
	
	private void DefinitionSuccess( int id, string bundle, string file, UnityEngine.Object asset )
	{
		TextAsset data = (TextAsset)asset;
		definitions = InventoryDefs.Load( data.text );
		
		ReadyToComplete();
	}
	
	private void DefinitionFailure( int id, string bundle, string file, string error )
	{
		Debug.LogError( "InventoryManager: CRITICAL: unable to load definitions with error " + error );
		
		ReadyToComplete();
	}
	
	private void RefreshInventory()
	{
		// Only fills in missing keys and never changes an existing count, so running it again
		// after a state update re-adds nothing already present. Example: a saved Inv_Energy of 3
		// stays 3 even if its startAmount is 10.
		bool changed = false;
		
		// add the default amounts
		string[] keys = definitions.inventoryDefs.Keys.ToArray();
		
		for( int i = 0; i < keys.Length; i++ )
		{
			if( !_inventory.ContainsKey( keys[i] ) )
			{
				_inventory.Add( keys[i], definitions.inventoryDefs[keys[i]].startAmount );
				changed = true;
			}
		}
		
		// determine whether the starting clothing is in the player's inventory
		string itemName = "DefaultTop";
		if( !_inventory.ContainsKey( itemName ) )
		{
			changed = true;
			_inventory.Add( itemName, 1 );
		}
		
		itemName = "DefaultBottom";
		if( !_inventory.ContainsKey( itemName ) )
		{
			changed = true;
			_inventory.Add( itemName, 1 );
		}
		
		itemName = "DefaultBow";
		if( !_inventory.ContainsKey( itemName ) )
		{
			changed = true;
			_inventory.Add( itemName, 1 );
		}
		
		itemName = GameSettings.GetInstance().startupOutfit;
		if( !_inventory.ContainsKey( itemName ) )
		{
			_inventory.Add( itemName, 1 );
			changed = true;
			
			// Only when the startup outfit is first granted are its parts assigned to sockets in
			// GameState, one SetSocketToItem call per part.
			ClothingManager.ClothingData clothingData = ClothingManager.GetInstance().GetClothingDataForItem( itemName );
			for( int i = 0; i < clothingData.parts.Length; ++i )
			{
				ClothingManager.SocketSpritePair pair = clothingData.parts[i];
				GameState.GetInstance().SetSocketToItem( itemName, pair.socket );
			}
		}
		
		// Saving only on change avoids writing GameState back when nothing was added.
		if( changed )
		{
			SaveInventory();
		}
	}
	
	public string GetDisplayString( string item, int quantity = -1 )
	{
		if( string.IsNullOrEmpty(item) || definitions == null)
		{
			return null;
		}
		if( definitions.inventoryDefs.ContainsKey(item) )
		{
			// Only a quantity of exactly 1 picks the singular name; the default -1, 0 and any
			// larger value give displayName.
			if( quantity == 1 )
			{
				return definitions.inventoryDefs[item].displayNameSingular;
			}
			else
			{
				return definitions.inventoryDefs[item].displayName;
			}
		}
		return null;
	}
	
	public string GetUISprite( string item )
	{
		if( string.IsNullOrEmpty(item) || definitions == null)
		{
			return null;
		}
		
		return definitions.inventoryDefs.ContainsKey( item ) ? definitions.inventoryDefs[item].UISprite : null;
	}
	public string GetUITexture( string item )
	{
		if( string.IsNullOrEmpty(item) || definitions == null)
		{
			return null;
		}
		
		return definitions.inventoryDefs.ContainsKey( item ) ? definitions.inventoryDefs[item].UITexture : null;
	}
	
	public Color GetColor( string item )
	{
		if( string.IsNullOrEmpty(item) || definitions == null)
		{
			return Color.white;
		}
		
		// Unknown items and a failed definitions load both fall back to white; known items decode
		// their stored colour string.
		return definitions.inventoryDefs.ContainsKey( item ) ? Utils.DecodeColor( definitions.inventoryDefs[item].color ) : Color.white;
	}
	
	public int GetItemCount( string item )
	{
		if (_inventory == null)
	    {
	      return 0;
	    }
	    
		return _inventory.ContainsKey (item) ? _inventory [item] : 0;
	}
	
	public void AddItem( string item, int numToAdd )
	{
		// Zero is a no-op: no save, no level check and no event. Negative amounts take the same
		// path and lower the count.
		if( numToAdd == 0 )
		{
			return;
		}
		
		int oldValue = 0;
		if( _inventory.ContainsKey( item ) )
		{
			// oldValue stays 0 for a new item, so its old level is computed from zero points.
			oldValue = _inventory[item];
			
			_inventory[item] += numToAdd;
		}
		else
		{
			_inventory.Add( item, numToAdd );
		}

		SaveInventory();

		// check if player has reached a new level with this addition. Show success if so
		if(item.StartsWith("Att_"))
		{
			int oldLevel = GameState.GetInstance().getCachedLevelForAttribute(item);
			// A cached value of -1 means no level has been stored for this attribute yet.
			if(oldLevel == -1) // no level cached so use simple calculation
			{
				oldLevel = GameSettings.GetInstance().GetLevelForAttribute(oldValue);
				GameState.GetInstance().setCachedLevelForAttribute(item, oldLevel);
			}

			int newLevel = GameSettings.GetInstance().GetLevelForAttribute(_inventory[item]);

			// attempting to level up - play fx
			if (newLevel >= oldLevel + 1) 
			{
				// Levels strictly between the old and new level are rewarded here at once. The
				// final level is left to LoadLevelUp, which receives OnNewAttributeLevel as its
				// callback. Example: oldLevel 2 and newLevel 5 reward levels 3 and 4 here and pass
				// 2 and 5 on.
				for(int i = oldLevel + 1; i < newLevel; i++)
				{
					FlurryListener.onLevelUp(item, i);
					OnNewAttributeLevel(i, item);
				}

				UIController.GetInstance().LoadLevelUp(oldLevel, newLevel, item, OnNewAttributeLevel);
				GameState.GetInstance().setCachedLevelForAttribute(item, newLevel);
			}
			else if(newLevel < oldLevel)//something has gone wrong in the level checking
			{
				// When the level would drop, the cached level is left as it is and only a log is
				// written.
				Debug.Log("Player would go backwards in level for attribute " + item + 
				          ", preserving player's level at level" + GameState.GetInstance().getCachedLevelForAttribute(item));
			}
		}

		if( inventoryChangedEvent != null )
		{
			// Receives the amount passed in and the count after adding.
			inventoryChangedEvent.Invoke( item, numToAdd, _inventory[item] );
		}
	}
	
	//Give rewards on leveling up
	private void OnNewAttributeLevel(int level, string attribute)
	{
		int amount = 0;
		
		// Get start position
		Vector3 gameScreenPosZero = UIController.GetInstance().TransformUICameraPositionToGameCameraPosition( Vector3.zero );

		// Fly grind kibble
		gameScreenPosZero.z = 0.0f;

		// Each reward is its own pooled kibble, and its amount is credited when that kibble is
		// collected, not here.
		GameObject kibble = ObjectPool.GetInstance().GetObjectForType("Kibble");
		amount = GameSettings.GetInstance().GetGrindRewardForAttributeLevel(level, attribute);
		kibble.GetComponent<Kibble>().Trigger(gameScreenPosZero, "Inv_GrindCurrency", 
												Kibble.LARGE, amount);

		// Fly premium kibble
		kibble = ObjectPool.GetInstance().GetObjectForType("Kibble");
		amount = GameSettings.GetInstance().GetPremiumRewardForAttributeLevel(level, attribute);
		kibble.GetComponent<Kibble>().Trigger(gameScreenPosZero, "Inv_PremiumCurrency", 
												Kibble.LARGE, amount);
		// Fly Max Energy
		kibble = ObjectPool.GetInstance().GetObjectForType("Kibble");
		kibble.GetComponent<Kibble>().Trigger(gameScreenPosZero, "maxEnergy", Kibble.LARGE, 1);

		// check for quests to advance or unlock
		QuestManager.GetInstance().FindAllAvailableQuests();
	}

	/// <summary>
	/// Unknown items are ignored and raise no event. The count is clamped at 0. The event receives
	/// the quantity requested as a negative number added, not the amount actually removed.
	/// </summary>
	public void ConsumeItem( string item, int quantity )
	{
		if( _inventory.ContainsKey( item ) )
		{
			_inventory[item] -= quantity;
			
			if( _inventory[item] < 0 )
			{
				_inventory[item] = 0;
			}
			
			if( inventoryChangedEvent != null )
			{
				inventoryChangedEvent.Invoke(item, -quantity, _inventory[item]);
			}
		}
	}
	
	public void SaveInventory()
	{
		// Assigns the working dictionary back to GameState; AddItem and RefreshInventory call
		// this, ConsumeItem does not.
		GameState.GetInstance().inventory = _inventory;
	}
	
	public void OnGameStateUpdated()
	{
		_inventory = GameState.GetInstance().inventory;
		
		// Before initialization completes, definitions may not be loaded, and a failed load leaves
		// them null, so only the reference is swapped.
		if( IsComplete() && definitions != null )
		{
			RefreshInventory();
		}
	}
	
	public int GetCumulativeAttributeLevel()
	{
		int outLevel = 0;
		string[] attributes = GameSettings.GetInstance().attributesList;
		for(int i = 0; i < attributes.Length; i++) {
			// Each attribute adds its level minus one. Example: levels 1, 3 and 2 sum to 0 + 2 + 1
			// = 3.
			outLevel += GetAttributeLevel(attributes[i]) - 1;
		}
		return outLevel;
	}
	
	public string GetHighestAttribute()
	{
		string outAttribute = null;
		int highestCount = 0;
		string[] attributes = GameSettings.GetInstance().attributesList;
		
		for(int i = 0; i < attributes.Length; i++)
		{
			int attributeCount = GetItemCount(attributes[i]);
			
			// Strictly greater, so a tie keeps the earlier attribute in attributesList, and when
			// every count is 0 the result is null.
			if(attributeCount > highestCount)
			{
				highestCount = attributeCount;
				outAttribute = attributes[i];
			}
		}
		
		return outAttribute;
	}
	
	public int GetAttributeLevel( string attribute )
	{
		if (attribute == null)
	    {
	      return 0;
	    }
		
		int attributePoints = GetItemCount(attribute);
		
		return GameSettings.GetInstance().GetLevelForAttribute(attributePoints);
	}
	
	public int GetGlobalLevel()
	{
		int outLevel = 0;
		int totalAttribute = 0;
		
		string[] attributes = GameSettings.GetInstance().attributesList;
		int[] globalLevels = GameSettings.GetInstance().globalLevels;
		
		if( globalLevels == null || attributes == null )
		{
			return outLevel;
		}
		
		for( int i = 0; i < attributes.Length; i++)
		{
			totalAttribute += GetItemCount( attributes[i] );
		}
		
		outLevel = 0;
		// outLevel ends as the index of the first threshold the total has not reached, or as the
		// array length when all are reached. Example: thresholds 10, 30 and 60 with a total of 35
		// give 2.
		for(; outLevel < globalLevels.Length; outLevel++)
		{
			if(totalAttribute < globalLevels[outLevel])
			{
				break;
			}
		}
		
		return outLevel;
	}
	
	
	public Dictionary<string, int>.Enumerator GetEnumerator()
	{
		// A public GetEnumerator lets callers foreach over the manager itself to read item and
		// count pairs.
		return _inventory.GetEnumerator();
	}
}
