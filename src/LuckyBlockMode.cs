/// <summary>Public vs private server mode.</summary>
public enum LuckyBlockMode { PublicServer, PrivateServer }
