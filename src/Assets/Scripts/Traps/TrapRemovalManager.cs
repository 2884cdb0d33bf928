/*
 * Collects traps marked for removal, ignoring duplicates, and destroys them all in one pass on the
 * master client or in offline mode. Start sets the static Instance unless another instance already
 * holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.lordelix.TIAD
{
	public class TrapRemovalManager : Photon.PunBehaviour
	{

		private static TrapRemovalManager _instance;
		public static TrapRemovalManager Instance { get { return _instance; } }

		private List<BaseTrap> removedTraps = new List<BaseTrap>();

		void Start()
		{
			if (_instance == null || _instance == this)
			{
				_instance = this;
			}
		}

		public void AddRemovedTrap(BaseTrap trap)
		{
            if (removedTraps.Contains(trap)) return;
			removedTraps.Add(trap);
		}

		public void RemoveAllTraps()
		{
			if (PhotonNetwork.isMasterClient || PhotonNetwork.offlineMode)
			{
                foreach (BaseTrap trap in removedTraps)
				{
                    if (trap == null || trap.gameObject == null) continue;
					trap.DestroyTrap();
				}
			}
			// The list is cleared on every client, even where nothing was destroyed.
			removedTraps.Clear();
		}
	}
}
