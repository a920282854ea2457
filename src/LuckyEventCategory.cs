/// <summary>What a roll lands in.</summary>
public enum LuckyEventCategory { Lucky, Unlucky, Chaotic, Wacky }
