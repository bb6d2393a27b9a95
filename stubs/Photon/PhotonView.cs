// Stand-in for Photon PUN's PhotonView and its component classes: only the members the scripts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget
    {
        All, Others, MasterClient, AllBuffered, OthersBuffered
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute
    {
    }

    public static class PunExtensions
    {
        public static PhotonView GetPhotonView(this GameObject go)
        {
            return go.GetComponent<PhotonView>();
        }
    }

    public class PhotonView : MonoBehaviour
    {
        static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        static readonly Dictionary<(Type, string, int), MethodInfo[]> rpcMethods = new Dictionary<(Type, string, int), MethodInfo[]>();

        [SerializeField]
        int viewID;
        internal int ownerActor;
        internal bool instantiated;

        public int ViewID
        {
            get => viewID;
            set
            {
                if (views.TryGetValue(viewID, out var old) && old == this)
                {
                    views.Remove(viewID);
                }
                viewID = value;
                Register();
            }
        }

        public object[] InstantiationData { get; internal set; }

        public bool IsMine => ownerActor == 0 ? PhotonNetwork.IsMasterClient : ownerActor == PhotonNetwork.LocalPlayer.ActorNumber;

        internal static IEnumerable<PhotonView> All => views.Values.ToList();

        public static PhotonView Find(int viewID)
        {
            return views.TryGetValue(viewID, out var view) && view != null ? view : null;
        }

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.Rpc(this, methodName, target, parameters ?? new object[0]);
        }

        internal void Register()
        {
            if (viewID != 0)
            {
                views[viewID] = this;
            }
        }

        void Awake()
        {
            Register();
        }

        void OnDestroy()
        {
            if (views.TryGetValue(viewID, out var view) && view == this)
            {
                views.Remove(viewID);
            }
        }

        internal void Invoke(string methodName, object[] args)
        {
            bool found = false;
            foreach (var component in GetComponents<MonoBehaviour>())
            {
                foreach (var method in Methods(component.GetType(), methodName, args.Length))
                {
                    found = true;
                    try
                    {
                        method.Invoke(component, args);
                    }
                    catch (TargetInvocationException e)
                    {
                        Debug.LogError("RPC " + methodName + " on " + name + " threw " + e.InnerException);
                    }
                    catch (ArgumentException e)
                    {
                        Debug.LogError("RPC " + methodName + " on " + name + " got arguments of the wrong types: " + e.Message);
                    }
                }
            }
            if (!found)
            {
                Debug.LogError("PhotonView " + viewID + " (" + name + ") has no [PunRPC] method " + methodName + " taking " + args.Length + " arguments");
            }
        }

        static MethodInfo[] Methods(Type type, string methodName, int count)
        {
            if (rpcMethods.TryGetValue((type, methodName, count), out var found))
            {
                return found;
            }
            var methods = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only methods whose parameter count equals the argument count match, so a
                    // [PunRPC] method with a trailing PhotonMessageInfo parameter, which PUN fills
                    // in, is not found here.
                    if (m.Name == methodName && m.GetParameters().Length == count && m.IsDefined(typeof(PunRPC), true)
                        && !methods.Any(k => k.GetBaseDefinition() == m.GetBaseDefinition()))
                    {
                        methods.Add(m);
                    }
                }
            }
            return rpcMethods[(type, methodName, count)] = methods.ToArray();
        }
    }

    /// <summary>
    /// Empty in this stub, without the photonView property that PUN's MonoBehaviourPun offers.
    /// </summary>
    public class MonoBehaviourPun : MonoBehaviour
    {
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviourPun, ILobbyCallbacks
    {
        public virtual void OnEnable()
        {
            PhotonNetwork.AddCallbackTarget(this);
        }

        public virtual void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnJoinedLobby()
        {
        }

        public virtual void OnRoomListUpdate(List<RoomInfo> roomList)
        {
        }

        public virtual void OnCreateRoomFailed(short returnCode, string message)
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnLeftRoom()
        {
        }

        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
        }

        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
        }
    }

    public class PhotonTransformView : MonoBehaviour
    {
        float sinceSent;

        void Update()
        {
            var view = GetComponent<PhotonView>();
            if (view == null || view.ViewID == 0 || !view.IsMine || !PhotonNetwork.InRoom)
            {
                return;
            }
            sinceSent += Time.deltaTime;
            // Sends at a fixed 0.1 s interval, apart from PUN's OnPhotonSerializeView path and
            // serialization rate.
            if (sinceSent >= 0.1f)
            {
                sinceSent = 0;
                PhotonNetwork.SendTransform(view, transform.position, transform.rotation);
            }
        }

        /// <summary>
        /// Snaps to the received pose, whereas PUN's PhotonTransformView moves toward it over later
        /// frames.
        /// </summary>
        internal void Apply(Vector3 position, Quaternion rotation)
        {
            transform.position = position;
            transform.rotation = rotation;
        }
    }

    internal class PhotonHandler : MonoBehaviour
    {
        void Update()
        {
            PhotonNetwork.Dispatch();
        }
    }
}
