/*
 * Each MuteUnmute call flips global listener volume between zero and full, starting unmuted.
 */
using UnityEngine;

public class MuteAudio : MonoBehaviour {

	bool isMuted;

    public void MuteUnmute(){
        if(!isMuted){
            AudioListener.volume = 0;
        } else {
            AudioListener.volume = 1;
        }
        isMuted = !isMuted;
    }
}
