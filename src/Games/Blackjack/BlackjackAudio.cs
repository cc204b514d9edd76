/*
 * Builds every blackjack sound effect in code as a mono clip and decides which mixer group table
 * audio plays through. Each clip property creates its clip on first read and caches it. Clips are
 * built by running a per-sample generator through `Build`, which limits the level. The generators
 * mix sine tones, sawtooth, noise, envelopes and arpeggios. `SfxGroup` searches the scene for a
 * sound-effects mixer group, repeating the search at most every five seconds until one is found.
 * `Route` points a source at that group, and the volume properties give the configured levels.
 */
using System;
using UnityEngine;
using UnityEngine.Audio;
using Zorro.Core;

namespace PeakCasino.Games.Blackjack;

public static class BlackjackAudio
{
	/// <summary>
	/// Sample rate for every clip; for example, a 0.16 s clip gets 7056 samples.
	/// </summary>
	private const int Rate = 44100;

	/// <summary>
	/// Once found, the group is kept for good and no further searches run.
	/// </summary>
	private static AudioMixerGroup _sfxGroup;

	/// <summary>
	/// Unscaled time before which `SfxGroup` skips the search and returns null.
	/// </summary>
	private static float _nextSearch;

	/// <summary>
	/// Xorshift state shared by all generators, so the noise a clip gets depends on how many noise
	/// samples earlier builds used.
	/// </summary>
	private static uint _noiseState = 2654435769u;

	private static AudioClip _chip;

	private static AudioClip _card;

	private static AudioClip _flip;

	private static AudioClip _win;

	private static AudioClip _jackpot;

	private static AudioClip _lose;

	private static AudioClip _curse;

	private static AudioClip _coin;

	private static AudioClip _attract;

	public static float Volume
	{
		// Falls back to 1 when the config entry is missing and limits the setting to 0–2.
		get
		{
			if (Plugin.SoundVolume == null)
			{
				return 1f;
			}
			return Mathf.Clamp(Plugin.SoundVolume.Value, 0f, 2f);
		}
	}

	/// <summary>
	/// Multiplies the master volume by the separate attract setting, for example 1.5 × 0.5 = 0.75.
	/// </summary>
	public static float AttractVolume => Volume * (Plugin.AttractVolume != null ? Mathf.Clamp(Plugin.AttractVolume.Value, 0f, 2f) : 1f);

	public static AudioMixerGroup SfxGroup
	{
		// The search order is: the `SFX_Player` default group, then an SFX group in that group's
		// mixer or in the master mixer, then any loaded group on a mixer that exposes "SFXVolume".
		// In that scan, a group named exactly "SFX" wins, otherwise the first name containing
		// "sfx" is used. Last comes the mixer's "Master" group. Exceptions are logged and whatever
		// was found so far is returned.
		get
		{
			if (_sfxGroup != null)
			{
				return _sfxGroup;
			}
			if (Time.unscaledTime < _nextSearch)
			{
				return null;
			}
			// The next search time is set before searching, so a failed or throwing search still
			// waits five seconds.
			_nextSearch = Time.unscaledTime + 5f;
			try
			{
				SFX_Player player = UnityEngine.Object.FindFirstObjectByType<SFX_Player>();
				if (player != null && player.defaultMixerGroup != null)
				{
					_sfxGroup = player.defaultMixerGroup;
				}
				AudioMixer mixer = ((_sfxGroup != null) ? _sfxGroup.audioMixer : MasterMixer);
				if (_sfxGroup == null && mixer != null)
				{
					_sfxGroup = FindSfx(mixer);
				}
				if (_sfxGroup == null)
				{
					AudioMixerGroup fallback = null;
					foreach (AudioMixerGroup group in Resources.FindObjectsOfTypeAll<AudioMixerGroup>())
					{
						if (group != null && group.audioMixer != null && group.audioMixer.GetFloat("SFXVolume", out var _))
						{
							if (string.Equals(group.name, "SFX", StringComparison.OrdinalIgnoreCase))
							{
								_sfxGroup = group;
								break;
							}
							if (fallback == null && group.name.IndexOf("sfx", StringComparison.OrdinalIgnoreCase) >= 0)
							{
								fallback = group;
							}
							// This records a mixer for the "Master" fallback below when none came
							// from the player or the static references.
							if (mixer is null)
							{
								mixer = group.audioMixer;
							}
						}
					}
					if (_sfxGroup == null)
					{
						_sfxGroup = fallback;
					}
				}
				if (_sfxGroup == null && mixer != null)
				{
					AudioMixerGroup[] masters = mixer.FindMatchingGroups("Master");
					if (masters != null && masters.Length != 0)
					{
						_sfxGroup = masters[0];
					}
				}
				if (_sfxGroup != null)
				{
					CasinoLog.Info("[Blackjack/Audio] Ausgabe ueber Mixer-Gruppe '" + _sfxGroup.name + "' (" + _sfxGroup.audioMixer.name + ") - folgt Master- und SFX-Regler.");
				}
				else
				{
					CasinoLog.Warning("[Blackjack/Audio] Keine Mixergruppe gefunden - Lautstaerke folgt den Spielreglern nicht (Config: Audio.Volume).");
				}
			}
			catch (Exception ex)
			{
				CasinoLog.Warning("[Blackjack/Audio] Mixer-Suche fehlgeschlagen: " + ex.Message);
			}
			return _sfxGroup;
		}
	}

