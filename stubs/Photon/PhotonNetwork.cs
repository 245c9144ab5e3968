// Stand-in for Photon PUN's PhotonNetwork and PhotonTargets: an in-process network with no server; sent RPCs are kept for the host.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public enum PhotonTargets { All, Others, MasterClient }

// Host-readable record of one RPC call.
public class SentRPC
{
	public PhotonView View;
	public string MethodName;
	public PhotonTargets Target;
	public object[] Parameters;
}

public static class PhotonNetwork
{
	static bool s_IsMasterClient;
	public static readonly List<SentRPC> Sent = new List<SentRPC>();
	static PhotonNetwork() { Host.OnReset += () => { s_IsMasterClient = false; Sent.Clear(); }; }

	public static bool isMasterClient { get { return s_IsMasterClient; } }

	// Host-facing: the role of this client, the opponent's delivery of a sent RPC, and a friend entry as the server would list it.
	public static void SetMasterClient(bool value) { s_IsMasterClient = value; }

	public static void Deliver(SentRPC rpc)
	{
		int n = rpc.Parameters == null ? 0 : rpc.Parameters.Length;
		foreach (MonoBehaviour b in rpc.View.GetComponents<MonoBehaviour>())
			for (System.Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType) {
				MethodInfo m = null;
				foreach (MethodInfo c in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (c.Name == rpc.MethodName && c.GetParameters().Length == n) m = c;
				if (m == null) continue;
				try { m.Invoke(b, rpc.Parameters); } catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
				break;
			}
	}

	public static FriendInfo AddFriend(string name, bool isOnline, string room)
	{
		return new FriendInfo { Name = name, IsOnline = isOnline, Room = room };
	}
}
