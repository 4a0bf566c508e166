/*
 * Lets the player who is currently picking a card drop one of their current cards, matched by
 * object name. Request checks the pick state first. Offline it calls ApplyRemove and ends the pick
 * directly. Online it sends RemoveRpc to the master client, whose handler repeats every check,
 * removes the card and sends RemoveDoneRpc back to the sender alone, and that reply ends the pick
 * there. FindPlayer is the lookup shared by both paths, and the static Log is null until
 * CardRemoverPlugin.Awake assigns it, so Awake must run before any of these methods log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Logging;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;
using ModdingUtils.Utils;

namespace CardRemover
{
    /// <summary>
    /// Synchronizes the removal of a player's drafted card between
    /// all clients, by asking the master client to perform the removal via a Photon RPC.
    /// </summary>
    public class CardRemoverNetwork : MonoBehaviour
    {
        /// <summary>
        /// These strings must match the handler method names exactly, because PUN dispatches RPCs
        /// by name.
        /// </summary>
        internal const string RemoveRpc = "CDR_RPCA_RemoveCard";
        internal const string RemoveDoneRpc = "CDR_RPCA_RemovalDone";

        /// <summary>Ask the host to remove <paramref name="cardObjectName"/> from the given player.</summary>
        /// <returns>True if the card was removed locally (offline mode) or the request was sent to the host;
        /// in the latter case the client should wait for the host's <see cref="CDR_RPCA_RemovalDone"/> reply.</returns>
        internal static bool Request(Player player, string cardObjectName)
        {
            // A missing player, player data or card list ends the request with false, and nothing
            // is sent.
            if (player == null || player.data == null || player.data.currentCards == null)
                return false;
            if (string.IsNullOrEmpty(cardObjectName))
                return false;

            // Make sure that player is actually picking a card right now.
            if (CardChoice.instance == null)
                return false;
            // Removal is allowed only during the requester's own pick, when pickrID equals their
            // playerID; the host checks this again.
            if (!CardChoice.instance.IsPicking || CardChoice.instance.pickrID != player.playerID)
                return false;

            // Single-player / offline: just do it directly.
            if (PhotonNetwork.OfflineMode || !PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null)
            {
                // With no room to go through, the change is applied locally and the pick is ended
                // right away, only if a card was really removed.
                bool didRemove = ApplyRemove(player.playerID, cardObjectName);
                if (didRemove)
                    CardRemoverUI.EndPickAfterRemoval(player.playerID);
                return didRemove;
            }

            // PUN invokes the RPC on components of the GameObject that carries this view, so
            // CDR_RPCA_RemoveCard runs only where a CardRemoverNetwork sits beside CardChoice's
            // PhotonView.
            PhotonView view = CardChoice.instance.GetComponent<PhotonView>();
            if (view == null)
            {
                CardRemoverPlugin.Log.LogWarning("CardChoice has no PhotonView; cannot request card removal.");
                return false;
            }

            CardRemoverPlugin.Log.LogInfo("Requesting removal of '" + cardObjectName + "' from player " + player.playerID + " via the host.");
            // Route it to the master client.
            view.RPC(RemoveRpc, RpcTarget.MasterClient, player.playerID, cardObjectName);
            // True here means only that the request was sent; the card is removed later, on the
            // host.
            return true;
        }

        /// <summary>Called on the master client when a client asks to remove a card.</summary>
        [PunRPC]
        public void CDR_RPCA_RemoveCard(int playerID, string cardObjectName, PhotonMessageInfo info)
        {
            // Every client that receives the call ignores it except the master client, so only one
            // client applies the removal.
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            CardRemoverPlugin.Log.LogInfo("Host received removal request from actor " + (info.Sender == null ? "?" : info.Sender.ActorNumber.ToString()) + " for player " + playerID + ", card '" + cardObjectName + "'.");

            Player target = FindPlayer(playerID);
            if (target == null || target.data == null || target.data.view == null)
            {
                return;
            }

            // Only accept the request from the client that actually owns that player.
            if (!PhotonNetwork.OfflineMode)
            {
                // A request counts only when the sending actor owns the target player's
                // PhotonView, so a client cannot remove cards from another player.
                int ownerActor = target.data.view.OwnerActorNr;
                if (info.Sender == null || ownerActor != info.Sender.ActorNumber)
                {
                    CardRemoverPlugin.Log.LogWarning("Rejected card removal request for player " + playerID + " from actor " + (info.Sender == null ? "?" : info.Sender.ActorNumber.ToString()));
                    return;
                }
            }

            // The pick may have moved on while the RPC was in transit, so the host checks the pick
            // state again against its own CardChoice.
            if (CardChoice.instance == null || !CardChoice.instance.IsPicking || CardChoice.instance.pickrID != playerID)
            {
                CardRemoverPlugin.Log.LogWarning("Ignored removal request for player " + playerID + ": that player is not currently picking a card.");
                return;
            }

            CardRemoverPlugin.Log.LogInfo("Host accepted removal request for player " + playerID + ", card '" + cardObjectName + "'.");
            if (ApplyRemove(playerID, cardObjectName))
            {
                // The reply goes to the sender alone, so only the requesting client ends its pick;
                // no reply is sent when the removal fails.
                PhotonView view = GetComponent<PhotonView>();
                if (view != null && info.Sender != null)
                {
                    view.RPC(RemoveDoneRpc, info.Sender, playerID);
                }
            }
        }

        /// <summary>Called on the requesting client after the host has removed the card.</summary>
        [PunRPC]
        public void CDR_RPCA_RemovalDone(int playerID)
        {
            // No state is checked here; the player ID from the host is passed straight on.
            CardRemoverUI.EndPickAfterRemoval(playerID);
        }

        /// <summary>Removes <paramref name="cardObjectName"/> from the player's hand.</summary>
        internal static bool ApplyRemove(int playerID, string cardObjectName)
        {
            Player target = FindPlayer(playerID);
            if (target == null || target.data == null || target.data.currentCards == null)
                return false;

            // This is the player's live card list, not a copy.
            List<CardInfo> cards = target.data.currentCards;

            // Locate the card by its object name.
            int index = -1;
            // Only the first card whose name matches is taken: for cards [A, B, A] and "A", index
            // becomes 0 and the later A stays.
            for (int i = 0; i < cards.Count; i++)
            {
                CardInfo info = cards[i];
                if (info != null && info.name == cardObjectName)
                {
                    index = i;
                    break;
                }
            }

            // An index of -1 means no card matched, so nothing is removed and false is returned.
            if (index < 0)
            {
                CardRemoverPlugin.Log.LogWarning("Card '" + cardObjectName + "' was not found in player " + playerID + "'s hand.");
                return false;
            }

            try
            {
                // The removal is delegated by index to ModdingUtils; any exception it throws is
                // logged and turned into false.
                ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(target, index);
                CardRemoverPlugin.Log.LogInfo("Removed card '" + cardObjectName + "' from player " + playerID + ".");
                return true;
            }
            catch (Exception ex)
            {
                CardRemoverPlugin.Log.LogError("Failed to remove card '" + cardObjectName + "': " + ex);
                return false;
            }
        }

        /// <summary>
        /// This does a linear search by playerID and returns null when the manager, its list or a
        /// match is missing.
        /// </summary>
        internal static Player FindPlayer(int playerID)
        {
            PlayerManager manager = PlayerManager.instance;
            if (manager == null || manager.players == null)
            {
                return null;
            }
            for (int i = 0; i < manager.players.Count; i++)
            {
                Player p = manager.players[i];
                if (p != null && p.playerID == playerID)
                {
                    return p;
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Plugin entry point; creates the persistent object that hosts the card removal UI.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency("com.willis.rounds.unbound", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("pykess.rounds.plugins.moddingutils", BepInDependency.DependencyFlags.HardDependency)]
    public class CardRemoverPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// BepInEx uses this GUID as the plugin's unique identity.
        /// </summary>
        public const string PluginGuid = "com.pro.rounds.cardremover";
        public const string PluginName = "Card Remover";
        public const string PluginVersion = "1.0.11";

        internal static ManualLogSource Log;

        private void Awake()
        {
            // Logger is exposed through the static Log so the network and UI code can log without
            // holding a reference to the plugin.
            Log = Logger;
            GameObject host = new GameObject("CardRemover_UI");
            // DontDestroyOnLoad keeps the UI host and its CardRemoverUI alive across scene loads.
            DontDestroyOnLoad(host);
            host.AddComponent<CardRemoverUI>();
            Log.LogInfo("Card Remover loaded. Cards can be removed from the card pick screen.");
        }
    }
}
