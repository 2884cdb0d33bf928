/*
 * Applies a player character's cosmetics and keeps them in sync: the name, the hat type, and
 * colour indices for the hat, hat detail, body, legs and skin. The owner loads starting values
 * from a PlayerConfig and sends each one through a Cmd method, which broadcasts a PunRPC to every
 * client. Each RPC hands off to an On...Changed handler that stores the value and redraws through
 * InternalCustomise. On the instance with game authority, the handler also writes the value back
 * to the config and schedules a save. OnPhotonSerializeView streams the same seven values in a
 * fixed order as a second path, and calls the same handlers only for values that differ.
 */
namespace com.lordelix.TIAD
{
    using UnityEngine;
    using System.Collections;

    using CustomisationOptions;

    public class CharacterCustomise : Photon.PunBehaviour, IPunObservable {
        /// <summary>
        /// Renderers tinted per body part; the hat renderers also get a second material slot when
        /// the chosen hat has a detail texture.
        /// </summary>
        [SerializeField] private Renderer[] hatRenderers;
        [SerializeField] private Renderer[] bodyRenders;
        [SerializeField] private Renderer[] legRenderers;
        [SerializeField] private Renderer[] skinRenderers;

        [SerializeField] private MeshFilter hatMesh;

        private HatData hatData;
        /// <summary>
        /// Indices passed to the Values colour lookups and to HatDefines; they are not
        /// range-checked here.
        /// </summary>
        private int hatColor;
        private int hatDetailColor;
        private int hatType;

        private int bodyColor;
        private int legColor;
        private int skinColor;

        private string playerName;

        /// <summary>
        /// Config entry that values are read from and written back to; set by Start for the online
        /// player or by StartLocalMultiplayer for a local slot, and null until one of them runs.
        /// </summary>
        private PlayerConfig targetPlayerConfig;

        public int HatColor{ get{ return hatColor; } }
        public int HatDetailColor{ get{ return hatDetailColor;} }
        public int HatType{ get{ return hatType; }}

        public int BodyColor { get { return bodyColor;} }
        public int LegColor { get { return legColor; } }
        public int SkinColor { get { return skinColor; } }

        public int LocalPlayerProfileIndex {get; private set;}

        /// <summary>
        /// Entry point for a local multiplayer slot: picks the config by index and passes false, so
        /// the stored config name is used rather than the Steam persona name.
        /// </summary>
        public void StartLocalMultiplayer(int configIndex) {
            this.LocalPlayerProfileIndex = configIndex;
            this.targetPlayerConfig = Config.User.LocalPlayers.Players[configIndex];

            this.SetStartingValues (false);
        }

        // Use this for initialization
        public void Start () {
            // Only the owning instance sends starting values, and only when online or in challenge
            // mode; other offline players get theirs through StartLocalMultiplayer.
            if (photonView.isMine && (!PhotonNetwork.offlineMode || CurrentChallengeData.IsChallengeMode)) {
                this.targetPlayerConfig = Config.User.Player;
                this.SetStartingValues (true);
            }
        }

        public override void OnPhotonInstantiate (PhotonMessageInfo info) {
            base.OnPhotonInstantiate (info);

            // Redraws on each client when the object is network-instantiated, using whatever
            // values the fields hold at that moment.
            this.InternalCustomise ();
        }

