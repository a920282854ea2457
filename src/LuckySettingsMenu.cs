using System.Collections.Generic;
using BepInEx.Configuration;
using UnityEngine;
using REPOLib.Modules;

/// <summary>
/// In-game settings menu, an alternative to the REPOConfig pages. Press the key (default F6,
/// rebindable via config) to open it.
///
/// Three pages, all backed by the real config entries (or the registry), so changes apply
/// immediately:
///
///   Main        — profile, block toggle, edition, spawn distance, block density (up to 1000%),
///                 teleport value loss, and an entry to Events.
///
///   Events pick — reset all event weights, and one slider per category weight. ENTER on a
///                 category opens its event list.
///
///   Events list — reset the category's event weights, and one row per event weight.
///
/// Controls (keyboard only): ↑/↓ navigate; ←/→ adjust values / go back one page. Hold to
/// auto-repeat. Enter activates the selected row.
/// </summary>
public class LuckySettingsMenu : MonoBehaviour
{
	public static LuckySettingsMenu? Instance { get; private set; }

	/// <summary>
	/// The menu's own config entries, bound through BindConfig.
	/// </summary>
	internal static ConfigEntry<bool>? ConfigEnabled;
	internal static ConfigEntry<KeyCode>? ConfigToggleKey;

	/// <summary>
	/// With the entries not yet bound, the menu counts as enabled and F6 is used, so it works
	/// before BindConfig runs.
	/// </summary>
	public static bool Enabled => ConfigEnabled == null || ConfigEnabled.Value;

	public static KeyCode ToggleKey => ConfigToggleKey == null ? KeyCode.F6 : ConfigToggleKey.Value;

	public static void BindConfig(ConfigFile config)
	{
		ConfigEnabled = config.Bind(
			"Menu",
			"Enabled",
			true,
			"Enable the in-game settings menu (an alternative to REPOConfig — same settings, applies instantly, no need to reopen the page to see the result)."
		);

		ConfigToggleKey = config.Bind(
			"Menu",
			"ToggleKey",
			KeyCode.F6,
			"Key that opens/closes the settings menu."
		);
	}

	private bool _open;
	private int _selectedIndex;
	private Page _page = Page.Main;

	private Vector2 _scroll = Vector2.zero;

	private string _status = "";

	private float _statusUntil = -1f;

	// The single category Events is showing; every row below is from this one.
	private LuckyEventCategory _eventsCategory = LuckyEventCategory.Lucky;

	// Refreshed when the Events list page opens.
	private List<LuckyEvent> _eventsCache = new List<LuckyEvent>();

	private enum Page { Main, EventsPick, EventsList }

	private enum RowKind { Slider, ForwardNav, Other }

	private static readonly LuckyEventCategory[] Categories =
	{
		LuckyEventCategory.Lucky,
		LuckyEventCategory.Unlucky,
		LuckyEventCategory.Chaotic,
		LuckyEventCategory.Wacky,
	};

	// Colors.
	private static readonly Color COL_SELECTED = new Color(1f, 0.85f, 0f);
	private static readonly Color COL_NORMAL = Color.white;
	private static readonly Color COL_GOLD = new Color(1f, 0.8f, 0.1f);
	private static readonly Color COL_DIM = new Color(1f, 1f, 1f, 0.4f);
	private static readonly Color COL_GREEN = new Color(0.4f, 1f, 0.4f);

	private const float WIN_W = 420f;
	private const float WIN_H = 560f;
	private const float ROW_H = 22f;
	private const float PAD = 8f;

	private const int FONT_SZ = 12;

	// Held-key auto-repeat. Each key has its own accumulator because they're polled in the same
	// Update(): sharing one timer let a held ↑ steal the delay from ↓/←/→, so only one direction
	// ever repeated at a time.
	private const float HOLD_DELAY = 0.3f; // Initial delay before repeat starts.
	private const float REPEAT_RATE = 0.05f; // Repeat every 50ms.
	private float _upTimer;
	private float _downTimer;
	private float _enterTimer;
	private float _leftTimer;
	private float _rightTimer;

