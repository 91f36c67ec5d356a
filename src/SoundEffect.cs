using System;
using UnityEngine;

/// <summary>
/// Per-playback wrapper around an AudioSource. Name and Length read through the assigned clip, and
/// Source must have a clip for them.
/// </summary>
[Serializable]
public class SoundEffect : MonoBehaviour
{
    /// <summary>
    /// The audio source that will be used to.
    /// </summary>
    [SerializeField]
    private AudioSource audioSource;

    /// <summary>
    /// The audioSource's original volume.
    /// </summary>
    [SerializeField]
    private float originalVolume;

    /// <summary>
    /// The duration.
    /// </summary>
    [SerializeField]
    private float duration;

    /// <summary>
    /// The playback position of the sample.
    /// </summary>
    [SerializeField]
    private float playbackPosition;

    /// <summary>
    /// The audioSource's time.
    /// </summary>
    [SerializeField]
    private float time;

    /// <summary>
    /// The callback that gets invoked when the effect stopped playing.
    /// </summary>
    [SerializeField]
    private Action callback;

    /// <summary>
    /// Whether the clip is a singleton.
    /// </summary>
    [SerializeField]
    private bool singleton;

    /// <summary>
    /// Gets the audio source's name.
    /// </summary>
    /// <value>The name.</value>
    public string Name
    {
        get { return this.audioSource.clip.name; }
    }

    /// <summary>
    /// Gets the length of the track in seconds.
    /// </summary>
    /// <value>The length.</value>
    public float Length
    {
        get { return this.audioSource.clip.length; }
    }

    /// <summary>
    /// Gets the elapsed playback time in seconds of the track.
    /// </summary>
    public float PlaybackPosition
    {
        get { return this.audioSource.time; }
    }

    /// <summary>
    /// Source of the audio.
    /// </summary>
    public AudioSource Source
    {
        get { return this.audioSource; }
        set { this.audioSource = value; }
    }

    /// <summary>
    /// The audioSource's original volume.
    /// </summary>
    public float OriginalVolume
    {
        get { return this.originalVolume; }
        set { this.originalVolume = value; }
    }

    /// <summary>
    /// Gets or sets the duration.
    /// </summary>
    /// <value>The duration.</value>
    public float Duration
    {
        get { return this.duration; }
        set { this.duration = value; }
    }

    /// <summary>
    /// Gets or sets the time.
    /// </summary>
    /// <value>The time.</value>
    public float Time
    {
        get { return this.time; }
        set { this.time = value; }
    }

    /// <summary>
    /// Gets the normalised time.
    /// </summary>
    /// <value>The normalised time.</value>
    public float NormalisedTime
    {
        get { return this.Time / this.Duration; }
    }

    /// <summary>
    /// Gets or sets the callback that gets invoked when the effect stopped playing.
    /// </summary>
    public Action Callback
    {
        get { return this.callback; }
        set { this.callback = value; }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the clip is a singleton or not.
    /// </summary>
    public bool Singleton
    {
        get { return this.singleton; }
        set { this.singleton = value; }
    }
}