        private void SetStartingValues(bool useSteamName) {
            string newName = string.Empty;
            // The Steam name is used only when Steam is initialised and the caller asks for it;
            // otherwise the name comes from the config.
            if (SteamManager.Initialized && useSteamName) {
                newName = Steamworks.SteamFriends.GetPersonaName ();
            } else {
                newName = this.targetPlayerConfig.PlayerName;
            }

            // Each request is a separate RPC, so every receiver redraws once per value.
            this.CmdRequestChangeName (newName);
            this.CmdRequestHatColourChange (this.targetPlayerConfig.HatColourIndex);
            this.CmdRequestHatDetailColourChange (this.targetPlayerConfig.HatDetailColourIndex);
            this.CmdRequestBodyValueChange (this.targetPlayerConfig.BodyColourIndex);
            this.CmdRequestLegValueChange (this.targetPlayerConfig.LegColourIndex);
            this.CmdRequestSkinValueChange (this.targetPlayerConfig.SkinColourIndex);
            this.CmdRequestHatTypeChange (this.targetPlayerConfig.HatTypeIndex);
        }
        #region CustomiseMethods
        private void InternalCustomise() {
            gameObject.name = playerName;

            // A null hat, such as one from an index HatDefines does not resolve, leaves the mesh
            // unchanged and is treated as having no detail texture.
            HatData hd = HatDefines.GetDefines ().GetHat (hatType);

            if (hatMesh != null && hd != null) {
                hatMesh.mesh = hd.hatMesh;
            }
            foreach (Renderer rend in hatRenderers) {
                if (hd != null && hd.hasDetailTexture) {
                    // Detail hats need two materials: slot 0 for the main colour, and slot 1,
                    // copied from slot 0, for the detail colour.
                    if(rend.materials.Length < 2) {
                        Material[] newMat = new Material[2];
                        newMat [0] = rend.materials [0];
                        newMat [1] = new Material (rend.materials [0]);
                        rend.materials = newMat;
                    }
                    if(rend.materials.Length > 1) {
                        rend.materials[1].color = Values.GetAccessoryColour(hatDetailColor);
                    }
                } else {
                    // Without a detail texture, the second material is destroyed and the array is
                    // cut back to one, so a detail slot left from a previous hat does not linger.
                    if(rend.materials.Length > 1) {
                        Material oth = rend.materials [1];
                        GameObject.Destroy (oth);
                        Material[] newMat = new Material[1];
                        newMat [0] = rend.materials [0];
                        rend.materials = newMat;
                    }
                }

                // rend.material is slot 0, so the main hat colour is applied in both branches.
                rend.material.color = Values.GetAccessoryColour (hatColor);
            }
            foreach(Renderer rend in bodyRenders) {
                rend.material.color = Values.GetAccessoryColour (bodyColor);
            }
            foreach(Renderer rend in legRenderers) {
                rend.material.color = Values.GetAccessoryColour (legColor);
            }
            foreach(Renderer rend in skinRenderers) {
                rend.material.color = Values.GetSkinColour (skinColor);
            }

            // PlayerFX is optional; when it is present, its limbs are reset after recolouring.
            var pfx = base.GetComponent<PlayerFX> ();
            if (pfx != null) {
                pfx.ResetLimbs ();
            }
        }

        private void OnNameChanged(string name) {
            // The null check lets the first name through; an equal name does nothing, so there is
            // no redraw or save.
            if( playerName == null || !playerName.Equals(name)) {
                playerName = name;
                InternalCustomise ();
                PlayerHelper.ClearCache ();
                // The value is written back to the config and saved only when HasGameAuthority is
                // true.
                if (this.HasGameAuthority ()) {
                    this.targetPlayerConfig.PlayerName = name;
                    this.Save ();
                }
            }
        }

        /// <summary>
        /// The remaining handlers follow the same pattern: store the value, redraw everything, and
        /// persist under authority. Unlike OnNameChanged, they do not skip equal values.
        /// </summary>
        private void OnHatColourChanged(int newColour) {
            hatColor = newColour;
            InternalCustomise ();
            if (this.HasGameAuthority ()) {
                this.targetPlayerConfig.HatColourIndex = newColour;
                this.Save ();
            }
        }

        private void OnHatDetailColourChanged(int newColour) {
            hatDetailColor = newColour;
            InternalCustomise ();
            if (this.HasGameAuthority ()) {
                this.targetPlayerConfig.HatDetailColourIndex = newColour;
                this.Save ();
            }
        }

        private void OnHatTypeChanged(int newType) {
            hatType = newType;
            InternalCustomise ();
            if (this.HasGameAuthority ()) {
                this.targetPlayerConfig.HatTypeIndex = newType;
                this.Save ();
            }
        }

        private void OnBodyValueChanged(int newColour) {
            bodyColor = newColour;
            InternalCustomise ();
            if (this.HasGameAuthority ()) {
                this.targetPlayerConfig.BodyColourIndex = newColour;
                this.Save ();
            }
        }

        private void OnLegValueChanged(int newColour) {
            legColor = newColour;
            InternalCustomise ();
            if (this.HasGameAuthority ()) {
                this.targetPlayerConfig.LegColourIndex = newColour;
                this.Save ();
            }
        }

        private void OnSkinValueChanged(int newColour) {
            skinColor = newColour;
            InternalCustomise ();
            if (this.HasGameAuthority ()) {
                this.targetPlayerConfig.SkinColourIndex = newColour;
                this.Save ();
            }
        }
        #endregion

        #region Commands

        /// <summary>
        /// PunRPC entry points are looked up by name from the Cmd methods below, so the strings
        /// passed there must match these method names exactly.
        /// </summary>
        [PunRPC]
        public void RpcRequestHatTypeChange(int newValue) {OnHatTypeChanged (newValue);}

        [PunRPC]
        public void RpcRequestHatColourChange(int newValue) {OnHatColourChanged(newValue);}
        [PunRPC]
        public void RpcRequestHatDetailColourChange(int newValue) {OnHatDetailColourChanged (newValue);}

