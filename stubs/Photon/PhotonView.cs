// Stand-in for Photon PUN's PhotonView: RPCs are recorded in PhotonNetwork.Sent for the host instead of going to a server.
using UnityEngine;

public class PhotonView : MonoBehaviour
{
	// As in PUN, target All also runs the method here at once, and so does MasterClient on the master client.
	public void RPC(string methodName, PhotonTargets target, params object[] parameters)
	{
		SentRPC rpc = new SentRPC { View = this, MethodName = methodName, Target = target, Parameters = parameters };
		PhotonNetwork.Sent.Add(rpc);
		if (target == PhotonTargets.All || target == PhotonTargets.MasterClient && PhotonNetwork.isMasterClient) PhotonNetwork.Deliver(rpc);
	}
}
