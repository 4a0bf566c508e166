/*
 * Stand-in for Photon PUN, for one client in one process. The client is actor 1; CreateRoom puts
 * it into a room as its master client, and OfflineMode is PUN's offline switch. An RPC, whatever
 * its target, is delivered to this client at once: as PUN does, it calls the [PunRPC] method of
 * that name on the components of the view's GameObject, adding a PhotonMessageInfo whose Sender is
 * the local player where the method's last parameter takes one.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Photon.Realtime
{
    public class Player
    {
        public int ActorNumber { get; private set; }

        public Player(int actorNumber) { ActorNumber = actorNumber; }
    }

    public class Room
    {
        public string Name { get; private set; }
        public int MasterClientId { get; set; }

        public Room(string name, int masterClientId)
        {
            Name = name;
            MasterClientId = masterClientId;
        }
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public enum RpcTarget { All, MasterClient }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public struct PhotonMessageInfo
    {
        public Player Sender { get; private set; }

        public PhotonMessageInfo(Player sender) : this() { Sender = sender; }
    }

    public static class PhotonNetwork
    {
        public static bool OfflineMode { get; set; }
        public static Room CurrentRoom { get; private set; }
        public static bool InRoom { get { return CurrentRoom != null; } }
        public static Player LocalPlayer { get; } = new Player(1);

        public static bool IsMasterClient
        {
            get { return OfflineMode || (InRoom && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber); }
        }

        /// <summary>Makes a room with this client in it as the master client.</summary>
        public static bool CreateRoom(string roomName)
        {
            CurrentRoom = new Room(roomName, LocalPlayer.ActorNumber);
            return true;
        }

        public static bool LeaveRoom()
        {
            CurrentRoom = null;
            return true;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
        public int OwnerActorNr;
        private MonoBehaviour[] rpcMonoBehaviours;

        public bool IsMine { get { return OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber; } }

        /// <summary>PUN looks up RPC targets among the MonoBehaviours cached here; it fills the cache at the first RPC.</summary>
        public void RefreshRpcMonoBehaviourCache() { rpcMonoBehaviours = GetComponents<MonoBehaviour>(); }

        public void RPC(string methodName, RpcTarget target, params object[] parameters) { Deliver(methodName, parameters); }

        public void RPC(string methodName, Player targetPlayer, params object[] parameters) { Deliver(methodName, parameters); }

        private void Deliver(string methodName, object[] parameters)
        {
            if (rpcMonoBehaviours == null) RefreshRpcMonoBehaviourCache();
            bool found = false;
            foreach (MonoBehaviour behaviour in rpcMonoBehaviours)
            {
                if (behaviour == null) continue;
                foreach (MethodInfo method in behaviour.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.Name != methodName || !method.IsDefined(typeof(PunRPC), true)) continue;
                    ParameterInfo[] declared = method.GetParameters();
                    bool takesInfo = declared.Length == parameters.Length + 1 && declared[declared.Length - 1].ParameterType == typeof(PhotonMessageInfo);
                    method.Invoke(behaviour, takesInfo ? parameters.Concat(new object[] { new PhotonMessageInfo(PhotonNetwork.LocalPlayer) }).ToArray() : parameters);
                    found = true;
                }
            }
            if (!found) Console.WriteLine("PhotonView " + ViewID + " has no method '" + methodName + "' marked with [PunRPC].");
        }
    }
}
