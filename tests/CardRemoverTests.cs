/*
 * Runs the CardRemover plugin inside a scene built by the constructor and checks what it shows and
 * does. The scene has a plugin host, a PlayerManager with two players, and a CardChoice object
 * carrying a PhotonView. Each test first sets up hands and pick state. It then advances time with
 * Engine.RunFrame so the plugin's UI catches up, and reads the active texts on the plugin's
 * canvas. Dispose restores the console, leaves any room, resets the engine and runs past the
 * end-of-pick guard, so the next test starts from a fresh scene.
 */
using System;
using System.IO;
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The plugin, the scene and PhotonNetwork are static state that every test shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CardRemover.Tests
{
    /// <summary>
    /// Each test loads the plugin as BepInEx does and plays the game's part on the stand-ins: player 0 is
    /// owned by this client (actor 1), player 1 by actor 2, and CardChoice carries a PhotonView.
    /// </summary>
    public class CardRemoverTests : IDisposable
    {
        private readonly Player local;
        private readonly Player other;
        private readonly PhotonView choiceView;
        /// <summary>
        /// Saved here so Dispose can undo the console redirection made by Capture.
        /// </summary>
        private readonly TextWriter console = Console.Out;

        public CardRemoverTests()
        {
            new GameObject("BepInEx_Manager").AddComponent<CardRemoverPlugin>();
            PlayerManager manager = new GameObject("PlayerManager").AddComponent<PlayerManager>();
            local = NewPlayer(0, 1);
            other = NewPlayer(1, 2);
            manager.players.Add(local);
            manager.players.Add(other);
            // The PhotonView on CardChoice is where the plugin attaches CardRemoverNetwork, and
            // the RPC tests send through choiceView.
            choiceView = new GameObject("CardChoice", typeof(PhotonView), typeof(CardChoice)).GetComponent<PhotonView>();
        }

        public void Dispose()
        {
            Console.SetOut(console);
            // Undoes CreateRoom and OfflineMode from the online and offline tests, so later tests
            // start outside any room.
            PhotonNetwork.LeaveRoom();
            PhotonNetwork.OfflineMode = false;
            Engine.Reset();
            // Past the 3 s end-of-pick guard that this test may have set.
            Engine.RunFrame(3f);
        }

        [Fact]
        public void Load_LeavesALiveUIObjectWhoseToggleStaysHiddenWhileNobodyPicks()
        {
            // Discards the constructor's scene and clears Log, so the assertions can only pass
            // through the load done here.
            Engine.Reset();
            CardRemoverPlugin.Log = null;
            new GameObject("BepInEx_Manager").AddComponent<CardRemoverPlugin>();
            Frame();

            Assert.NotNull(CardRemoverPlugin.Log);
            Assert.NotNull(GameObject.Find("CardRemover_UI").GetComponent<CardRemoverUI>());
            // No pick is running, so the toggle stays hidden and the canvas shows no text.
            Assert.Empty(Texts());
        }

        [Fact]
        public void Toggle_ShowsTheCardCountOnlyDuringTheLocalPlayersOwnPick()
        {
            Deal(local, Card("A"), Card("B"));
            // Player 1 is owned by actor 2, so this client sees no toggle, though the network
            // component is already attached.
            CardChoice.instance.StartPick(1);
            Frame();
            Assert.Empty(Texts());
            Assert.NotNull(choiceView.GetComponent<CardRemoverNetwork>());

            CardChoice.instance.StartPick(0);
            Frame();
            Assert.Equal(new[] { "МОИ КАРТЫ (2)" }, Texts());
        }

        [Fact]
        public void Panel_GroupsByObjectNameSortsByDisplayNameAndFollowsTheHand()
        {
            CardInfo zulu = Card("Alpha", "Zulu", CardInfo.Rarity.Rare);
            zulu.sprite = Sprite.Create(new Texture2D(1, 1, TextureFormat.ARGB32, false), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f), 100f);
            // Both "Alpha" cards share an object name, so they form one tile with a count. "Bravo"
            // shows as "Yankee", which sorts before "Zulu".
            Deal(local, zulu, Card("Bravo", "Yankee", CardInfo.Rarity.Common), Card("Alpha", "Zulu", CardInfo.Rarity.Rare));
            OpenPanel();
            // The first three texts are skipped. After them, each tile gives its display name and
            // button label, plus "x2" only for a group of more than one card.
            Assert.Equal(new[] { "Yankee", "Убрать", "Zulu", "Убрать", "x2" }, Texts().Skip(3));

            GameObject zuluTile = Tile("Zulu");
            // The tile's first child image holds the sprite of the group's first card.
            Assert.Same(zulu.sprite, zuluTile.transform.GetChild(0).GetComponent<Image>().sprite);
            Color gold = zuluTile.GetComponentsInChildren<Image>(false).Single(i => i.name == "Accent").color;
            Assert.Equal(new[] { 1f, 0.76f, 0.25f }, new[] { gold.r, gold.g, gold.b });

            // The card goes straight into the hand. The next frame rebuilds the panel, and
            // "Charlie" sorts first.
            local.data.currentCards.Add(Card("Charlie"));
            Frame();
            Assert.Equal(new[] { "Charlie", "Убрать", "Yankee" }, Texts().Skip(3).Take(3));
        }

        [Fact]
        public void Panel_ShowsAnEmptyHandAndClosesByXOrWhenThePickPasses()
        {
            OpenPanel();
            Assert.Contains("У тебя пока нет карт", Texts());

            // Closing the panel returns to the toggle, which still shows the count, here 0.
            GameObject.Find("Close").GetComponent<Button>().onClick.Invoke();
            Frame();
            Assert.Equal(new[] { "МОИ КАРТЫ (0)" }, Texts());

            GameObject.Find("CardsButton").GetComponent<Button>().onClick.Invoke();
            // The panel is reopened, then the pick passes to player 1; one frame later the whole
            // canvas is hidden.
            CardChoice.instance.pickrID = 1;
            Frame();
            Assert.Empty(Texts());
        }

        [Fact]
        public void RemovalOffline_TakesTheFirstCardOfThatNameAndEndsThePick()
        {
            PhotonNetwork.OfflineMode = true;
            CardInfo firstA = Card("A"), b = Card("B"), secondA = Card("A");
            Deal(local, firstA, b, secondA);
            OpenPanel();

            // Of the two "A" cards, the first in hand order (firstA) is removed, so b and secondA
            // remain in order.
            Tile("A").GetComponent<Button>().onClick.Invoke();

            Assert.Equal(new[] { b, secondA }, local.data.currentCards);
            Assert.Equal(0, CardChoice.instance.picks);
            Assert.False(CardChoice.instance.IsPicking);
            Assert.Null(GameObject.Find("CardsOverlay"));
        }

        [Fact]
        public void RemovalOnline_GoesThroughTheMasterClientAndEndsThePickForAll()
        {
            PhotonNetwork.CreateRoom("test");
            Deal(local, Card("A"));
            OpenPanel();
            StringWriter output = Capture();

            // CreateRoom leaves this client as master (actor 1), so the request comes back to it,
            // and the removal and end of pick are logged on the captured console.
            Tile("A").GetComponent<Button>().onClick.Invoke();

            Assert.Empty(local.data.currentCards);
            Assert.False(CardChoice.instance.IsPicking);
            Assert.Contains("Host accepted removal request for player 0, card 'A'.", output.ToString());
            Assert.Contains("CardChoice.RPCA_DoEndPick(3 cards", output.ToString());
        }

        [Fact]
        public void Request_RefusesOutsideTheOwnPickAndForBadInputWithoutSending()
        {
            PhotonNetwork.CreateRoom("test");
            Deal(local, Card("A"));
            Frame();
            StringWriter output = Capture();

            // Four refusals in turn: no pick has started, the pick belongs to player 1, the card
            // name is empty, and the player has no data.
            Assert.False(CardRemoverNetwork.Request(local, "A"));
            CardChoice.instance.StartPick(1);
            Assert.False(CardRemoverNetwork.Request(local, "A"));
            CardChoice.instance.StartPick(0);
            Assert.False(CardRemoverNetwork.Request(local, ""));
            Assert.False(CardRemoverNetwork.Request(new GameObject("NoData").AddComponent<Player>(), "A"));

            Assert.Single(local.data.currentCards);
            // No "Requesting removal" line appears, so none of the refused calls sent anything.
            Assert.DoesNotContain("Requesting removal", output.ToString());
        }

        [Fact]
        public void RemoveCardRpc_IgnoresANonMasterAForeignSenderAFinishedPickAndAnUnknownCard()
        {
            PhotonNetwork.CreateRoom("test");
            Deal(local, Card("A"));
            Deal(other, Card("B"));
            CardChoice.instance.StartPick(0);
            Frame();

            // With actor 2 as master, this client is not the master and ignores the RPC.
            PhotonNetwork.CurrentRoom.MasterClientId = 2;
            choiceView.RPC(CardRemoverNetwork.RemoveRpc, RpcTarget.MasterClient, 0, "A");
            Assert.Single(local.data.currentCards);
            PhotonNetwork.CurrentRoom.MasterClientId = 1;

            CardChoice.instance.StartPick(1);
            // Player 1 is owned by actor 2, but the sender is actor 1, so the request is ignored.
            choiceView.RPC(CardRemoverNetwork.RemoveRpc, RpcTarget.MasterClient, 1, "B");
            Assert.Single(other.data.currentCards);

            // Player 0 is no longer picking, so the request for "A" is ignored.
            choiceView.RPC(CardRemoverNetwork.RemoveRpc, RpcTarget.MasterClient, 0, "A");
            Assert.Single(local.data.currentCards);

            CardChoice.instance.StartPick(0);
            choiceView.RPC(CardRemoverNetwork.RemoveRpc, RpcTarget.MasterClient, 0, "Z");
            // An unknown card name leaves the pick running.
            Assert.True(CardChoice.instance.IsPicking);
        }

        [Fact]
        public void EndPickAfterRemoval_IgnoresARepeatWithinThreeSecondsAndAnotherClientsPlayer()
        {
            PhotonNetwork.OfflineMode = true;
            CardChoice.instance.StartPick(1);
            // Player 1 belongs to another client, so the pick is not ended.
            CardRemoverUI.EndPickAfterRemoval(1);
            Assert.True(CardChoice.instance.IsPicking);

            CardChoice.instance.StartPick(0);
            CardRemoverUI.EndPickAfterRemoval(0);
            Assert.False(CardChoice.instance.IsPicking);

            CardChoice.instance.StartPick(0);
            // Only 2.5 s have passed since the previous end, which is inside the 3 s guard, so
            // this call is ignored. After another 1 s (3.5 s in all), the next call ends the pick.
            Engine.RunFrame(2.5f);
            CardRemoverUI.EndPickAfterRemoval(0);
            Assert.True(CardChoice.instance.IsPicking);

            Engine.RunFrame(1f);
            CardRemoverUI.EndPickAfterRemoval(0);
            Assert.False(CardChoice.instance.IsPicking);
        }

        private static Player NewPlayer(int playerID, int ownerActor)
        {
            // The PhotonView's OwnerActorNr decides which client owns the player: actor 1 is this
            // client.
            GameObject go = new GameObject("Player" + playerID, typeof(PhotonView), typeof(CharacterData), typeof(Player));
            Player player = go.GetComponent<Player>();
            player.playerID = playerID;
            player.data = go.GetComponent<CharacterData>();
            player.data.view = go.GetComponent<PhotonView>();
            player.data.view.OwnerActorNr = ownerActor;
            return player;
        }

        private static CardInfo Card(string objectName, string cardName = null, CardInfo.Rarity rarity = CardInfo.Rarity.Common)
        {
            CardInfo card = new GameObject(objectName).AddComponent<CardInfo>();
            // Grouping in the panel uses the object name, while the displayed name comes from
            // cardName, which defaults to the object name.
            card.cardName = cardName ?? objectName;
            card.rarity = rarity;
            return card;
        }

        private static void Deal(Player player, params CardInfo[] cards) { player.data.currentCards.AddRange(cards); }

        /// <summary>
        /// One frame lasts 0.25 s, far less than the 3 s guard.
        /// </summary>
        private static void Frame() { Engine.RunFrame(0.25f); }

        private static void OpenPanel()
        {
            // The frame lets the toggle appear before it is clicked; without it, Find would return
            // no CardsButton.
            CardChoice.instance.StartPick(0);
            Frame();
            GameObject.Find("CardsButton").GetComponent<Button>().onClick.Invoke();
        }

        /// <summary>The texts that the plugin's canvas shows, in order.</summary>
        private static string[] Texts()
        {
            // Passing false skips inactive objects, so hidden parts of the UI contribute no text.
            return GameObject.Find("CardRemover_Canvas").GetComponentsInChildren<TMP_Text>(false).Select(t => t.text).ToArray();
        }

        private static GameObject Tile(string cardName)
        {
            // Single throws unless exactly one visible text equals the name. The tile is that
            // text's parent.
            return GameObject.Find("CardRemover_Canvas").GetComponentsInChildren<TMP_Text>(false).Single(t => t.text == cardName).transform.parent.gameObject;
        }

        private static StringWriter Capture()
        {
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            return output;
        }
    }
}