	private static AudioMixer MasterMixer
	{
		// Reads the mixer behind the game's master group, giving null when the references are
		// missing or unreadable.
		get
		{
			try
			{
				AudioMixerGroup masterGroup = ((SingletonAsset<StaticReferences>.Instance != null) ? SingletonAsset<StaticReferences>.Instance.masterMixerGroup : null);
				return (masterGroup != null) ? masterGroup.audioMixer : null;
			}
			catch (Exception ex)
			{
				CasinoLog.Debug("[Blackjack/Audio] StaticReferences nicht lesbar: " + ex.Message);
				return null;
			}
		}
	}

	/// <summary>
	/// Only a mixer that exposes an "SFXVolume" parameter counts, and the first match among three
	/// spellings is returned.
	/// </summary>
	private static AudioMixerGroup FindSfx(AudioMixer mixer)
	{
		if (mixer == null || !mixer.GetFloat("SFXVolume", out var _))
		{
			return null;
		}
		string[] names = new string[3] { "SFX", "Sfx", "sfx" };
		foreach (string match in names)
		{
			AudioMixerGroup[] groups = mixer.FindMatchingGroups(match);
			if (groups != null && groups.Length != 0)
			{
				return groups[0];
			}
		}
		return null;
	}

	/// <summary>
	/// Returns false and leaves the source's output unchanged when the source is null or no group
	/// is found yet.
	/// </summary>
	public static bool Route(AudioSource source)
	{
		if (source == null)
		{
			return false;
		}
		AudioMixerGroup sfxGroup = SfxGroup;
		if (sfxGroup == null)
		{
			return false;
		}
		source.outputAudioMixerGroup = sfxGroup;
		return true;
	}

	public static AudioClip Chip => _chip ?? (_chip = Build("PeakCasino_Blackjack_Chip", 0.16f, (float t, float d) => Mathf.Sin(18221.238f * t) * Env(t, 0f, 0.01f, 60f) * 0.7f + Noise(t) * Env(t, 0f, 0.004f, 120f) * 0.5f));

	/// <summary>
	/// The noise rustle is faded in by the envelope and pulsed by a slow sine, and a short tap is
	/// added from 0.22 s on.
	/// </summary>
	public static AudioClip Card => _card ?? (_card = Build("PeakCasino_Blackjack_Card", 0.32f, delegate(float t, float d)
	{
		float rustle = Noise(t) * Env(t, 0.02f, 0.06f, 30f) * 0.35f * (0.5f + 0.5f * Mathf.Sin(69.11504f * t));
		float tapTime = t - 0.22f;
		float tap = ((tapTime >= 0f) ? ((Mathf.Sin(5654.8667f * tapTime) * 0.6f + Noise(t) * 0.5f) * Env(tapTime, 0f, 0.006f, 110f)) : 0f);
		return rustle + tap;
	}));

	public static AudioClip Flip => _flip ?? (_flip = Build("PeakCasino_Blackjack_Flip", 0.14f, (float t, float d) => Noise(t) * Env(t, 0f, 0.008f, 90f) * 0.6f + Mathf.Sin(8796.46f * t) * Env(t, 0.004f, 0.01f, 70f) * 0.4f));