	private GUIStyle? _labelStyle;

	// Main rows: 0 Profile, 1 Blocks, 2 Edition, 3 Max spawn distance, 4 Block density,
	// 5 Teleport value loss, 6 → Events.
	private const int MAIN_ITEMS = 7;

	private int MainItemCount() => MAIN_ITEMS;

	// Events pick rows: back, reset all, then one per category.
	private const int EVENTSPICK_ITEMS = 1 /* back */ + 1 /* reset */ + 4 /* categories */;

	// A list page is [back, reset-category] + one row per event.
	private const int EVENTSLIST_HEADER_ROWS = 2;

	private void Awake()
	{
		// Keeps a single menu: a second component destroys its whole GameObject, not only itself.
		if (Instance != null && Instance != this)
		{
			Destroy(gameObject);
			return;
		}

		Instance = this;
	}

	private void Update()
	{
		// Disabling the menu through config also closes it if it was open, so it does not reappear
		// by itself when re-enabled.
		if (!Enabled)
		{
			if (_open)
				_open = false;
			return;
		}

		if (Input.GetKeyDown(ToggleKey))
		{
			// Opening always starts on Main at row 0. Closing keeps the current page, but the next
			// open resets it anyway.
			_open = !_open;
			if (_open)
				GoTo(Page.Main);
			// Clears the held-key timers so a key already down when the menu opens does not fire a
			// burst of repeats at once.
			ResetTimers();
		}

		if (_open)
		{
			float dt = Time.deltaTime;
			HandleHeld(KeyCode.UpArrow, ref _upTimer, dt, NavigateUp);
			HandleHeld(KeyCode.DownArrow, ref _downTimer, dt, NavigateDown);
			HandleHeld(KeyCode.LeftArrow, ref _leftTimer, dt, HandleLeft);
			HandleHeld(KeyCode.RightArrow, ref _rightTimer, dt, HandleRight);
			// Either Enter key confirms. Both share _enterTimer, so while the keypad Enter is down it
			// alone drives the timer; the main Enter's idle reset would otherwise hold its repeat back.
			if (Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKey(KeyCode.KeypadEnter))
				HandleHeld(KeyCode.KeypadEnter, ref _enterTimer, dt, Activate);
			else
				HandleHeld(KeyCode.Return, ref _enterTimer, dt, Activate);
		}

		// The save runs only after the last change has been idle for more than 0.5 s of unscaled
		// time, so a held slider writes once rather than every repeat.
		if (_profileDirty && Time.unscaledTime - _profileDirtyAt > AUTOSAVE_DEBOUNCE)
		{
			// The flag is cleared before the Custom check, so an adjustment made on a built-in
			// profile is dropped and never saved later.
			_profileDirty = false;
			// Only a Custom slot is saved; built-in profiles are left alone.
			if (LuckyProfileStore.ActiveProfile is not null
				&& LuckyProfileStore.TryGetCustomSlot(LuckyProfileStore.ActiveProfile.Value, out _))
			{
				SetStatus(LuckyProfileStore.SaveCurrentProfileNow());
			}
		}
	}

	private void HandleHeld(KeyCode key, ref float timer, float dt, System.Action action)
	{
		// The first press fires once and arms a 0.3 s delay by setting the timer negative; holding
		// then fires every 0.05 s once the timer crosses zero.
		if (Input.GetKeyDown(key))
		{
			action();
			timer = -HOLD_DELAY;
		}
		else if (Input.GetKey(key))
		{
			timer += dt;
			// Loops so a long frame still fires every repeat it owes: a 0.2 s frame past the delay
			// fires about four times instead of one.
			while (timer >= 0f)
			{
				action();
				timer -= REPEAT_RATE;
			}
		}
		else
		{
			timer = -HOLD_DELAY;
		}
	}

	private void ResetTimers()
	{
		_upTimer = _downTimer = _enterTimer = _leftTimer = _rightTimer = -HOLD_DELAY;
	}

	private void SetStatus(string msg)
	{
		_status = msg;
		_statusUntil = Time.unscaledTime + 4f;
	}

