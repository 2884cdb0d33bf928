// Namespaces that files name in their using lines (LevelGenGameState, PlayerScore, PlayerTrapPlacing, NetPlayer)
// but whose types are not in this tree.
namespace com.lordelix.TIAD.PunCallbacks
{
}

namespace com.lordelix.TIAD.Traps
{
}

namespace com.lordelix.TIAD.replay
{
}

namespace PlaceInventory
{
}
