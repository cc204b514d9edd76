/*
 * Carries the table's multiplayer traffic on one Photon event code, with payloads of the form
 * [kind, tableId, …]. Clients send bet, action and patron requests to the master client. The
 * master checks them through the table, announces accepted results to the others, and sends
 * rejections only to the actor who asked. Receivers apply state events only when the sender is the
 * current master. Outside a room nothing is sent and the local game counts as the authority.
 */
using System;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace PeakCasino.Games.Blackjack;

public sealed class BlackjackNet : IOnEventCallback
{
	/// <summary>
	/// Every message uses this one event code, and element 0 of the payload holds the kind below.
	/// </summary>
	public const byte EventCode = 185;

	private const byte KindBetRequest = 1;

	private const byte KindBet = 2;

	private const byte KindDeal = 3;

	private const byte KindActionRequest = 4;

	private const byte KindAction = 5;

	private const byte KindReject = 6;

	private const byte KindPatronState = 7;

	private const byte KindPatronRequest = 8;

	/// <summary>
	/// Kept so that `Register` adds one callback target; it is cleared on failure so that a later
	/// call tries again.
	/// </summary>
	private static BlackjackNet _instance;

	public static void Register()
	{
		if (_instance != null)
		{
			return;
		}
		_instance = new BlackjackNet();
		try
		{
			PhotonNetwork.AddCallbackTarget(_instance);
			CasinoLog.Info("[Blackjack/Net] Photon-Callback registriert (Eventcode 185).");
		}
		catch (Exception ex)
		{
			CasinoLog.Error("[Blackjack/Net] Registrierung fehlgeschlagen: " + ex.Message);
			_instance = null;
		}
	}

	public static bool IsAuthority
	{
		// Outside a room, or when Photon throws, this returns true so that offline play resolves
		// everything locally.
		get
		{
			try
			{
				if (PhotonNetwork.InRoom)
				{
					return PhotonNetwork.IsMasterClient;
				}
				return true;
			}
			catch
			{
				return true;
			}
		}
	}

	public static int LocalActor
	{
		// 0 means no local player. Senders compare against it so they never target themselves.
		get
		{
			try
			{
				return (PhotonNetwork.LocalPlayer == null) ? 0 : PhotonNetwork.LocalPlayer.ActorNumber;
			}
			catch
			{
				return 0;
			}
		}
	}

	public static string LocalName
	{
		// Blank names become "SCOUT", and longer names are cut to 14 characters.
		get
		{
			try
			{
				string nickName = PhotonNetwork.LocalPlayer?.NickName;
				if (!string.IsNullOrWhiteSpace(nickName))
				{
					if (nickName.Length > 14)
					{
						return nickName.Substring(0, 14);
					}
					return nickName;
				}
			}
			catch
			{
			}
			return "SCOUT";
		}
	}

	private static void Raise(object[] content, ReceiverGroup receivers)
	{
		Raise(content, new RaiseEventOptions
		{
			Receivers = receivers
		});
	}

	/// <summary>
	/// When there is no room the call does nothing. Events are sent reliably, and send errors are
	/// logged rather than thrown.
	/// </summary>
	private static void Raise(object[] content, RaiseEventOptions options)
	{
		if (!PhotonNetwork.InRoom)
		{
			return;
		}
		try
		{
			PhotonNetwork.RaiseEvent(EventCode, content, options, SendOptions.SendReliable);
		}
		catch (Exception ex)
		{
			CasinoLog.Warning("[Blackjack/Net] Senden fehlgeschlagen: " + ex.Message);
		}
	}

	private static bool IsFromMaster(EventData photonEvent)
	{
		// True only when the sender's actor number matches the current master; with no master or
		// on error it is false.
		try
		{
			Photon.Realtime.Player master = PhotonNetwork.MasterClient;
			return master != null && photonEvent.Sender == master.ActorNumber;
		}
		catch
		{
			return false;
		}
	}

	public static void SendBetRequest(int tableId, int seat, string name)
	{
		Raise(new object[4] { KindBetRequest, tableId, seat, name ?? "SCOUT" }, ReceiverGroup.MasterClient);
	}

	/// <summary>
	/// Goes to the other clients only, not back to the master.
	/// </summary>
	public static void SendBet(int tableId, int seat, int actor, string name)
	{
		Raise(new object[5]
		{
			KindBet,
			tableId,
			seat,
			actor,
			name ?? "SCOUT"
		}, ReceiverGroup.Others);
	}

	/// <summary>
	/// Only the seed is sent, and each receiver passes it to `ApplyDeal`.
	/// </summary>
	public static void SendDeal(int tableId, int seed)
	{
		Raise(new object[3] { KindDeal, tableId, seed }, ReceiverGroup.Others);
	}

	public static void SendActionRequest(int tableId, int seat, PlayerAction action)
	{
		Raise(new object[4]
		{
			KindActionRequest,
			tableId,
			seat,
			(byte)action
		}, ReceiverGroup.MasterClient);
	}

