/*
 * Holds a list of tap images and an index; its Start, Update and ShowTap bodies are empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class PlayerTapController : MonoBehaviour {

    public List<GameObject> tapImages;
    int index;

	void Start () {
		
	}
	
	void Update () {
		
	}

	public void ShowTap()
    {

    }
}
