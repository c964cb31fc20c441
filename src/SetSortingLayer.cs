/*
 * Sets the sorting layer of this object's renderer once at Start, from the editable field.
 */
using UnityEngine;

public class SetSortingLayer : MonoBehaviour
{
    public string sortingLayer = "Particles";

    // Use this for initialization
    void Start()
    {
        GetComponent<ParticleSystem>().GetComponent<Renderer>().sortingLayerName = sortingLayer;
    }
}
