/*
 * Holds one assigned audio clip as data and has no behavior of its own.
 */
using UnityEngine;

public class MusicTrigger : MonoBehaviour {

	public AudioClip song;
}
