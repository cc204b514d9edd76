// Stand-in for Photon PUN's Photon.Pun.PhotonView, RpcTarget and PunRPC as the game uses them;
// plain: an RPC calls the marked methods on its GameObject at once; in a shared room a room item's
// RPC also reaches the other clients' copies through the relay.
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

    /// <summary>The one target the plug-in sends to: every client, the sender included, buffered
    /// for players who join later.</summary>
    public enum RpcTarget
    {
        AllBuffered
    }

    public class PhotonView : MonoBehaviour
    {
        /// <summary>The view's number in the room, the same on every client's copy; 0 for a view the
        /// room does not share (every view of a solo room).</summary>
        public int ViewID { get; internal set; }

        /// <summary>Calls the [PunRPC] method of that name on every component of this GameObject at
        /// once (the local client is the only one in a solo room). In a shared room the other
        /// clients' copies get it when the relay forwards it, and so do players who join later.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (!PhotonNetwork.InRoom)
            {
                Debug.LogError("RPC '" + methodName + "' not sent: the client is not in a room.");
                return;
            }
            parameters ??= Array.Empty<object>();
            if (PhotonNetwork.Shares(this)) PhotonNetwork.SendRpc(this, methodName, parameters);
            Execute(methodName, parameters);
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
