/*
 * Keeps a pooled sound tied to one occupant by its ID, and Init must run before Update because
 * Update reads the setting that Init stores. Each frame Update looks the occupant up again, so the
 * object despawns as soon as the ID no longer resolves or the world is gone. While the condition
 * holds it starts the sound, and it stops the sound once the condition fails.
 */
using Lean.Pool;
using UnityEngine;

/// <summary>
/// A sound that stays with an occupant (OccupantSettings.AlwaysActiveEffects): it plays at the
/// occupant while the effect's condition holds and goes back to the pool once the occupant is
/// gone.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class OccupantSoundEffect : MonoBehaviour
{
    public AudioSource Source;

    private FieldOccupantID _occupantId;
    private OccupantSoundEffectSetting _setting;
    /// <summary>
    /// A non-looping sound plays at most once per Init, and Init clears this flag because pooled
    /// instances are reused.
    /// </summary>
    private bool _played;

    public void Init(FieldOccupant occupant, OccupantSoundEffectSetting setting)
    {
        _occupantId = occupant.ID;
        _setting = setting;
        _played = false;
        transform.position = occupant.Position.ToWorldPosition;

        if (Source == null)
            Source = gameObject.GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();

        var sound = setting.SoundEffect;
        Source.loop = setting.Loop;
        // A missing sound or an empty clip list leaves the clip null.
        Source.clip = sound != null && sound.Clips != null && sound.Clips.Length > 0 ? sound.Clips[Random.Range(0, sound.Clips.Length)] : null;
        Source.volume = sound != null ? sound.Volume : 1f;
        Source.outputAudioMixerGroup = sound != null ? sound.Group : null;
    }

    public void Update()
    {
        var world = Game.Data.World;
        if (world == null || !WorldUtil.GetFieldOccupant(world, _occupantId, out FieldOccupant occupant))
        {
            Source.Stop();
            LeanPool.Despawn(gameObject);
            return;
        }

        var active = _setting.ConditionSetting == null || _setting.ConditionSetting.IsValid(occupant);
        // A looping sound restarts whenever it is active and silent, but a one-shot sound stays
        // silent after its first play, even if the condition goes false and then true again.
        if (active && !Source.isPlaying && (_setting.Loop || !_played))
        {
            Source.Play();
            _played = true;
        }
        else if (!active && Source.isPlaying)
            Source.Stop();
    }
}
