/*
 * Defines the base class every lucky block event extends and the context passed to it, which holds
 * the opening player and the block position. Subclasses supply identity, category, default weight
 * and Execute, and can narrow eligibility through CanRun or RequiresAllClients.
 */
using BepInEx.Configuration;
using UnityEngine;

public class LuckyEventContext
{
    public PlayerAvatar Opener;
    public Vector3 BlockPos;
}

public abstract class LuckyEvent
{
    internal ConfigEntry<float> ConfigWeight;
    public abstract string Id { get; }
    public abstract string Label { get; }
    public abstract LuckyEventCategory Category { get; }
    public abstract float DefaultWeight { get; }
    public virtual bool RequiresAllClients => false;
    public virtual bool CanRun(LuckyEventContext ctx) => true;
    public abstract void Execute(LuckyEventContext ctx);

    /// <summary>
    /// The registry binds ConfigWeight; until it does, DefaultWeight applies, and a negative config
    /// value clamps to 0.
    /// </summary>
    public float BaseWeight => ConfigWeight != null ? Mathf.Max(0f, ConfigWeight.Value) : DefaultWeight;
    /// <summary>
    /// The effective weight is scaled by the category multiplier, so a base of 3 with a multiplier
    /// of 2 gives 6.
    /// </summary>
    public float Weight => BaseWeight * CategoryWeights.Get(Category);
}