	/// <summary>
	/// Four notes of 0.17 s each, with the last one held longer by `Arpeggio`.
	/// </summary>
	public static AudioClip Win => _win ?? (_win = Build("PeakCasino_Blackjack_Win", 0.95f, (float t, float d) => Arpeggio(t, new float[4] { 523.25f, 659.25f, 783.99f, 1046.5f }, 0.17f, 0.9f)));

	public static AudioClip Jackpot => _jackpot ?? (_jackpot = Build("PeakCasino_Blackjack_Jackpot", 2.4f, delegate(float t, float d)
	{
		// Seven notes of 0.11 s end at 0.77 s, and the last note rings until 1.1 s, when a
		// three-tone chord with light vibrato takes over.
		if (t < 1.1f)
		{
			return Arpeggio(t, new float[7] { 523.25f, 659.25f, 783.99f, 1046.5f, 1318.5f, 1568f, 2093f }, 0.11f, 0.9f);
		}
		float tail = t - 1.1f;
		float chord = Mathf.Sin(6575.3535f * tail) + Mathf.Sin(8284.38f * tail) + Mathf.Sin(9852.035f * tail);
		float vibrato = 1f + 0.02f * Mathf.Sin(37.699112f * tail);
		return chord / 3f * vibrato * Env(tail, 0.02f, 1.2f, 2.2f) * 0.8f;
	}));

	/// <summary>
	/// A sawtooth glides from 170 Hz down to 85 Hz across the clip length `d`.
	/// </summary>
	public static AudioClip Lose => _lose ?? (_lose = Build("PeakCasino_Blackjack_Lose", 0.7f, (float t, float d) => Saw(Mathf.Lerp(170f, 85f, t / d), t) * Env(t, 0.01f, 0.6f, 3f) * 0.45f));

	public static AudioClip Curse => _curse ?? (_curse = Build("PeakCasino_Blackjack_Curse", 1.4f, delegate(float t, float d)
	{
		// The tone sweeps from 240 to 95 Hz, with a copy 6% higher for beating and a tremolo on
		// top.
		float freq = Mathf.Lerp(240f, 95f, t / d);
		float tone = Mathf.Sin(2f * MathF.PI * freq * t);
		float detuned = Mathf.Sin(2f * MathF.PI * (freq * 1.06f) * t);
		float tremolo = 0.6f + 0.4f * Mathf.Sin(56.548668f * t);
		return (tone + detuned) * 0.5f * tremolo * Env(t, 0.05f, 1.2f, 1.8f) * 0.7f;
	}));

	public static AudioClip Coin => _coin ?? (_coin = Build("PeakCasino_Blackjack_Coin", 0.5f, delegate(float t, float d)
	{
		// Local time restarts at 0.22 s, which cuts the first ring and strikes a second one with a
		// fresh envelope.
		float local = ((t < 0.22f) ? t : (t - 0.22f));
		float ring = Mathf.Sin(14765.486f * local) + 0.6f * Mathf.Sin(22116.812f * local);
		return ring * Env(local, 0f, 0.2f, 22f) * 0.5f;
	}));

	public static AudioClip Attract => _attract ?? (_attract = Build("PeakCasino_Blackjack_Attract", 6f, delegate(float t, float d)
	{
		float[] melody = new float[16]
		{
			587.33f, 698.46f, 880f, 1174.7f, 880f, 698.46f, 587.33f, 523.25f, 659.25f, 783.99f,
			987.77f, 1318.5f, 987.77f, 783.99f, 659.25f, 493.88f
		};
		float sample = 0f;
		// Sixteen steps of 0.18 s span 2.88 s, and after that the melody is silent.
		int step = (int)(t / 0.18f);
		if (step < melody.Length)
		{
			float local = t - step * 0.18f;
			float freq = melody[step];
			float tone = Mathf.Sin(2f * MathF.PI * freq * local) + 0.4f * Mathf.Sin(2f * MathF.PI * freq * 2f * local) + 0.12f * Mathf.Sin(2f * MathF.PI * freq * 4f * local);
			sample += tone / 1.5f * Env(local, 0.004f, 0.03f, 9f) * 0.5f;
		}
		// From 3.3 s the same melody repeats an octave lower as a quieter bass line.
		float bassTime = t - 3.3f;
		if (bassTime >= 0f)
		{
			int bassStep = (int)(bassTime / 0.18f);
			if (bassStep < melody.Length)
			{
				float bassLocal = bassTime - bassStep * 0.18f;
				float bassFreq = melody[bassStep] * 0.5f;
				sample += Mathf.Sin(2f * MathF.PI * bassFreq * bassLocal) * Env(bassLocal, 0.005f, 0.05f, 10f) * 0.28f;
			}
		}
		// Two short chimes, each 0.25 s long, start at these times.
		float[] chimes = new float[2] { 2.95f, 5.85f };
		foreach (float start in chimes)
		{
			float chimeTime = t - start;
			if (chimeTime >= 0f && chimeTime < 0.25f)
			{
				sample += (Mathf.Sin(14765.486f * chimeTime) + 0.5f * Mathf.Sin(22116.812f * chimeTime)) * Env(chimeTime, 0f, 0.05f, 24f) * 0.22f;
			}
		}
		return sample;
	}));