        [PunRPC]
        public void RpcRequestBodyValueChange(int newValue) {OnBodyValueChanged(newValue);}
        [PunRPC]
        public void RpcRequestLegValueChange(int newValue) {OnLegValueChanged(newValue);}
        [PunRPC]
        public void RpcRequestSkinValueChange(int newValue) {OnSkinValueChanged(newValue);}
        [PunRPC]
        public void RpcRequestChangeName(string newName) {OnNameChanged(newName);}

        /// <summary>
        /// Broadcasting to All includes the sender, so the local copy goes through the same handler
        /// as the remote ones.
        /// </summary>
        public void CmdRequestHatTypeChange(int newValue) {
            this.photonView.RPC("RpcRequestHatTypeChange", PhotonTargets.All, newValue);
        }
        public void CmdRequestHatColourChange(int newValue) {
            this.photonView.RPC("RpcRequestHatColourChange", PhotonTargets.All, newValue);
        }
        public void CmdRequestHatDetailColourChange(int newValue) {
            this.photonView.RPC("RpcRequestHatDetailColourChange", PhotonTargets.All, newValue);
        }
        public void CmdRequestBodyValueChange(int newValue) {
            this.photonView.RPC("RpcRequestBodyValueChange", PhotonTargets.All, newValue);
        }
        public void CmdRequestLegValueChange(int newValue) {
            this.photonView.RPC("RpcRequestLegValueChange", PhotonTargets.All, newValue);
        }
        public void CmdRequestSkinValueChange(int newValue) {
            this.photonView.RPC("RpcRequestSkinValueChange", PhotonTargets.All, newValue);
        }
        public void CmdRequestChangeName(string newName) {
            // The duplicate check compares against other players' GameObject names, which
            // InternalCustomise keeps equal to their playerName. Each case-insensitive match
            // appends '-' and a random character. The int overload of Random.Range excludes its
            // upper bound, so the character code falls between 33 and 121; for example, "Bob" next
            // to an existing "bob" could become "Bob-k".
            foreach (var player in PlayerHelper.GetPlayers ()) {
                if (player == this.gameObject) {
                    continue;
                }

                if (player.name.Equals (newName, System.StringComparison.OrdinalIgnoreCase)) {
                    newName = newName + "-" + (char)Random.Range (33, 122);
                }
            }

            this.photonView.RPC("RpcRequestChangeName", PhotonTargets.All, newName);

            // The local name and visuals are also set directly after sending.
            this.playerName = newName;
            this.InternalCustomise ();
        }
        #endregion

        #region Syncs
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            // Write and read order must stay identical: hat colour, hat detail, hat type, body,
            // leg, skin, then name.
            if (stream.isWriting) {
                stream.SendNext (hatColor);
                stream.SendNext (hatDetailColor);
                stream.SendNext (hatType);
                stream.SendNext (bodyColor);
                stream.SendNext (legColor);
                stream.SendNext (skinColor);
                stream.SendNext (playerName);
            } else {
                int netHatColour = (int)stream.ReceiveNext ();
                // Comparing first avoids a redraw and save each time a stream update arrives with
                // unchanged values.
                if(netHatColour != hatColor) {
                    OnHatColourChanged (netHatColour);
                }
                int netHatDetailColour = (int)stream.ReceiveNext ();
                if(netHatDetailColour != hatDetailColor) {
                    OnHatDetailColourChanged (netHatDetailColour);
                }
                int netHatType = (int)stream.ReceiveNext ();
                if(netHatType != hatType) {
                    OnHatTypeChanged (netHatType);
                }
                int netBC = (int)stream.ReceiveNext ();
                if(netBC != bodyColor) {
                    OnBodyValueChanged (netBC);
                }
                int netLC = (int)stream.ReceiveNext ();
                if(netLC != legColor) {
                    OnLegValueChanged (netLC);
                }
                int netSC = (int)stream.ReceiveNext ();
                if(netSC != skinColor) {
                    OnSkinValueChanged (netSC);
                }
                string netPN = (string)stream.ReceiveNext ();
                // A null name from the stream is ignored, and the current name is kept.
                if(netPN != null && !netPN.Equals(playerName)) {
                    OnNameChanged (netPN);
                }
            }
        }
        #endregion

        void Save() {
            // Debounce: each call cancels the pending save and restarts the timer, so a burst of
            // changes, such as the seven starting values, ends in one save 0.5 s after the last
            // change. StopAllCoroutines also stops any other coroutine running on this component.
            this.StopAllCoroutines ();
            this.StartCoroutine (this.SaveDelay ());
        }

        private IEnumerator SaveDelay() {
            yield return new WaitForSeconds (0.5f);
            ConfigLoader.SaveUserSettings ();
        }
    }
}