	/// <summary>
	/// Debounced save for the adjust paths: repeated changes are written at most once the keys
	/// have been idle for the debounce window.
	/// </summary>
	private const float AUTOSAVE_DEBOUNCE = 0.5f;
	private bool _profileDirty;
	private float _profileDirtyAt;

	private void MarkProfileDirty()
	{
		_profileDirty = true;
		_profileDirtyAt = Time.unscaledTime;
	}

	private int PageItemCount()
	{
		switch (_page)
		{
			case Page.Main:
				return MainItemCount();
			case Page.EventsPick:
				return EVENTSPICK_ITEMS;
			case Page.EventsList:
				return EVENTSLIST_HEADER_ROWS + _eventsCache.Count;
		}
		return 0;
	}

	private void NavigateUp()
	{
		int count = PageItemCount();
		if (count == 0)
			return;
		_selectedIndex = (_selectedIndex - 1 + count) % count;
		SyncScroll();
	}

	private void NavigateDown()
	{
		int count = PageItemCount();
		if (count == 0)
			return;
		_selectedIndex = (_selectedIndex + 1) % count;
		SyncScroll();
	}

	private void GoTo(Page p)
	{
		if (p == Page.EventsList)
			RefreshEventsCache();
		_page = p;
		_selectedIndex = 0;
		_scroll = Vector2.zero;
		ResetTimers();
	}

	private void GoBack()
	{
		switch (_page)
		{
			case Page.EventsPick:
				GoTo(Page.Main);
				break;
			case Page.EventsList:
				GoTo(Page.EventsPick);
				break;
		}
	}

	private void RefreshEventsCache()
	{
		_eventsCache.Clear();
		foreach (LuckyEvent ev in LuckyEventRegistry.All)
		{
			if (ev.Category == _eventsCategory)
				_eventsCache.Add(ev);
		}
	}

	/// <summary>
	/// On the list page the two header rows come before the scrolled events; a selected index minus
	/// this gives the row inside the scroll view.
	/// </summary>
	private int ScrollHeaderRows() => _page == Page.EventsList ? EVENTSLIST_HEADER_ROWS : 1;

	/// <summary>
	/// Keeps the selected list entry on screen. The last row snaps to the bottom of the range so
	/// it isn't cut off by the window, and the header rows pin the view to the top.
	/// </summary>
	private void SyncScroll()
	{
		// Only the Events list scrolls; the other pages fit inside the fixed 560-pixel window.
		if (_page != Page.EventsList)
			return;

		int headerRows = ScrollHeaderRows();
		// The same height DrawEventsList gives its scroll view.
		float viewportHeight = ScrollViewHeight();
		// Row 2, the first event, sits at offset 0; row 5 sits at 3 * 22 = 66.
		float rowTop = (_selectedIndex - headerRows) * ROW_H;
		float rowBottom = rowTop + ROW_H;
		int lastRow = PageItemCount() - 1;

		if (_selectedIndex < headerRows)
		{
			_scroll.y = 0f; // Cursor is on a header row — keep the header on screen.
		}
		else if (_selectedIndex == lastRow)
		{
			// Snap to the end so the last event isn't cut off by the window.
			_scroll.y = Mathf.Max(0f, lastRow * ROW_H - viewportHeight);
		}
		else
		{
			// Scrolls only as far as needed: up when the row's top is above the view, down when
			// its bottom is below it.
			if (rowTop < _scroll.y) _scroll.y = rowTop;
			if (rowBottom > _scroll.y + viewportHeight) _scroll.y = rowBottom - viewportHeight;
		}
	}

	/// <summary>Top padding, title, two rows and the two-row warning above the Events list's scroll view.</summary>
	private float HeaderHeight() => PAD + 26f + ROW_H * 4;

	/// <summary>560 - 122 - 8 - 40 = 390 pixels: the window less the header, the bottom padding and the footer strip.</summary>
	private float ScrollViewHeight() => (WIN_H - HeaderHeight()) - PAD - 40f;

