// Namespaces that files name in their using lines (LevelGenGameState, PlayerScore, PlayerTrapPlacing) but whose
// types are not in this tree.
namespace com.lordelix.TIAD.PunCallbacks {
}

namespace com.lordelix.TIAD.Traps {
}

namespace PlaceInventory {
}
