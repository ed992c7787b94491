/*
 * Plays sound effects and background music from clips loaded out of Resources/Music, indexed by
 * clip name. Init must run before Play, RandomPlay or Pause, because it fills the dictionary and
 * finds the two AudioSources by GameObject name. Effects go to one source and background music to
 * the other. A few named effect clips briefly mute the background source while they play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Music : MonoBehaviour {

    Dictionary<string, AudioClip> dic;

    AudioSource source;
    AudioSource BGsource;
    public void Init() {
        dic = new Dictionary<string, AudioClip>();
        AudioClip[] acs = Resources.LoadAll<AudioClip>("Music");
        source = GameObject.Find("Cube").GetComponent<AudioSource>();
        BGsource = GameObject.Find("Cube (1)").GetComponent<AudioSource>();
        for(int i = 0; i < acs.Length; i++) {
            // Add throws if two clips share a name.
            dic.Add(acs[i].name, acs[i]);
        }
    }

    public void Play(string clipName, bool bg = false) {
        if (bg) {
            // The indexer throws KeyNotFoundException for an unknown clip name; the same applies
            // to the effect branch.
            BGsource.clip = dic[clipName];
            BGsource.Play();
        } else {
            source.clip = dic[clipName];
            if(clipName == "新一天开始" || clipName == "魔盒亏损" || clipName == "魔盒盈利") {
                // Mutes the background for the clip length minus half a second; for a 3 s clip
                // that is 2.5 s.
                StartCoroutine(WaitBG(source.clip.length - 0.5f));
            }
            source.Play();
        }
    }

    IEnumerator WaitBG(float time) {
        BGsource.mute = true;
        yield return new WaitForSeconds(time);
        BGsource.mute = false;
    }

    public IEnumerator RandomPlay() {
        // The integer Range(0, 2) returns 0 or 1, so each track has an even chance.
        AudioClip ac = dic[UnityEngine.Random.Range(0, 2) == 1 ? "游戏内音乐01" : "游戏内音乐02"];
        Play(ac.name, true);
        yield return new WaitForSeconds(ac.length);
        // Restarts itself once the track has finished, so background music loops until the
        // coroutine is stopped.
        StartCoroutine(RandomPlay());
    }

    /// <summary>
    /// Affects only the effect source: 0 stops it, 1 unmutes it, 2 mutes it, and any other value
    /// does nothing.
    /// </summary>
    public void Pause(int state) {
        if(state == 0) {
            source.Stop();
        } else if(state == 1) {
            source.mute = false;
        } else if (state == 2) {
            source.mute = true;
        }
    }
}
