/*
 * Unlucky event, weight 3, that can run with at least two loose valuables and destroys the one
 * with the lowest positive value.
 */
using UnityEngine;

public class EvTaxman : LuckyEvent
{
    public override string Id => "Taxman"; public override string Label => "The Taxman — cheapest valuable repossessed"; 
    public override LuckyEventCategory Category => LuckyEventCategory.Unlucky; public override float DefaultWeight => 3f;
    public override bool CanRun(LuckyEventContext ctx) => EventHelpers.GetLooseValuables(false).Count > 1;
    public override void Execute(LuckyEventContext ctx)
    {
        ValuableObject cheapest = null; float best = float.MaxValue;
        foreach (var v in EventHelpers.GetLooseValuables(false))
        {
            float val = EventHelpers.GetValuableValue(v);
            // Values of zero or less are never picked; because the comparison is strict, the first
            // valuable listed wins a tie.
            if (val > 0f && val < best) { best = val; cheapest = v; }
        }
        if (cheapest != null) EventHelpers.DestroyValuable(cheapest);
    }
}
