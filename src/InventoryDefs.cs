/*
 * Holds per-item display settings keyed by item id, built by Load from raw text through
 * ResourceManager's deserializer. InventoryManager reads names, sprites, textures, colours and
 * start amounts from it.
 */
using System.Collections.Generic;

public class InventoryDefs
{
	public class InventoryDef
	{
		public string displayName;
		public string displayNameSingular;
		public int startAmount;
		
		public string UISprite;
		public string UITexture;
		
		public string color;
	}
	
	public Dictionary<string, InventoryDef> inventoryDefs;
	

	
	public static InventoryDefs Load( string raw )
	{
		return ResourceManager.DeserializeFromBuffer<InventoryDefs>( raw );
	}
}
