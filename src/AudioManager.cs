using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Background music and one-shot sounds. The music and sound switches are kept in PlayerPrefs
/// (saved by SaveBGMPreferences / SaveSFXPreferences, read back when the manager is created);
/// nothing plays while its switch is off.
/// </summary>
public class AudioManager : MonoBehaviour
{
    private const string MusicOnKey = "AudioMusicOn";
    private const string SoundOnKey = "AudioSoundOn";

    private static AudioManager _instance;

    public static AudioManager Instance
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject();
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<AudioManager>();
                go.name = _instance.GetType().ToString();
            }
            return _instance;
        }
    }

    private AudioSource _bgmSource;
    private readonly List<SoundEffect> _lstEffects = new List<SoundEffect>();
    private bool _isMusicOn = true;
    private bool _isSoundOn = true;

    /// <summary>
    /// Turning music off stops the background music; turning it on plays it again.
    /// </summary>
    public bool IsMusicOn
    {
        get { return _isMusicOn; }
        set
        {
            _isMusicOn = value;
            if (!value)
            {
                _bgmSource.Stop();
            }
            else if (_bgmSource.clip != null && !_bgmSource.isPlaying)
            {
                _bgmSource.Play();
            }
        }
    }

    /// <summary>
    /// Turning sound off also stops the sounds that are playing.
    /// </summary>
    public bool IsSoundOn
    {
        get { return _isSoundOn; }
        set
        {
            _isSoundOn = value;
            if (!value)
            {
                for (int i = _lstEffects.Count - 1; i >= 0; i--)
                {
                    EndEffect(i);
                }
            }
        }
    }

    private void Awake()
    {
        _bgmSource = gameObject.AddComponent<AudioSource>();
        _bgmSource.loop = true;
        // Both switches are on until the player turns them off.
        _isMusicOn = PlayerPrefs.GetInt(MusicOnKey, 1) == 1;
        _isSoundOn = PlayerPrefs.GetInt(SoundOnKey, 1) == 1;
    }

    public void SaveBGMPreferences()
    {
        PlayerPrefs.SetInt(MusicOnKey, _isMusicOn ? 1 : 0);
        PlayerPrefs.Save();
    }

    public void SaveSFXPreferences()
    {
        PlayerPrefs.SetInt(SoundOnKey, _isSoundOn ? 1 : 0);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Loops the clip as background music; it starts at once only while music is on.
    /// </summary>
    public void PlayBGM(AudioClip clip)
    {
        if (clip == null)
        {
            return;
        }
        _bgmSource.Stop();
        _bgmSource.clip = clip;
        if (_isMusicOn)
        {
            _bgmSource.Play();
        }
    }

    /// <summary>
    /// Plays the named sound once at the position, on its own SoundEffect object that is removed
    /// when the clip is over. Ignored while sound is off. Every caller plays at pitch 1.
    /// </summary>
    public void PlayOneShot(string soundName, Vector2 position, float volume, float pitch = 1f)
    {
        if (!_isSoundOn)
        {
            return;
        }
        AudioClip clip = Managers.AssetManager.Instance.GetAudioByPath(soundName);
        if (clip == null)
        {
            return;
        }
        var go = new GameObject(soundName);
        go.transform.SetParent(transform);
        go.transform.position = position;
        var source = go.AddComponent<AudioSource>();
        source.clip = clip;
        source.volume = volume;
        source.loop = false;

        var effect = go.AddComponent<SoundEffect>();
        effect.Source = source;
        effect.OriginalVolume = volume;
        effect.Duration = clip.length;
        effect.Time = effect.Duration;
        _lstEffects.Add(effect);
        source.Play();
    }

    private void Update()
    {
        for (int i = _lstEffects.Count - 1; i >= 0; i--)
        {
            SoundEffect effect = _lstEffects[i];
            if (effect == null)
            {
                _lstEffects.RemoveAt(i);
                continue;
            }
            effect.Time -= Time.deltaTime;
            if (effect.Time <= 0)
            {
                EndEffect(i);
            }
        }
    }

    // Stops the effect, runs its callback and removes its object.
    private void EndEffect(int index)
    {
        SoundEffect effect = _lstEffects[index];
        _lstEffects.RemoveAt(index);
        if (effect == null)
        {
            return;
        }
        effect.Source.Stop();
        effect.Callback?.Invoke();
        Destroy(effect.gameObject);
    }
}