	/// <summary>
	/// Decides what ←/→ do on the current row. Slider rows adjust a value, ForwardNav rows treat →
	/// as Enter, and any other row makes ← go back.
	/// </summary>
	private RowKind GetRowKind()
	{
		switch (_page)
		{
			case Page.Main:
				// 0 Profile, 1 Blocks, 2 Edition, 3 Max spawn distance, 4 Block density,
				// 5 Teleport value loss, 6 → Events (a forward jump, not a value).
				if (_selectedIndex == 0)
					return RowKind.Slider; // Profile — cycles with ←/→.
				// Blocks and Edition toggle on Enter only; being Other, ← there goes back, which
				// does nothing on Main.
				if (_selectedIndex == 1 || _selectedIndex == 2)
					return RowKind.Other;
				if (_selectedIndex >= 3 && _selectedIndex <= 5)
					return RowKind.Slider;
				if (_selectedIndex == 6)
					return RowKind.ForwardNav;
				return RowKind.Other;
			case Page.EventsPick:
				// Row 0 back, row 1 reset — rows 2+ are the category sliders.
				if (_selectedIndex > 1)
					return RowKind.Slider;
				return RowKind.Other;
			case Page.EventsList:
				// Row 0 back, row 1 reset category, rows 2+ event weights.
				if (_selectedIndex > 1)
					return RowKind.Slider;
				return RowKind.Other;
		}
		return RowKind.Other;
	}

	private void HandleRight()
	{
		switch (GetRowKind())
		{
			case RowKind.Slider: Adjust(1); break;
			case RowKind.ForwardNav: Activate(); break; // Treat → like Enter on forward nav rows.
		}
	}

	private void HandleLeft()
	{
		// Slider rows step down; every other row's ← goes back one page (Main has nothing to go
		// back to, so it's a no-op there).
		if (GetRowKind() == RowKind.Slider)
			Adjust(-1);
		else
			GoBack();
	}

	private void Activate()
	{
		switch (_page)
		{
			case Page.Main: ActivateMain(); break;
			case Page.EventsPick: ActivateEventsPick(); break;
			case Page.EventsList: ActivateEventsList(); break;
		}
	}

	// --- Actions per page ---

	private void ActivateMain()
	{
		switch (_selectedIndex)
		{
			case 1: // Toggle blocks on/off.
				if (LuckyBlockSpawner.ConfigEnabled != null)
				{
					LuckyBlockSpawner.ConfigEnabled.Value = !LuckyBlockSpawner.ConfigEnabled.Value;
					MarkProfileDirty();
				}
				break;
			case 2: // Toggle edition.
				if (ModeManager.EditionConfig != null)
				{
					// The toggle reads ModeManager.IsPrivate rather than the config value. The row
					// label says a restart is required.
					ModeManager.EditionConfig.Value = ModeManager.IsPrivate ? LuckyBlockMode.PublicServer : LuckyBlockMode.PrivateServer;
					MarkProfileDirty();
				}
				break;
			case 6: // → Events.
				GoTo(Page.EventsPick);
				break;
		}
	}

	private void ActivateEventsPick()
	{
		if (_selectedIndex == 0) // ← Back
		{
			GoBack();
			return;
		}

		if (_selectedIndex == 1) // Reset ALL event weights to 0
		{
			ResetAllEventsToZero();
			return;
		}

		// Each category row opens its own event list.
		_eventsCategory = Categories[_selectedIndex - 2];
		GoTo(Page.EventsList);
	}

	private void ResetAllEventsToZero()
	{
		foreach (LuckyEvent ev in LuckyEventRegistry.All)
		{
			if (ev.ConfigWeight != null)
				ev.ConfigWeight.Value = 0f;
		}

		MarkProfileDirty();
		SetStatus("All event weights reset to 0.");
	}

	private void ResetCategoryToZero(LuckyEventCategory category)
	{
		foreach (LuckyEvent ev in LuckyEventRegistry.All)
		{
			if (ev.Category != category)
				continue;
			if (ev.ConfigWeight != null)
				ev.ConfigWeight.Value = 0f;
		}

		MarkProfileDirty();
		SetStatus($"{category} event weights reset to 0.");
	}