	public static void SendAction(int tableId, int seat, PlayerAction action)
	{
		Raise(new object[4]
		{
			KindAction,
			tableId,
			seat,
			(byte)action
		}, ReceiverGroup.Others);
	}

	public static void SendReject(int tableId, int actor, int chips)
	{
		// Nothing is sent for actor 0 or less, or for the local actor, since those have no remote
		// requester to notify.
		if (actor > 0 && actor != LocalActor)
		{
			Raise(new object[3] { KindReject, tableId, chips }, new RaiseEventOptions
			{
				TargetActors = new int[1] { actor }
			});
		}
	}

	public static void SendPatronState(int tableId, int index, bool playing, int target)
	{
		// A target above 0 gets a direct message unless the target is the local actor; otherwise
		// the state goes to all other clients.
		object[] content = new object[4] { KindPatronState, tableId, index, playing };
		if (target > 0)
		{
			if (target != LocalActor)
			{
				Raise(content, new RaiseEventOptions
				{
					TargetActors = new int[1] { target }
				});
			}
		}
		else
		{
			Raise(content, ReceiverGroup.Others);
		}
	}

	public static void SendPatronRequest(int tableId)
	{
		Raise(new object[2] { KindPatronRequest, tableId }, ReceiverGroup.MasterClient);
	}

	public void OnEvent(EventData photonEvent)
	{
		if (photonEvent == null || photonEvent.Code != EventCode)
		{
			return;
		}
		try
		{
			object[] data = photonEvent.CustomData as object[];
			// A payload must carry at least the kind and the table id, and events for unregistered
			// tables are logged and dropped.
			if (data == null || data.Length < 2)
			{
				return;
			}
			byte kind = Convert.ToByte(data[0]);
			int tableId = Convert.ToInt32(data[1]);
			if (!BlackjackTable.Registry.TryGetValue(tableId, out var table) || table == null)
			{
				CasinoLog.Debug($"[Blackjack/Net] Ereignis {kind} fuer unbekannten Tisch {tableId} (von Actor {photonEvent.Sender}).");
				return;
			}
			switch (kind)
			{
			case KindBetRequest:
				// Only the authority acts on this. A refused bet is answered with the table's chip
				// value, so the requester learns the amount.
				if (data.Length >= 4 && IsAuthority && !table.MasterBet(Convert.ToInt32(data[2]), photonEvent.Sender, (data[3] as string) ?? "SCOUT"))
				{
					SendReject(tableId, photonEvent.Sender, table.ChipValue);
				}
				break;
			case KindBet:
				// State changes are accepted only from the master client.
				if (data.Length >= 5 && IsFromMaster(photonEvent))
				{
					table.ApplyBet(Convert.ToInt32(data[2]), Convert.ToInt32(data[3]), (data[4] as string) ?? "SCOUT");
				}
				break;
			case KindDeal:
				if (data.Length >= 3 && IsFromMaster(photonEvent))
				{
					table.ApplyDeal(Convert.ToInt32(data[2]));
				}
				break;
			case KindActionRequest:
				if (data.Length >= 4 && IsAuthority)
				{
					int seat = Convert.ToInt32(data[2]);
					PlayerAction playerAction = (PlayerAction)Convert.ToByte(data[3]);
					// The double cost is read before `MasterAction` runs, so a rejection reports
					// the cost as it was when the request arrived.
					int chips = table.DoubleCost(seat);
					// Only a refused Double produces a rejection; other refused actions are
					// dropped silently.
					if (!table.MasterAction(seat, photonEvent.Sender, playerAction) && playerAction == PlayerAction.Double)
					{
						SendReject(tableId, photonEvent.Sender, chips);
					}
				}
				break;
			case KindAction:
				if (data.Length >= 4 && IsFromMaster(photonEvent))
				{
					table.ApplyAction(Convert.ToInt32(data[2]), (PlayerAction)Convert.ToByte(data[3]));
				}
				break;
			case KindReject:
				if (data.Length >= 3 && IsFromMaster(photonEvent))
				{
					table.OnRejected(Convert.ToInt32(data[2]));
				}
				break;
			case KindPatronState:
				if (data.Length >= 4 && IsFromMaster(photonEvent))
				{
					table.ApplyPatronState(Convert.ToInt32(data[2]), Convert.ToBoolean(data[3]));
				}
				break;
			case KindPatronRequest:
				// The master answers with patron states sent only to the client that asked.
				if (IsAuthority)
				{
					table.SendPatronStatesTo(photonEvent.Sender);
				}
				break;
			default:
				CasinoLog.Debug($"[Blackjack/Net] Unbekannte Art {kind}.");
				break;
			}
		}
		catch (Exception ex)
		{
			CasinoLog.Error($"[Blackjack/Net] Ereignis fehlerhaft: {ex}");
		}
	}
}
