// Player connection and lobby-ready events sent to the GameController object.
using UnityEngine;
using UnityEngine.EventSystems;

namespace com.lordelix.TIAD {
public interface INetworkGameEvents : IEventSystemHandler {
	void OnGamePlayerConnected();
	void OnGamePlayerDisconnected(GameObject player);
	void OnNetPlayerCreated(GameObject player);
	void OnNetPlayerDestroyed(GameObject player);
}

public interface ILobbyReadyEventHandler : IEventSystemHandler {
	void OnPlayerReady(NetPlayer player);
	void SetReady(GameObject player, bool ready);
}
}