	private void Adjust(int dir)
	{
		switch (_page)
		{
			case Page.Main: AdjustMain(dir); break;
			case Page.EventsPick: AdjustEventsPick(dir); break;
			case Page.EventsList: AdjustEventWeight(dir); break;
		}
	}

	private void AdjustMain(int dir)
	{
		switch (_selectedIndex)
		{
			case 0: // ←/→ steps through the selectable profiles.
				CycleProfile(dir);
				break;
			case 3:
				if (LuckyBlockSpawner.ConfigMaxSpawnDistance != null)
				{
					// 10 m steps, held within 20–400 m.
					LuckyBlockSpawner.ConfigMaxSpawnDistance.Value = Mathf.Clamp(
						LuckyBlockSpawner.ConfigMaxSpawnDistance.Value + (dir * 10f),
						20f,
						400f
					);
					MarkProfileDirty();
				}
				break;
			case 4: // Block density (% of the level's rooms) — up to 1000% and no higher.
				if (LuckyBlockSpawner.ConfigDensityPercent != null)
				{
					// 5-point steps within 1–1000 %, so the value cannot go below 1 %.
					LuckyBlockSpawner.ConfigDensityPercent.Value = Mathf.Clamp(
						LuckyBlockSpawner.ConfigDensityPercent.Value + (dir * 5f),
						1f,
						1000f
					);
					MarkProfileDirty();
				}
				break;
			case 5: // Teleport value loss.
				if (EventHelpers.ConfigTeleportValueLoss != null)
				{
					// Steps of 0.01, a fraction capped at 0.5; the row shows it as 0–50 %.
					EventHelpers.ConfigTeleportValueLoss.Value = Mathf.Clamp(
						EventHelpers.ConfigTeleportValueLoss.Value + (dir * 0.01f),
						0f,
						0.5f
					);
					MarkProfileDirty();
				}
				break;
		}
	}

	/// <summary>
	/// Steps the Profile slider through GetAllProfileNames(), wrapping at both ends, and applies
	/// the new selection right away.
	/// </summary>
	private void CycleProfile(int dir)
	{
		// Does nothing if the profile entry has not been bound.
		if (LuckyProfileStore.ActiveProfile is null)
			return;

		List<string> names = LuckyProfileStore.GetAllProfileNames();
		if (names.Count == 0)
			return;

		// A profile name not in the list is treated as index 0, so → then moves to the second name
		// instead of the first.
		int idx = names.IndexOf(LuckyProfileStore.ActiveProfile.Value);
		if (idx < 0)
			idx = 0;
		idx = (idx + dir + names.Count) % names.Count;

		LuckyProfileStore.ActiveProfile.Value = names[idx];
		// Applied right away instead of waiting for the watcher tick. The profile switch does not
		// set the dirty flag, so it is never auto-saved.
		LuckyProfileStore.ApplyIfChanged();
	}

	private void AdjustEventsPick(int dir)
	{
		// The first category row comes after the back and reset rows: 6 - 4 = 2.
		if (_selectedIndex < EVENTSPICK_ITEMS - Categories.Length)
			return;
		ConfigEntry<float>? entry = CategoryWeights.EntryFor(Categories[_selectedIndex - (EVENTSPICK_ITEMS - Categories.Length)]);
		if (entry == null)
			return;
		// Category multipliers step by 0.1 within 0–3.
		entry.Value = Mathf.Clamp(entry.Value + (dir * 0.1f), 0f, 3f);
		MarkProfileDirty();
	}

	private void ActivateEventsList()
	{
		if (_selectedIndex == 0) // ← Back
		{
			GoBack();
			return;
		}

		if (_selectedIndex == 1) // Reset this category's event weights to 0
		{
			ResetCategoryToZero(_eventsCategory);
			return;
		}
	}

