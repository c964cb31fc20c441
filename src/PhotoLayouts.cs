using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Root of the deserialized photo data. The list is keyed by photo identifier, and poses maps a
/// character key to the animator states it may use.
/// </summary>
public class PhotoLayoutDefinition {
	public Dictionary<string, PhotoDefinition> list;
	public Dictionary<string, string[]> poses;
}

public class PhotoDefinition {
	// icon for the photographs in the virtual inventory that represent
	public string inventoryIcon;
	
	public string caption;
	public string preview;

	// The Wallpaper of this photo (these become the background)
	public string wallpaper;
	
	// this maps out the characters in the photo up. We need these to set the positions and animations positions.
	public Dictionary<string, string> characters;


	// if we don't have a slot for a character in the definition above, these are backup positions!
	public Dictionary<string, Vector3> positions;
	/// <summary>
	/// Per-character scales. When a character has no entry here, it is drawn at unit scale.
	/// </summary>
	public Dictionary<string, Vector3> scales;


	// the props in this photo
	public RoomDef.PropDef[] props;
}


public class Photos {
	private PhotoLayoutDefinition _definition;
	public Photos( string raw ) {
		_definition = ResourceManager.DeserializeFromBuffer<PhotoLayoutDefinition>( raw );
	}
	/// <summary>
	/// Returns null for an unknown identifier or when the data failed to load.
	/// </summary>
	public PhotoDefinition GetDefinition( string identifier ) {
		PhotoDefinition result = null;
		if( _definition != null && _definition.list != null && _definition.list.ContainsKey(identifier) ) {
			result = _definition.list[identifier];
		}
		return result;
	}
	public int GetNumberOfPhotos() {
		return _definition.list.Count;
	}
	public Dictionary<string, PhotoDefinition>.Enumerator GetEnumerator() {
		return _definition.list.GetEnumerator();
	}

	/// <summary>
	/// Random.Range with int arguments excludes its maximum, so the index runs from 0 to Length −
	/// 1. Returns null when the character has no poses.
	/// </summary>
	public string GetRandomPoseFor( string character ) {
		if( _definition.poses.ContainsKey( character ) && _definition.poses[ character ].Length > 0 ) {
			int randomIndex = UnityEngine.Random.Range( 0, _definition.poses[ character ].Length );
			return _definition.poses[ character ][ randomIndex ];
		}
		return null;
	}
}
