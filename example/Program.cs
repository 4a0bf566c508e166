using System;
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CardRemover.Example
{
    /// <summary>
    /// Plays BepInEx's and the game's part on the stand-ins: loads the plugin, deals the local player the
    /// cards named on the command line, starts that player's pick, clicks the plugin's toggle and, with
    /// --remove NAME, the tile of that name, printing what the plugin's canvas shows after each step.
    /// Usage: [--online] [--remove NAME] CARD[:RARITY] ...
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            bool online = false;
            string remove = null;
            List<string> cards = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--online") online = true;
                else if (args[i] == "--remove" && i + 1 < args.Length) remove = args[++i];
                else cards.Add(args[i]);
            }

            // BepInEx gives the plugin a GameObject of its own, which runs its Awake.
            new GameObject("BepInEx_Manager").AddComponent<CardRemoverPlugin>();

            if (online) PhotonNetwork.CreateRoom("example");
            else PhotonNetwork.OfflineMode = true;

            int localActor = PhotonNetwork.LocalPlayer.ActorNumber;
            PlayerManager manager = new GameObject("PlayerManager").AddComponent<PlayerManager>();
            manager.players.Add(NewPlayer(0, localActor, cards));
            manager.players.Add(NewPlayer(1, localActor + 1, new List<string>()));
            new GameObject("CardChoice", typeof(PhotonView), typeof(CardChoice)).GetComponent<PhotonView>().ViewID = 1;

            Step("before the pick");
            CardChoice.instance.StartPick(0);
            Step("during the local player's pick");

            GameObject toggle = GameObject.Find("CardsButton");
            if (toggle == null)
            {
                Console.WriteLine("No toggle is shown.");
                return 1;
            }
            toggle.GetComponent<Button>().onClick.Invoke();
            Step("after a click on the toggle");

            if (remove != null)
            {
                Button tile = GameObject.Find("CardRemover_Canvas").GetComponentsInChildren<Button>(false)
                    .FirstOrDefault(b => b.GetComponentsInChildren<TMP_Text>(false).Any(t => t.text == remove));
                if (tile == null) Console.WriteLine("No tile is named '" + remove + "'.");
                else
                {
                    tile.onClick.Invoke();
                    Step("after a click on '" + remove + "'");
                }
            }

            Console.WriteLine("Local player's cards: " + string.Join(", ", manager.players[0].data.currentCards.Select(c => c.cardName)));
            Console.WriteLine("Pick still on: " + CardChoice.instance.IsPicking);
            return 0;
        }

        /// <summary>Runs a frame, then prints the texts of the canvas's active objects in order.</summary>
        private static void Step(string label)
        {
            Engine.RunFrame(0.25f);
            TMP_Text[] texts = GameObject.Find("CardRemover_Canvas").GetComponentsInChildren<TMP_Text>(false);
            Console.WriteLine("== " + label + ": " + string.Join(" | ", texts.Select(t => t.text)));
        }

        private static Player NewPlayer(int playerID, int ownerActor, List<string> cards)
        {
            GameObject go = new GameObject("Player" + playerID, typeof(PhotonView), typeof(CharacterData), typeof(Player));
            Player player = go.GetComponent<Player>();
            player.playerID = playerID;
            player.data = go.GetComponent<CharacterData>();
            player.data.view = go.GetComponent<PhotonView>();
            player.data.view.ViewID = 10 + playerID;
            player.data.view.OwnerActorNr = ownerActor;
            foreach (string card in cards) player.data.currentCards.Add(NewCard(card));
            return player;
        }

        /// <summary>A card from NAME[:RARITY]: object and display name NAME, with a sprite of that name.</summary>
        private static CardInfo NewCard(string spec)
        {
            string[] parts = spec.Split(':');
            CardInfo card = new GameObject(parts[0], typeof(RectTransform), typeof(CardInfo)).GetComponent<CardInfo>();
            card.cardName = parts[0];
            card.rarity = parts.Length > 1 ? (CardInfo.Rarity)Enum.Parse(typeof(CardInfo.Rarity), parts[1]) : CardInfo.Rarity.Common;
            card.sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.ARGB32, false), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f);
            card.sprite.name = parts[0];
            return card;
        }
    }
}