	private void AdjustEventWeight(int dir)
	{
		if (_selectedIndex < EVENTSLIST_HEADER_ROWS)
			return;
		int idx = _selectedIndex - EVENTSLIST_HEADER_ROWS;
		// The cache can change size between refreshes, so the index is checked against its bounds
		// here.
		if (idx < 0 || idx >= _eventsCache.Count)
			return;
		ConfigEntry<float>? entry = _eventsCache[idx].ConfigWeight;
		if (entry == null)
			return;
		// Event weights step by 0.5 within 0–20.
		entry.Value = Mathf.Clamp(entry.Value + (dir * 0.5f), 0f, 20f);
		MarkProfileDirty();
	}

	// --- GUI ---

	private void OnGUI()
	{
		if (!_open)
			return;

		EnsureStyle();

		float winX = 10f;
		float winY = (Screen.height - WIN_H) * 0.5f;

		GUI.Box(new Rect(winX, winY, WIN_W, WIN_H), "");

		float cx = winX + PAD;
		float cy = winY + PAD;
		float cw = WIN_W - (PAD * 2);

		switch (_page)
		{
			case Page.Main:
				DrawMain(cx, cy, cw);
				break;
			case Page.EventsPick:
				DrawEventsPick(cx, cy, cw);
				break;
			case Page.EventsList:
				DrawEventsList(cx, cy, cw);
				break;
		}

		// Footer as an explicit rect at the same cw as the rows.
		float footerY = winY + WIN_H - PAD - ROW_H;
		GUI.color = COL_DIM;
		GUI.Label(new Rect(cx, footerY, cw, 20f), $"↑↓ nav   ←→ adjust/back   ENTER select   {ToggleKey} close", _labelStyle);
		GUI.color = Color.white;

		// Status line sits just above the footer.
		if (_status.Length > 0 && Time.unscaledTime < _statusUntil)
		{
			GUI.color = COL_GREEN;
			GUI.Label(new Rect(cx, footerY - 20f, cw, 20f), _status, _labelStyle);
			GUI.color = Color.white;
		}
	}

	private void EnsureStyle()
	{
		if (_labelStyle != null)
			return;
		// Built lazily inside OnGUI, since GUI.skin can only be read during a GUI call.
		_labelStyle = new GUIStyle(GUI.skin.label) { fontSize = FONT_SZ };
	}

	private void DrawMain(float cx, float cy, float cw)
	{
		GUI.color = COL_GOLD;
		GUI.Label(new Rect(cx, cy, cw, ROW_H), "<b>[ LUCKY BLOCK SETTINGS ]</b>", _labelStyle);
		GUI.color = Color.white;
		cy += 26;

		string profile = LuckyProfileStore.ActiveProfile != null ? LuckyProfileStore.ActiveProfile.Value : "?";
		bool isCustom = LuckyProfileStore.ActiveProfile != null
			&& LuckyProfileStore.TryGetCustomSlot(LuckyProfileStore.ActiveProfile.Value, out _);
		DrawRow(cx, cy, cw, $"Profile: ◀ {profile} ▶", 0);
		cy += ROW_H;

		GUI.color = COL_DIM;
		GUI.Label(new Rect(cx, cy, cw, ROW_H), isCustom
			? "  (auto-saves to this slot as you adjust things)"
			: "  (built-in — pick a Custom slot to save your tuning)", _labelStyle);
		GUI.color = Color.white;
		cy += ROW_H;

		bool enabled = LuckyBlockSpawner.Enabled;
		DrawRow(cx, cy, cw, $"Lucky Blocks: {(enabled ? "ON" : "OFF")}  (ENTER toggles)", 1);
		cy += ROW_H;

		string edition = ModeManager.IsPrivate ? "Private (restart req.)" : "Public (restart req.)";
		DrawRow(cx, cy, cw, $"Edition: {edition}  (ENTER swaps)", 2);
		cy += ROW_H;

		DrawRow(cx, cy, cw, $"Max spawn distance: ◀ {LuckyBlockSpawner.MaxSpawnDistance:F0}m ▶", 3);
		cy += ROW_H;

		DrawRow(cx, cy, cw, $"Block density: ◀ {LuckyBlockSpawner.DensityPercent:F0}% of rooms ▶  (up to 1000%)", 4);
		cy += ROW_H;

		DrawRow(cx, cy, cw, $"Teleport value loss: ◀ {EventHelpers.TeleportValueLoss * 100f:F0}% ▶", 5);
		cy += 26;

		DrawRow(cx, cy, cw, "→ Events (category weights + every event)", 6);
		cy += ROW_H;
	}

