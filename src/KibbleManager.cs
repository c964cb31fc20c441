/*
 * Singleton holding the kibble types set up in the inspector. GetDef scans them in order and
 * returns the first entry whose type matches, or null, which Kibble treats as an unknown type.
 * PoolAll returns every Kibble in the scene to the pool without crediting it, while
 * CollectAllImmediate credits each one at once, without effects.
 */
using UnityEngine;

public class KibbleManager : MonoBehaviour
{
	[System.Serializable]
	public class KibbleDef
	{
		public string type;
		public Sprite kibbleSprite;
		
		public string uiSpriteName()
		{
			return kibbleSprite.name;
		}
	}
	
	public KibbleDef[] supportedTypes;
	
	protected KibbleManager(){}
	public static KibbleManager GetInstance()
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
	}
	
	public KibbleDef GetDef( string type )
	{
		for( int i = 0; i < supportedTypes.Length; i++ )
		{
			if( type == supportedTypes[i].type )
			{
				return supportedTypes[i];
			}
		}
		
		return null;
	}
	
	private static KibbleManager _instance;
	
	public static void PoolAll()
	{
		Kibble[] kibbleArr = FindObjectsOfType<Kibble>();
		
		for( int i = 0; i < kibbleArr.Length; ++i )
		{
			ObjectPool.GetInstance().PoolObject( kibbleArr[i].gameObject );
		}
	}
	
	public static void CollectAllImmediate()
	{
		Kibble[] kibbleArr = FindObjectsOfType<Kibble>();
		
		for( int i = 0; i < kibbleArr.Length; ++i )
		{
			kibbleArr[i].Collect( true );
		}
	}
}
