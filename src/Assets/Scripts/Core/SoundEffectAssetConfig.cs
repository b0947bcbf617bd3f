/// <summary>
/// Names of the sound effects SoundEffectManager loads from Resources/Sound/, for use with nameof.
/// </summary>
public enum SoundEffectAssetConfig
{
    /// <summary>
    /// Must match a name preloaded by SoundEffectManager. An unknown name makes playOnce throw
    /// KeyNotFoundException.
    /// </summary>
    PlacePipe,
}
