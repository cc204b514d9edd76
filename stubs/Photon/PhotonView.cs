// Stand-in for Photon PUN's Photon.Pun.PhotonView, RpcTarget and PunRPC as the game uses them;
// plain: an RPC that includes the local client calls the marked methods on its GameObject at once; in a
// shared room a room item's RPC also reaches the other clients' copies through the relay.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>Marks a method that PhotonView.RPC may call.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered,
        OthersBuffered,
        AllViaServer,
        AllBufferedViaServer
    }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>The view's number in the room, the same on every client's copy; 0 for a view the
        /// room does not share (every view of a solo room).</summary>
        public int ViewID { get; internal set; }

        /// <summary>Calls the [PunRPC] method of that name on every component of this GameObject
        /// when the target includes the local client (the only one in a solo room). In a shared room
        /// the copies of the other clients that the target names get it through the relay: All and
        /// the buffered targets run here at once and there when the relay forwards them (buffered
        /// ones also for players who join later), ViaServer ones run here too only when the relay
        /// sends them back, MasterClient runs only on the master.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogError("RPC '" + methodName + "' not sent: the client is not in a room.");
                return;
            }
            parameters ??= Array.Empty<object>();
            bool shared = PhotonNetwork.Shares(this);
            bool local = target switch
            {
                RpcTarget.Others or RpcTarget.OthersBuffered => false,
                RpcTarget.MasterClient => PhotonNetwork.IsMasterClient,
                RpcTarget.AllViaServer or RpcTarget.AllBufferedViaServer => !shared,
                _ => true
            };
            if (shared && !(target == RpcTarget.MasterClient && local)) PhotonNetwork.SendRpc(this, methodName, target, parameters);
            if (local) Execute(methodName, parameters);
        }

        internal void Execute(string methodName, object[] parameters)
        {
            bool found = false;
            foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour>())
            {
                foreach (MethodInfo method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true) || !Fits(method.GetParameters(), parameters)) continue;
                    found = true;
                    try
                    {
                        method.Invoke(behaviour, parameters);
                    }
                    catch (TargetInvocationException e) when (e.InnerException != null)
                    {
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                }
            }
            if (!found)
            {
                Debug.LogError("PhotonView on '" + gameObject.name + "' has no [PunRPC] method '" + methodName + "' taking " + parameters.Length + " argument(s).");
            }
        }

        private static bool Fits(ParameterInfo[] declared, object[] arguments)
        {
            if (declared.Length != arguments.Length) return false;
            for (int i = 0; i < declared.Length; i++)
            {
                Type type = declared[i].ParameterType;
                if (arguments[i] == null ? type.IsValueType : !type.IsInstanceOfType(arguments[i])) return false;
            }
            return true;
        }
    }
}
