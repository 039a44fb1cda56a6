/*
 * Keeps the first instance across scene loads and destroys any later copy.
 */
using UnityEngine;
public class SingletonTemplate : MonoBehaviour {
	public static SingletonTemplate instance = null;

    protected SingletonTemplate () {}
	
	void Awake () {
		if (instance == null) {
			instance = this;
			DontDestroyOnLoad (gameObject);
		} 
		else if (instance != this) {
			Destroy (gameObject);

		}
	}
}
