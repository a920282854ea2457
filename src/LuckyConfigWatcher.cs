using REPOLib.Modules;
using UnityEngine;

/// <summary>
/// Periodically forwards pending save requests to LuckyProfileStore and re-applies the
/// active profile if it changed.
/// </summary>
public class LuckyConfigWatcher : MonoBehaviour
{
	private float _timer = 0f;

	// Check once per half second rather than every frame.
	private const float TICK = 0.5f;

	private void Update()
	{
		// Unscaled time, so the tick keeps running while the game's time scale is zero.
		_timer += Time.unscaledDeltaTime;
		if (_timer < TICK)
			return;
		// Resets to zero instead of subtracting TICK; any time past 0.5 s is dropped, which is
		// fine for a coarse poll.
		_timer = 0f;

		// Saving is handled before applying, so a pending save records the current values before a
		// profile change can overwrite them.
		LuckyProfileStore.HandleSaveRequest();
		LuckyProfileStore.ApplyIfChanged();
	}
}
