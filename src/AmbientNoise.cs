/*
 * Cross-fades an AudioSource between a day clip and a night clip according to
 * DayNight.percentageOfDay. Update picks the wanted clip each frame and starts TransitionNoise,
 * which fades out, swaps the clip and fades back in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AmbientNoise : MonoBehaviour
{
    public DayNight dayNightScript;
    AudioSource audioSource;
    public AudioClip dayNoise;
    public AudioClip nightNoise;
    /// <summary>
    /// Set while a fade runs and cleared only at the end of TransitionNoise, so Update never starts
    /// a second, overlapping coroutine.
    /// </summary>
    private bool startedTransition;

    void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        // Day covers values above 0 up to .8, so at exactly 0 neither branch fires and the current
        // clip keeps playing.
        if(!startedTransition && dayNightScript.percentageOfDay > 0 && dayNightScript.percentageOfDay <= .8f && audioSource.clip != dayNoise)
        {
            startedTransition = true;
            StartCoroutine(TransitionNoise(dayNoise));
        }
        if(!startedTransition && dayNightScript.percentageOfDay > .8f && audioSource.clip != nightNoise)
        {
            startedTransition = true;
            StartCoroutine(TransitionNoise(nightNoise));
        }
    }

    IEnumerator TransitionNoise(AudioClip noise)
    {
        // Steps of .01 every .2 seconds: from volume 1.0 that is about 98 steps, roughly 20
        // seconds, before the clip swaps.
        while(audioSource.volume > .02f)
        {
            audioSource.volume -= .01f;
            yield return WaitFor.Seconds(.2f);
        }
        audioSource.Stop();
        audioSource.clip = noise;
        audioSource.Play();
        while(audioSource.volume < .98f)
        {
            audioSource.volume += .01f;
            yield return WaitFor.Seconds(.2f);
        }
        startedTransition = false;
    }
}
