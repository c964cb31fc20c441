using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Pools objects for a generic spawner. We might even be able to use this
/// with 3rd party particle systems
/// </summary>
public class ObjectPool : MonoBehaviour {
	
	//Prefabs to Pool
	public GameObject[] objectPrefabs;
	
	//Pools of Objects for each Prefab
	public List<GameObject>[] pooledObjects;
	
	/// <summary>
	/// Per-prefab starting counts by index; prefabs past the end of this array use
	/// defaultBufferAmount.
	/// </summary>
	public int[] amountToBuffer;
	public int defaultBufferAmount = 3;
	
	//Objects that should never be parented (to the ObjectPool)
	//ASTART-RELATED
	public GameObject[] DoNotParent;

    //Setup the root GameObject
	protected GameObject containerObject;
	
	//Enforce Singleton Pattern
	protected ObjectPool() {}
	
	//Singleton Instance
	private static ObjectPool _instance = null;
	
	//Singleton Getter
	public static ObjectPool GetInstance() {
		return _instance;
	}
	
	//MonoBehavior Functions
	protected void Awake()	{
		
		//Enforce singleton
		if(_instance != null && _instance != this) {
			Destroy(this.gameObject);
			return;
		}
		_instance = this;
	}
	
    void Start()
    {
        // Holds inactive pooled objects so they sit apart in the hierarchy.
        containerObject = new GameObject("ObjectPool");

        //Loop through the object prefabs and make a new list for each one.
        //We do this because the pool can only support prefab objects that are
        //the same -- if you try to pool different objects that have different
        //components, this will throw errors.
        pooledObjects = new List<GameObject>[objectPrefabs.Length];

        int i = 0;
        foreach (GameObject objectPrefab in objectPrefabs)
        {
            pooledObjects[i] = new List<GameObject>();

            int bufferAmount;

            if (i < amountToBuffer.Length)
                bufferAmount = amountToBuffer[i];
            else
                bufferAmount = defaultBufferAmount;

            for (int n = 0; n < bufferAmount; n++)
            {
                GameObject newObj = Instantiate(objectPrefab);
				// Copies are renamed to the prefab name because pool lookups match by name, and
				// Instantiate would add "(Clone)".
				newObj.name = objectPrefab.name;
				DontDestroyOnLoad(newObj);
                PoolObject(newObj);
            }

            i++;
        }

    }

    public GameObject GetObjectForType(string objectType, bool onlyPooled = false)
    {

        for (int i = 0; i < objectPrefabs.Length; i++)
        {
            GameObject prefab = objectPrefabs[i];

            // The first prefab whose name matches wins, so prefab names must be unique.
            if (prefab.name == objectType)
            {

                if (pooledObjects[i].Count > 0)
                {
                    GameObject pooledObject = pooledObjects[i][0];
                    pooledObjects[i].RemoveAt(0);

                    // Objects in DoNotParent are returned as they stand, neither unparented nor
                    // activated.
                    if (ShouldParent(pooledObject))
                    {
                        pooledObject.transform.parent = null;
                        pooledObject.SetActive(true);
                    }

                    return pooledObject;
                }
                else if (!onlyPooled)
                {
                    GameObject go = Instantiate(prefab);
                    go.name = prefab.name;
				    DontDestroyOnLoad(go);
                    return go;
                }

                break;
            }
        }

        return null;
    }
	
    public int GetNumObjectsForType(string objectType) {
		for (int i = 0; i < objectPrefabs.Length; i++)
        {
			GameObject prefab = objectPrefabs[i];

            if (prefab.name == objectType)
            {
				// Reports the configured starting size, not how many objects are free right now.
				return i < amountToBuffer.Length ? amountToBuffer[i] : defaultBufferAmount;
            }
		}
		return 0;
	}

    public void PoolObject(GameObject obj)
    {
		if (obj == null) { //Invalid Operation
			return;
		}
		
        for (int i = 0; i < objectPrefabs.Length; i++)
        {
            // Objects whose name matches no prefab are ignored and stay in the scene.
            if (objectPrefabs[i].name == obj.name)
            {
                if (ShouldParent(obj))
                {
                    obj.transform.parent = containerObject.transform;
                    obj.SetActive(false);
                }

                // Nothing stops the same object being added twice, which would let it be handed
                // out twice.
                pooledObjects[i].Add(obj);
                return;
            }
        }
    }

    public void DebugPrintPoolSizes()
    {
        Debug.Log("=== Object Pool Count ===");
        for (int i = 0; i < pooledObjects.Length; i++)
        {
            Debug.Log(objectPrefabs[i].name + ": " + pooledObjects[i].Count);
        }
        Debug.Log("=========================");
    }
	
	public bool IsPooled(string name)
	{
		for (int i = 0; i < objectPrefabs.Length; i++)
        {
            if (objectPrefabs[i].name == name)
            {
                return true;
            }
        }
		return false;
	}
	
	//ASTART-RELATED
	private bool ShouldParent(GameObject obj) {
		bool shouldParent = true;
		for(int i = 0; i < DoNotParent.Length; i++) {
			if(DoNotParent[i].name == obj.name) {
				shouldParent = false;
				break;
			}
		}
		return shouldParent;
	}
	
	public void ReparentObject(GameObject obj) {
		obj.transform.parent = containerObject.transform;
	}
}
