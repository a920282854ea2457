using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A snapshot of tunable values: per-event weights (keyed by LuckyEvent.Id, falling back to the
/// event's default for events missing from the profile), per-category multipliers, and general
/// tuning knobs. Serializes to and from a flat JSON shape.
/// </summary>
public class LuckyProfile
{
	public string Name { get; private set; }

	/// <summary>
	/// Per-event weights keyed by LuckyEvent.Id. An event missing from here falls back to
	/// LuckyEvent.DefaultWeight — so an empty dictionary is a no-op profile.
	/// </summary>
	public Dictionary<string, float> Overrides { get; private set; }

	/// <summary>
	/// Per-category multipliers keyed by LuckyEventCategory. Default 1.0 for any category not
	/// listed.
	/// </summary>
	public Dictionary<LuckyEventCategory, float> CategoryOverrides { get; private set; }

	/// <summary>
	/// Non-weight tuning knobs, keyed by a fixed string; an absent key means "use the caller's
	/// shipped value for that knob".
	/// </summary>
	public Dictionary<string, float> GeneralOverrides { get; private set; }

	public bool IsBuiltIn { get; private set; }

	public LuckyProfile(
		string name,
		bool isBuiltIn,
		Dictionary<string, float>? overrides = null,
		Dictionary<LuckyEventCategory, float>? categoryOverrides = null,
		Dictionary<string, float>? generalOverrides = null
	)
	{
		Name = name;
		IsBuiltIn = isBuiltIn;
		Overrides = overrides ?? new Dictionary<string, float>();
		CategoryOverrides = categoryOverrides ?? new Dictionary<LuckyEventCategory, float>();
		GeneralOverrides = generalOverrides ?? new Dictionary<string, float>();
	}

	/// <summary>Returns the per-event weight this profile wants for the given event.</summary>
	public float WeightFor(LuckyEvent? ev)
	{
		if (ev == null)
			return 0f;
		// An explicit override of 0 counts as set and disables the event; only a missing id falls
		// back to DefaultWeight.
		return Overrides.TryGetValue(ev.Id, out float w) ? w : ev.DefaultWeight;
	}

	/// <summary>Returns the category multiplier this profile wants (1.0 if unset).</summary>
	public float CategoryWeightFor(LuckyEventCategory category)
	{
		return CategoryOverrides.TryGetValue(category, out float w) ? w : 1f;
	}

	/// <summary>
	/// Reads a general tuning knob for this profile, falling back to the shipped value if this
	/// profile does not override it.
	/// </summary>
	public float GeneralFor(string key, float shippedDefault)
	{
		// General values are stored exactly as given. Unlike the weights, FromJson does not clamp
		// them, so negatives can pass through.
		return GeneralOverrides.TryGetValue(key, out float v) ? v : shippedDefault;
	}

	/// <summary>Serializes this profile to the flat JSON shape FromJson reads.</summary>
	public string ToJson()
	{
		var dto = new Dto
		{
			name = Name,
			ids = new string[Overrides.Count],
			weights = new float[Overrides.Count],
			categoryNames = new string[CategoryOverrides.Count],
			categoryWeights = new float[CategoryOverrides.Count],
			generalKeys = new string[GeneralOverrides.Count],
			generalValues = new float[GeneralOverrides.Count],
		};

		// Keys and values are written at the same index, so the parallel arrays stay aligned
		// whatever order the dictionary enumerates in.
		int i = 0;
		foreach (var kvp in Overrides)
		{
			dto.ids[i] = kvp.Key;
			dto.weights[i] = kvp.Value;
			i++;
		}

		i = 0;
		foreach (var kvp in CategoryOverrides)
		{
			// Categories are stored by enum name, so renaming an enum member orphans saved values;
			// FromJson then skips them.
			dto.categoryNames[i] = kvp.Key.ToString();
			dto.categoryWeights[i] = kvp.Value;
			i++;
		}

		i = 0;
		foreach (var kvp in GeneralOverrides)
		{
			dto.generalKeys[i] = kvp.Key;
			dto.generalValues[i] = kvp.Value;
			i++;
		}

		// Unity's JsonUtility serializes only public fields of a [Serializable] class, which is
		// why Dto exposes bare fields.
		return JsonUtility.ToJson(dto, prettyPrint: true);
	}

	/// <summary>
	/// Returns null for empty or malformed JSON. `fallbackName` is used if the JSON's own name is
	/// empty. Negative weights are clamped to 0.
	/// </summary>
	public static LuckyProfile? FromJson(string json, string fallbackName)
	{
		if (string.IsNullOrEmpty(json))
			return null;

		Dto? dto;
		try
		{
			dto = JsonUtility.FromJson<Dto>(json);
		}
		catch (Exception e)
		{
			Debug.LogWarning($"[LuckyBlock] Profile '{fallbackName}' is not valid JSON: {e.Message}");
			return null;
		}

		if (dto == null)
			return null;

		var overrides = new Dictionary<string, float>();
		if (dto.ids != null && dto.weights != null)
		{
			// Mismatched array lengths are read only up to the shorter one, so extra ids or
			// weights are ignored instead of causing an error.
			int n = Math.Min(dto.ids.Length, dto.weights.Length);
			for (int i = 0; i < n; i++)
			{
				if (!string.IsNullOrEmpty(dto.ids[i]))
					overrides[dto.ids[i]] = Mathf.Max(0f, dto.weights[i]);
			}
		}

		var categoryOverrides = new Dictionary<LuckyEventCategory, float>();
		if (dto.categoryNames != null && dto.categoryWeights != null)
		{
			int n = Math.Min(dto.categoryNames.Length, dto.categoryWeights.Length);
			for (int i = 0; i < n; i++)
			{
				// Unknown category names are skipped. Enum.TryParse also accepts numeric strings,
				// so "1" maps to the enum member with that value.
				if (Enum.TryParse(dto.categoryNames[i], out LuckyEventCategory parsed))
					categoryOverrides[parsed] = Mathf.Max(0f, dto.categoryWeights[i]);
			}
		}

		var generalOverrides = new Dictionary<string, float>();
		if (dto.generalKeys != null && dto.generalValues != null)
		{
			int n = Math.Min(dto.generalKeys.Length, dto.generalValues.Length);
			for (int i = 0; i < n; i++)
			{
				if (!string.IsNullOrEmpty(dto.generalKeys[i]))
					generalOverrides[dto.generalKeys[i]] = dto.generalValues[i];
			}
		}

		return new LuckyProfile(
			string.IsNullOrEmpty(dto.name) ? fallbackName : dto.name,
			false,
			overrides,
			categoryOverrides,
			generalOverrides
		);
	}

	/// <summary>
	/// Flat serializable shape. JsonUtility has no Dictionary support, so the three maps are
	/// splayed into parallel aligned arrays. FromJson reassembles them.
	/// </summary>
	[Serializable]
	private class Dto
	{
		public string name;
		public string[] ids;
		public float[] weights;
		public string[] categoryNames;
		public float[] categoryWeights;
		public string[] generalKeys;
		public float[] generalValues;
	}
}
