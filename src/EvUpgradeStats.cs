/// <summary>
/// Five upgrade events that differ only in data. Each one supplies an Id, a label, the upgrade name
/// string handed to EvUpgradeBase through UpgradeName, and a default weight: 2.5 for jump, stamina
/// and health, and 2 for strength and range. Category and Execute are not overridden here, so they
/// come from EvUpgradeBase. The registry finds concrete event classes by reflection, so another
/// subclass like these is picked up with no other change.
/// </summary>
public class EvUpgradeJump : EvUpgradeBase
{
    public override string Id => "UpgradeJump"; public override string Label => "Moon Boots — Extra Jump +1"; protected override string UpgradeName => "ExtraJump";
    public override float DefaultWeight => 2.5f;
}
public class EvUpgradeStamina : EvUpgradeBase
{
    public override string Id => "UpgradeStamina"; public override string Label => "Iron Lungs — Stamina +1"; protected override string UpgradeName => "Stamina";
    public override float DefaultWeight => 2.5f;
}
public class EvUpgradeHealth : EvUpgradeBase
{
    public override string Id => "UpgradeHealth"; public override string Label => "Vitality — Max Health +1"; protected override string UpgradeName => "Health";
    public override float DefaultWeight => 2.5f;
}
public class EvUpgradeStrength : EvUpgradeBase
{
    public override string Id => "UpgradeStrength"; public override string Label => "Strong Arms — Grab Strength +1"; protected override string UpgradeName => "Strength";
    public override float DefaultWeight => 2f;
}
public class EvUpgradeRange : EvUpgradeBase
{
    public override string Id => "UpgradeRange"; public override string Label => "Long Reach — Grab Range +1"; protected override string UpgradeName => "Range";
    public override float DefaultWeight => 2f;
}
