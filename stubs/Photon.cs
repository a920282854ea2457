// Stand-in for Photon PUN and ExitGames: a room with this one client. PhotonView gets its ViewID on
// creation; an RPC to All (or to the MasterClient while this client is the master) calls the [PunRPC]
// method here; Others and OthersBuffered reach nobody. The host turns multiplayer on with InRoom.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, OthersBuffered }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo { }

    public static class PhotonNetwork
    {
        /// <summary>Off unless the host turns multiplayer on.</summary>
        public static bool InRoom { get; set; }
        public static bool IsMasterClient { get; set; } = true;

        public static void Destroy(GameObject targetGo) => UnityEngine.Object.Destroy(targetGo);
    }

    public class PhotonView : MonoBehaviour
    {
        private static int _nextViewId = 1001;

        public int ViewID { get; set; }

        private void Awake() => ViewID = _nextViewId++;

        public static PhotonView Find(int viewID) => FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.ViewID == viewID);

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            bool here = target == RpcTarget.All || (target == RpcTarget.MasterClient && PhotonNetwork.IsMasterClient);
            if (!here) return;
            foreach (Component c in gameObject.components.ToList())
            {
                MethodInfo m = c.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (m == null || m.GetCustomAttribute<PunRPC>() == null) continue;
                object[] args = m.GetParameters().Length == parameters.Length + 1
                    ? parameters.Append(new PhotonMessageInfo()).ToArray() : parameters;
                m.Invoke(c, args);
            }
        }
    }
}

namespace Photon.Realtime
{
    public enum ReceiverGroup { Others, All, MasterClient }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers { get; set; }
    }
}

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public object CustomData { get; set; }
    }

    public struct SendOptions
    {
        public bool Reliability { get; set; }
        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
    }
}
