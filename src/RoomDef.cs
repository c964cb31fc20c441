using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/*
 * [0,0] is the top left tile
 * [*,0] is the top wall
 * [0,*] is the left wall
 * 
 * (13,-3) is the front door
 */
public class RoomDef {
	//the starting tile for the material
	public string map;
	//empty, course, referee, boxer, trainer, lawyer, doctor, inventor, taok, rd, glue, adventurer
	public string preview;
	public string music;
	public string questLock;
	public string displayName;

	public string wallpaper;
	public string wallpaperleft;
	public string wallpaperright;
	public string flooring;
	public string ceiling;

	public Vector3 scale;
	//position of the player
	public Vector3 player;
	//the activity buttons in the room
	//the name of each activity and its position
	public Dictionary<string, Vector3> activities;
	//positions of the characters (NPCs)
	public Dictionary<string, Vector3> characters;
	//props are the non-character sprites high up in the 3D space
	//z is the depth
	//for now animated means it has a shadow and scales
	public PropDef[] props;
	public TapDef[] taps;
	//points for checking if the player is within range
	//test locations
	public LocationDef[] locations;
	//list of available purchases
	public PurchaseDef[] stock;
	//where you're returned to when the room is not in the city
	//[0,0] is bottom left tile
	public Vector2 exitCity;
	//the position of which city tile the store icon goes on
	//[0,0] is top left tile
	public Vector2 storeIcon;

	public bool comingSoon;

	public class PropDef {
		public string asset;
		public Vector3 pos;
		public Vector3 rot = Vector3.zero;
		public Vector2 scale = Vector2.one;
		public string color;
		public int depth;
		public bool animated;
		public string prop;
	}

	public class TapDef {
		public string asset;
		public Vector3 pos;
	}

	//this is the quantity of a given item behind a given paywall
	//set the quantity to 0 if you need to unlock it
	public class PurchaseDef {
		//the id of the item from the inventory
		public string item;
		//quantity is based on the global purchase rate
		public int global;
		//mult can be used as a supplement to the global purchase rate
		public float mult;
		//set the quantity of the item numerically
		public int delta;
		//currency item
		public string currency;
	}

	public class LocationDef {
		public string room;
		public string asset;
		public Vector3 pos;
		//rotation is only used for getting the icon sprite
		public Vector3 rot = Vector3.zero;
		public bool dev;
	}
}

/*
 * Manages the set of data that defines all rooms
 */
public class Rooms {

	private Dictionary<string, RoomDef> _list;
	
	/// <summary>
	/// raw holds the serialized dictionary of room definitions keyed by room identifier.
	/// </summary>
	public Rooms(string raw) {
		_list = ResourceManager.DeserializeFromBuffer<Dictionary<string, RoomDef>>(raw);
	}
	//use when needed
	public RoomDef GetDefinition(string identifier) {
		RoomDef ret = null;
		// Returns null, without throwing, when the list is missing or the identifier is unknown.
		if (_list != null && _list.ContainsKey(identifier)) {
			ret = _list[identifier];
		}
		return ret;
	}
	
	public string Serialize() {
		return ResourceManager.SerializeFromObject(_list);
	}

	/// <summary>
	/// Searches every room's stock for the item ID. Returns null when no room stocks it.
	/// </summary>
	public string LocateClothingItem(string clothingID) {
		string ret = null;
		if (_list != null) {
			string[] keys = _list.Keys.ToArray();
			for (int i = 0; i < keys.Length; i++) {
				if (_list[keys[i]].stock != null) {
					for (int j = 0; j < _list[keys[i]].stock.Length; j++) {
						if (clothingID == _list[keys[i]].stock[j].item) {
							ret = keys[i];
							// This break leaves only the inner loop. If several rooms stock the
							// item, the last match in key order is returned.
							break;
						}
					}
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// A public GetEnumerator lets foreach iterate a Rooms directly, yielding identifier and
	/// definition pairs.
	/// </summary>
	public Dictionary<string, RoomDef>.Enumerator GetEnumerator() {
		return _list.GetEnumerator();
	}
}