	private void DrawEventsPick(float cx, float cy, float cw)
	{
		GUI.color = COL_GOLD;
		GUI.Label(new Rect(cx, cy, cw, ROW_H), "<b>[ Events ]</b>", _labelStyle);
		GUI.color = Color.white;
		cy += 26;

		DrawRow(cx, cy, cw, "← Back", 0);
		cy += ROW_H;
		DrawRow(cx, cy, cw, "Reset ALL event weights to 0", 1);
		cy += ROW_H;
		DrawResetWarning(cx, cy, cw);
		cy += ROW_H * 2;

		for (int i = 0; i < Categories.Length; i++)
		{
			LuckyEventCategory cat = Categories[i];
			float w = CategoryWeights.Get(cat);
			DrawRow(cx, cy, cw, $"{cat}: ◀ {w:F1} ▶  (ENTER = list events)", i + 2);
			cy += ROW_H;
		}
	}

	private void DrawResetWarning(float cx, float cy, float cw)
	{
		GUI.color = COL_DIM;
		GUI.Label(new Rect(cx, cy, cw, ROW_H), "  Resets weights to 0, not to the profile's original values.", _labelStyle);
		GUI.Label(new Rect(cx, cy + ROW_H - 6f, cw, ROW_H), "  On a Custom profile this saves immediately — there is no undo.", _labelStyle);
		GUI.color = Color.white;
	}

	private void DrawEventsList(float cx, float cy, float cw)
	{
		GUI.color = COL_GOLD;
		GUI.Label(new Rect(cx, cy, cw, ROW_H), $"<b>[ Events — {_eventsCategory} ]</b>", _labelStyle);
		GUI.color = Color.white;
		cy += 26;

		DrawRow(cx, cy, cw, "← Back", 0);
		cy += ROW_H;
		DrawRow(cx, cy, cw, $"Reset {_eventsCategory} weights to 0", 1);
		cy += ROW_H;
		DrawResetWarning(cx, cy, cw);
		cy += ROW_H * 2;

		// The same height SyncScroll assumes.
		float scrollHeight = ScrollViewHeight();
		// The content is at least as tall as the view, so a short list shows no scrollbar.
		float contentH = Mathf.Max(_eventsCache.Count * ROW_H, scrollHeight);

		_scroll = GUI.BeginScrollView(
			new Rect(cx, cy, cw, scrollHeight),
			_scroll,
			new Rect(0, 0, cw - 16, contentH)
		);

		for (int i = 0; i < _eventsCache.Count; i++)
		{
			LuckyEvent ev = _eventsCache[i];
			bool sel = _selectedIndex == i + EVENTSLIST_HEADER_ROWS;
			// Events needing all-clients sync can't run on a public multiplayer session — mark them
			// so it's not a silent no-op.
			bool unavailable = ev.RequiresAllClients && SemiFunc.IsMultiplayer() && !ModeManager.IsPrivate;
			string badge = unavailable ? "  [needs Private edition]" : "";
			GUI.color = sel ? COL_SELECTED : unavailable ? COL_DIM : COL_NORMAL;
			// The label rect is 16 pixels narrower than the view to leave room for the vertical
			// scrollbar.
			GUI.Label(new Rect(0, i * ROW_H, cw - 16, ROW_H),
				(sel ? "► " : "  ") + $"{ev.Label}: ◀ {ev.BaseWeight:F1} ▶{badge}", _labelStyle);
			GUI.color = Color.white;
		}

		GUI.EndScrollView();
	}

	private void DrawRow(float cx, float cy, float cw, string label, int idx)
	{
		bool sel = _selectedIndex == idx;
		GUI.color = sel ? COL_SELECTED : COL_NORMAL;
		GUI.Label(new Rect(cx, cy, cw, ROW_H), (sel ? "► " : "  ") + label, _labelStyle);
		GUI.color = Color.white;
	}
}