	/// <summary>
	/// Returns 0 before t = 0, rises linearly over `attack`, stays at 1 for `hold`, then decays
	/// exponentially. For example, Env(0.05, 0, 0.01, 60) = exp(−2.4) ≈ 0.09. With attack 0 the
	/// ramp branch is skipped, so there is no division by zero.
	/// </summary>
	private static float Env(float t, float attack, float hold, float decayRate)
	{
		if (t < 0f)
		{
			return 0f;
		}
		if (t < attack)
		{
			return t / attack;
		}
		float decayTime = t - attack - hold;
		if (!(decayTime <= 0f))
		{
			return Mathf.Exp(0f - decayTime * decayRate);
		}
		return 1f;
	}

	private static float Saw(float freq, float t)
	{
		// The phase is the fractional part of freq·t, mapped to a rising ramp from −1 to 1.
		float phase = freq * t % 1f;
		return 2f * phase - 1f;
	}

	/// <summary>
	/// The `t` argument is ignored, and the three xorshift steps keep a nonzero state nonzero.
	/// Dividing by the 32-bit range maps the state to roughly −1 to 1.
	/// </summary>
	private static float Noise(float t)
	{
		_noiseState ^= _noiseState << 13;
		_noiseState ^= _noiseState >> 17;
		_noiseState ^= _noiseState << 5;
		return _noiseState / 4.2949673E+09f * 2f - 1f;
	}

	private static float Arpeggio(float t, float[] notes, float noteLength, float gain)
	{
		// The note index is clamped to the last note. With four notes of 0.17 s at t = 0.9, the
		// index is 3 and local time is 0.39.
		int index = Mathf.Min(notes.Length - 1, (int)(t / noteLength));
		float local = t - index * noteLength;
		float freq = notes[index];
		// The harmonic weights add up to 1.5, so dividing by 1.5 keeps the tone within ±1.
		float tone = Mathf.Sin(2f * MathF.PI * freq * local) + 0.35f * Mathf.Sin(2f * MathF.PI * freq * 2f * local) + 0.15f * Mathf.Sin(2f * MathF.PI * freq * 3f * local);
		// Only the final note is held, for 0.5 s, so the phrase ends on a sustained note.
		float hold = ((index == notes.Length - 1) ? 0.5f : 0.02f);
		return tone / 1.5f * Env(local, 0.005f, hold, 12f) * gain;
	}

	private static AudioClip Build(string name, float seconds, Func<float, float, float> generator)
	{
		int count = (int)(seconds * Rate);
		float[] samples = new float[count];
		// The starting value of 0.001 keeps the gain finite for a silent generator.
		float peak = 0.001f;
		for (int i = 0; i < count; i++)
		{
			float t = (float)i / Rate;
			float sample = generator(t, seconds);
			samples[i] = sample;
			peak = Mathf.Max(peak, Mathf.Abs(sample));
		}
		// The gain only turns loud clips down, never up; for example, a peak of 1.7 gives a gain
		// of 0.5.
		float gain = Mathf.Min(1f, 0.85f / peak);
		for (int j = 0; j < count; j++)
		{
			samples[j] = Mathf.Clamp(samples[j] * gain, -1f, 1f);
		}
		AudioClip clip = AudioClip.Create(name, count, 1, Rate, false);
		clip.SetData(samples, 0);
		return clip;
	}
}
