/*
 * Plays layered music and environment loops, crossfading from whatever was playing before. Music
 * and environment each own a list of AudioSources spawned from a prefab under this object.
 * Starting a new setting fades the old sources to silence, destroys them, and spawns one source
 * per layer. When a setting has intro layers, those play once from now. The looping layers are
 * scheduled on the audio DSP clock to begin when the first intro clip ends. The public entry
 * points skip the rebuild when the requested setting already matches the current one.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class MusicPlayer : MonoBehaviour
{
    public AudioSource MusicSourcePrefab;
    public bool PlayDefaultMusic;
    public MusicSetting DefaultMusic;

    private MusicSetting _currentMusic;
    private MusicSetting _currentEnvLoop;

    private List<AudioSource> _audioSourcesMusic;
    private List<AudioSource> _audioSourcesEnvironment;

    public void Start()
    {
        if (PlayDefaultMusic)
            PlayMusic(DefaultMusic);
    }

    public void PlayBiomeMusic(MusicSetting musicSetting, MusicSetting environmentSetting)
    {
        // Music and environment are compared and restarted independently, so changing only the
        // environment loop leaves the music playing untouched.
        if (_currentMusic == null || _currentMusic != musicSetting)
        {
            _currentMusic = musicSetting;
            PlayMusic(ref _audioSourcesMusic, musicSetting);
        }
        if (_currentEnvLoop == null || _currentEnvLoop != environmentSetting)
        {
            _currentEnvLoop = environmentSetting;
            PlayMusic(ref _audioSourcesEnvironment, environmentSetting);
        }
    }

    public void PlayMusic(MusicSetting musicSetting)
    {
        if (_currentMusic == null || _currentMusic != musicSetting)
        {
            _currentMusic = musicSetting;
            PlayMusic(ref _audioSourcesMusic, musicSetting);
        }
        // Plain music has no environment loop, so a running one is faded out by passing null,
        // which performs only the fade-out half of the private PlayMusic.
        if (_currentEnvLoop != null)
        {
            _currentEnvLoop = null;
            PlayMusic(ref _audioSourcesEnvironment, null);
        }
    }

    public void PlayMusic(MusicSetting musicSetting, float crossFadeTime)
    {
        if (_currentMusic == null || _currentMusic != musicSetting)
        {
            _currentMusic = musicSetting;
            PlayMusic(ref _audioSourcesMusic, musicSetting, crossFadeTime);
        }
        if (_currentEnvLoop != null)
        {
            _currentEnvLoop = null;
            PlayMusic(ref _audioSourcesEnvironment, null, crossFadeTime);
        }
    }

    /// <summary>
    /// A negative overrideCrossFade, the default -1, means the crossfade time from audio settings
    /// is used; 0 or more is used as given. The list is passed by ref because it is replaced by a
    /// new list for the new setting. With a null setting, the old list stays referenced after its
    /// sources are scheduled for destruction.
    /// </summary>
    private void PlayMusic(ref List<AudioSource> audioSources, MusicSetting music, float overrideCrossFade = -1f)
    {
        float crossfade = overrideCrossFade >= 0f ? overrideCrossFade : Game.Settings.AudioSettings.MusicCrossFadeTime;
        if (audioSources != null)
        {
            foreach (var audioSource in audioSources)
            {
                if (audioSource != null)
                {
                    audioSource.DOFade(0f, crossfade);
                    // Destruction comes one second after the fade ends; a crossfade of 2 fades to
                    // zero over 2 s and destroys the object at 3 s.
                    Destroy(audioSource.gameObject, crossfade + 1f);
                }
            }
        }

        if (music != null)
        {
            audioSources = new List<AudioSource>();
            // The intro duration comes from the first intro layer's clip alone and drives the
            // timing of every layer.
            float introDuration = music.HasIntro ? music.IntroLayers.First().Clip.length : 0;

            if (music.HasIntro)
            {
                foreach (var layer in music.IntroLayers)
                {
                    var src = Instantiate(MusicSourcePrefab, transform);
                    src.clip = layer.Clip;
                    src.outputAudioMixerGroup = layer.Group;
                    src.loop = false;
                    src.volume = 0f;
                    src.PlayScheduled(UnityEngine.AudioSettings.dspTime);
                    src.DOFade(layer.Volume, crossfade);
                    // Intro sources stop at DSP time now + introDuration + crossfade, so a 10 s
                    // intro with a 2 s crossfade ends 12 s after the call. FadeDelayed begins
                    // fading them to 0 after 10 s, over IntroCrossFadeTime.
                    src.SetScheduledEndTime(UnityEngine.AudioSettings.dspTime + introDuration + crossfade);
                    audioSources.Add(src);
                    StartCoroutine(FadeDelayed(src, introDuration, 0f, music.IntroCrossFadeTime));
                }
            }

            foreach (var layer in music.Layers)
            {
                var src = Instantiate(MusicSourcePrefab, transform);
                src.clip = layer.Clip;
                src.outputAudioMixerGroup = layer.Group;
                src.loop = true;
                src.volume = 0f;
                if (music.HasIntro)
                {
                    // Loops start on the DSP clock exactly when the intro ends and stay silent
                    // until FadeDelayed raises them to the layer volume over IntroCrossFadeTime,
                    // overlapping the intro's fade-out.
                    src.PlayScheduled(UnityEngine.AudioSettings.dspTime + introDuration);
                    StartCoroutine(FadeDelayed(src, introDuration, layer.Volume, music.IntroCrossFadeTime));
                }
                else
                {
                    // Without an intro the loops start at once and fade in over the general
                    // crossfade while the previous sources fade out.
                    src.Play();
                    src.DOFade(layer.Volume, crossfade);
                }
                audioSources.Add(src);
            }
        }
    }

    IEnumerator FadeDelayed(AudioSource source, float delay, float endValue, float duration)
    {
        // Real time is used rather than scaled game time, so a change of time scale does not shift
        // the fade against the DSP-scheduled playback.
        yield return new WaitForSecondsRealtime(delay);
        source.DOFade(endValue, duration);
    }

    public void FadeAllOutAndDestroy()
    {
        FadeOut(ref _audioSourcesMusic);
        FadeOut(ref _audioSourcesEnvironment);
        // Only this component is destroyed, not its GameObject; FadeOut destroys the sources
        // themselves after 3 seconds.
        Destroy(this);
    }

    public void FadeOut(ref List<AudioSource> audioSources)
    {
        if (audioSources != null)
        {
            foreach (var audioSource in audioSources)
            {
                if (audioSource != null)
                {
                    // The source fades to silence over 2 s, is deactivated when done, and is
                    // destroyed at 3 s; the null check covers the object already being gone when
                    // the tween completes.
                    audioSource.DOFade(0f, 2f).OnComplete(() =>
                    {
                        if (audioSource != null)
                            audioSource.gameObject.SetActive(false);
                    });
                    Destroy(audioSource.gameObject, 3f);
                }
            }
        }
    }
}
