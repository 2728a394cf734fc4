/*
 * Extends Unity's networking manager so the server routes the custom player-transform message to
 * FNetworkTransform.HandleTransform, registering that handler at Start and again whenever the
 * server starts.
 */
using UnityEngine;
using UnityEngine.Networking;
public class FNetworkManager : NetworkManager
{
	#region Constants
	public const int cRenderInterpolationDelay = 200;
	#endregion Constants
	#region Structures
	public class MsgType
	{	
		/// <summary>
		/// Custom message id, set above the ids that Unity's built-in networking messages use.
		/// </summary>
		public const short FLocalPlayerTransform = 1000;
	}
	#endregion Structures
	#region Functions
	public FNetworkManager() : base()
	{
	}
	protected void Start()
	{
		NetworkServer.RegisterHandler(MsgType.FLocalPlayerTransform, FNetworkTransform.HandleTransform);
	}
	public override void OnStartServer()
	{
		base.OnStartServer();
		NetworkServer.RegisterHandler(MsgType.FLocalPlayerTransform, FNetworkTransform.HandleTransform);
	}
	#endregion Functions
}
