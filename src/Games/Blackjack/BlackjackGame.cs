/*
 * Builds a blackjack table at the given spot and returns its GameObject, setting up localization
 * and network event handling once, on the first call.
 */
using PeakCasino.Games.Blackjack.Localization;
using UnityEngine;

namespace PeakCasino.Games.Blackjack;

public static class BlackjackGame
{
	private static bool _initialized;

	public static GameObject Spawn(int id, int tier, Vector3 position, Quaternion rotation)
	{
		if (!_initialized)
		{
			_initialized = true;
			Loc.Initialize();
			BlackjackNet.Register();
		}
		BlackjackTable blackjackTable = TableBuilder.Build(id, tier, position, rotation);
		CasinoLog.Info($"[Blackjack] Tisch {id} gebaut: Stufe {blackjackTable.Tier}, Chip = {blackjackTable.ChipValue} Casino-Chips, bei {position}.");
		return blackjackTable.gameObject;
	}
}
