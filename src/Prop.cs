/*
 * Holds a prop's sprite renderer, animator and key, fires its bounce animation trigger, and finds
 * a live prop in the scene by its key.
 */
using UnityEngine;

/**
 * Defines prop properties.
 */
public class Prop : MonoBehaviour {
	
	public SpriteRenderer oSpriteRenderer;
	public Animator oAnimator;

	public string Key { get; set; }
	public string BundleRef { get; set; }
	
	private void Start() {
	
	}
	
	/**
	 * Triggers the prop's bounce animation.
	 */
	public void TriggerAnimation() {
		oAnimator.SetTrigger("bounce");
	}

	public static Prop FindPropByKey( string key ) {
		GameObject[] objects = GameObject.FindGameObjectsWithTag("Prop");
		for( int i = 0; i < objects.Length; i++ ) {
			// Inactive objects are skipped, so only props active in the hierarchy can match; the
			// first match wins and null means none was found.
			if( objects[i].activeInHierarchy ) {
				Prop prop = objects[i].GetComponent<Prop>();
				if( prop != null && prop.Key == key ) {
					return prop;
				}
			}
		}
		return null;
	}
}
