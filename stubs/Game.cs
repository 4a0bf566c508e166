/*
 * Stand-in for the game's own classes, with the members the plugin uses. CardChoice.StartPick is
 * the stand-in's own start of a player's pick: it spawns a few cards to choose from, each with a
 * PhotonView and a PublicInt. Pick(null, true) and the RPC RPCA_DoEndPick both end the pick: the
 * spawned cards are destroyed and IsPicking turns false. Each says on standard output that it ran.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;

public class CardChoice : MonoBehaviour
{
    public static CardChoice instance;

    public bool IsPicking;
    public int pickrID;
    public int picks;
    public CardInfo[] cards;
    private List<GameObject> spawnedCards = new List<GameObject>();
    private static int nextViewID = 1000;

    private void Awake()
    {
        instance = this;
    }

    public void StartPick(int pickerID)
    {
        pickrID = pickerID;
        picks = 1;
        IsPicking = true;
        for (int i = 0; i < 3; i++)
        {
            GameObject card = new GameObject("PickCard" + i);
            card.AddComponent<PhotonView>().ViewID = ++nextViewID;
            card.AddComponent<PublicInt>().theInt = i;
            spawnedCards.Add(card);
        }
    }

    public void Pick(GameObject pickedCard, bool clear)
    {
        Console.WriteLine("CardChoice.Pick(" + (pickedCard == null ? "null" : pickedCard.name) + ", " + clear + ") ends the pick of player " + pickrID + ".");
        EndPick();
    }

    [PunRPC]
    public void RPCA_DoEndPick(int[] cardIDs, int targetCardID, int theInt, int pickId)
    {
        Console.WriteLine("CardChoice.RPCA_DoEndPick(" + cardIDs.Length + " cards, card " + targetCardID + ") ends the pick of player " + pickId + ".");
        EndPick();
    }

    private void EndPick()
    {
        foreach (GameObject card in spawnedCards) Destroy(card);
        spawnedCards.Clear();
        IsPicking = false;
    }
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;

    public List<Player> players = new List<Player>();

    private void Awake()
    {
        instance = this;
    }
}

public class Player : MonoBehaviour
{
    public int playerID;
    public CharacterData data;
}

public class CharacterData : MonoBehaviour
{
    public List<CardInfo> currentCards = new List<CardInfo>();
    public PhotonView view;
}

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }

    public string cardName;
    public string cardDestription;
    public Rarity rarity;
    public Color cardColor;
    public Sprite sprite;
    public GameObject cardBase;
    public GameObject cardArt;
    public CardInfoStat[] cardStats;
}

public class CardInfoStat { }

public class CardVisuals : MonoBehaviour
{
    public GameObject statsObj;
}

public class CardAnimation : MonoBehaviour { }

public class GeneralParticleSystem : MonoBehaviour { }

public class CardInfoDisplayer : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI effectText;
    public GameObject grid;

    /// <summary>Writes the texts and adds one row under the grid for each stat.</summary>
    public void DrawCard(CardInfoStat[] stats, string cardName, string description, Sprite image, bool isFlipped)
    {
        if (nameText != null) nameText.text = cardName;
        if (effectText != null) effectText.text = description;
        foreach (CardInfoStat stat in stats)
            new GameObject("Stat", typeof(RectTransform)).transform.SetParent(grid.transform, false);
    }
}

public class PublicInt : MonoBehaviour
{
    public int theInt;
}
