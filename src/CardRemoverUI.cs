/*
 * Shows a screen-space overlay with a toggle button and a scrollable grid of the local player's
 * current cards while that player is picking, and passes a clicked card's object name to
 * CardRemoverNetwork.Request. Update runs every frame: it attaches CardRemoverNetwork to the
 * CardChoice object once, shows the button only during the local player's own pick with the panel
 * closed, and re-checks the open panel every 0.2 seconds. The grid is rebuilt only when a
 * signature of the card names changes. Each tile's picture comes from rendering a hidden copy of
 * the card with an off-screen orthographic camera, cached per object name in static state shared
 * by every instance. When a removal is applied, EndPickAfterRemoval ends the pick on the picker's
 * own client, preferring a broadcast of the game's end-of-pick RPC and falling back to a local
 * Pick call.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CardRemover
{
    /// <summary>
    /// Client-side UI: a "МОИ КАРТЫ" toggle shown only while the local player is picking a card,
    /// and a themed panel listing their cards. Clicking a card asks the host to remove it
    /// (see <see cref="CardRemoverNetwork"/>); the panel refreshes as the player's cards change.
    /// </summary>
    internal sealed class CardRemoverUI : MonoBehaviour
    {
        /// <summary>
        /// Seconds between signature checks while the panel is open. It is compared against
        /// Time.unscaledTime, so the throttle keeps running when the game's time scale is zero.
        /// </summary>
        private const float RefreshInterval = 0.2f;

        /// <summary>
        /// Palette for the overlay. The Button colours feed the toggle's ColorBlock. The Tile
        /// colours are the base that CreateTile blends with each card's accent colour.
        /// </summary>
        private static readonly Color PanelColor = new Color(0.055f, 0.060f, 0.075f, 0.985f);
        private static readonly Color ButtonNormal = new Color(0.10f, 0.11f, 0.14f, 0.96f);
        private static readonly Color ButtonHover = new Color(0.16f, 0.18f, 0.23f, 0.98f);
        private static readonly Color ButtonPressed = new Color(0.07f, 0.08f, 0.10f, 1f);
        private static readonly Color TileNormal = new Color(0.125f, 0.13f, 0.16f, 1f);
        private static readonly Color TileHover = new Color(0.19f, 0.20f, 0.25f, 1f);
        private static readonly Color TilePressed = new Color(0.08f, 0.09f, 0.11f, 1f);
        private static readonly Color TextColor = new Color(0.96f, 0.96f, 0.96f, 1f);
        private static readonly Color MutedColor = new Color(0.62f, 0.65f, 0.72f, 1f);

        /// <summary>
        /// With 5 columns of 210-unit cells, 16-unit gaps and 8 units of padding on each side, a
        /// full row is 1050 + 64 + 16 = 1130 units wide. That fits inside the 1192-unit-wide scroll
        /// area, and UpperCenter alignment splits the spare 62 units evenly.
        /// </summary>
        private const int GridColumns = 5;
        private static readonly Vector2 TileSize = new Vector2(210f, 300f);
        private static readonly Vector2 TileSpacing = new Vector2(16f, 16f);

        /// <summary>
        /// References created once by BuildUI and kept so that Update and the panel methods can
        /// show, hide and fill the parts without searching the hierarchy.
        /// </summary>
        private GameObject canvasGO;
        private GameObject buttonGO;
        private TMP_Text buttonLabel;
        private GameObject overlayGO;
        private GameObject panelGO;
        private RectTransform contentRT;
        private ScrollRect scrollRect;
        private GameObject emptyGO;
        /// <summary>
        /// Tile objects currently parented under contentRT. ClearTiles destroys and empties this
        /// list before every rebuild and whenever the panel closes.
        /// </summary>
        private readonly List<GameObject> tiles = new List<GameObject>();

        // --- Card artwork preview ---
        private const int PreviewLayerId = 31;
        /// <summary>
        /// Keyed by the card GameObject's name and shared by every instance of this class. A null
        /// value records a failed render, so GetCardFace returns it at once and never retries that
        /// card.
        /// </summary>
        private static readonly Dictionary<string, Sprite> faceCache = new Dictionary<string, Sprite>();
        /// <summary>
        /// Holds every captured texture that backs a sprite in faceCache.
        /// </summary>
        private static readonly List<Texture2D> textures = new List<Texture2D>();
        /// <summary>
        /// Names already logged by LogMissingPreviewOnce (capped at 8) and LogPreviewOnce (capped
        /// at 10), so the log gets one line per card and no more than a handful overall.
        /// </summary>
        private static readonly HashSet<string> missingLogged = new HashSet<string>();
        private static readonly HashSet<string> previewLogged = new HashSet<string>();

        /// <summary>
        /// Created lazily by EnsurePreviewCamera and kept across scene loads. It is enabled only
        /// around each explicit Render call in GetCardFace.
        /// </summary>
        private static Camera previewCamera;

        /// <summary>
        /// A viewedPlayerID of -1 means no player has been chosen yet. lastButtonCount starts at
        /// -1, which no card count can equal, so the first UpdateButtonLabel call always writes the
        /// label.
        /// </summary>
        private bool panelOpen;
        private int viewedPlayerID = -1;
        private string lastSignature = "";
        private int lastButtonCount = -1;
        private float nextRefreshTime;

        /// <summary>
        /// Static unscaled-time deadline before which EndPickAfterRemoval ignores calls. The
        /// initial -1 lets the first call through.
        /// </summary>
        private static float endingPickUntil = -1f;

        private void Awake()
        {
            // BuildUI must run before the first Update, because Update dereferences buttonGO and
            // overlayGO on every frame. Both start hidden.
            BuildUI();
            overlayGO.SetActive(false);
            buttonGO.SetActive(false);
        }

        private void Update()
        {
            // With no CardChoice there is no pick in progress, so the panel is closed and the
            // button hidden until one exists.
            CardChoice cardChoice = CardChoice.instance;
            if (cardChoice == null)
            {
                if (panelOpen) ClosePanel();
                buttonGO.SetActive(false);
                return;
            }

            // Adds the network component to the CardChoice object once.
            // RefreshRpcMonoBehaviourCache makes the object's PhotonView re-scan its components,
            // so RPC methods on the newly added component can be found when calls arrive.
            if (cardChoice.GetComponent<CardRemoverNetwork>() == null)
            {
                cardChoice.gameObject.AddComponent<CardRemoverNetwork>();
                PhotonView choiceView = cardChoice.GetComponent<PhotonView>();
                if (choiceView != null) choiceView.RefreshRpcMonoBehaviourCache();
            }

            // Unscaled time keeps the refresh throttle running when the game's time scale is zero.
            float now = Time.unscaledTime;
            bool isMyPick = IsMyPick(cardChoice);

            // UI buttons receive clicks only through an EventSystem, so one is ensured whenever
            // the button may be shown. Losing the pick, for example when another player starts
            // choosing, closes the panel.
            if (isMyPick) EnsureEventSystem();
            if (!isMyPick && panelOpen) ClosePanel();

            // The toggle and the open panel are never visible together. The label is recomputed
            // only while the button shows, and UpdateButtonLabel exits early when the count has
            // not changed.
            buttonGO.SetActive(isMyPick && !panelOpen);
            if (isMyPick && !panelOpen) UpdateButtonLabel();

            // While open, the panel calls Refresh at most once per RefreshInterval. Refresh
            // rebuilds tiles only if the card signature differs from the last one.
            if (panelOpen && now >= nextRefreshTime)
            {
                nextRefreshTime = now + RefreshInterval;
                Refresh(force: false);
            }
        }

        // ------------------------------------------------------------------ building

        private void BuildUI()
        {
            // GraphicRaycaster lets the buttons on this canvas receive pointer clicks. Parenting
            // to this component's transform ties the whole UI's lifetime to it.
            canvasGO = new GameObject("CardRemover_Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            canvasGO.transform.SetParent(transform, false);

            Canvas canvas = canvasGO.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws this overlay above screen-space canvases that use a lower
            // order.
            canvas.sortingOrder = 32000;

            CanvasScaler scaler = canvasGO.GetComponent<CanvasScaler>();
            // Every size and offset below is in 1920x1080 reference units. Matching at 0.5 blends
            // width and height scaling; at 3840x2160 both give a factor of 2, so the 340x70 button
            // covers 680x140 pixels.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            scaler.matchWidthOrHeight = 0.5f;

            BuildButton(canvasGO.transform);
            BuildPanel(canvasGO.transform);
        }

        private void BuildButton(Transform parent)
        {
            // The toggle sits in the bottom-right corner with its pivot on that corner: it is
            // 340x70 units and inset 32 units from the right and bottom edges.
            buttonGO = NewUIObject("CardsButton", parent);
            RectTransform rt = buttonGO.GetComponent<RectTransform>();
            rt.anchorMin = new Vector2(1f, 0f);
            rt.anchorMax = new Vector2(1f, 0f);
            rt.pivot = new Vector2(1f, 0f);
            rt.anchoredPosition = new Vector2(-32f, 32f);
            rt.sizeDelta = new Vector2(340f, 70f);

            Image background = buttonGO.AddComponent<Image>();
            // A white base colour lets the Button's colour tint show the ColorBlock colours
            // unchanged, because the tint is multiplied with the graphic's own colour.
            background.color = Color.white;

            Button button = buttonGO.AddComponent<Button>();
            button.targetGraphic = background;
            // With navigation off, keyboard or gamepad navigation never moves the selection onto
            // this button.
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            ColorBlock colors = button.colors;
            colors.normalColor = ButtonNormal;
            colors.highlightedColor = ButtonHover;
            colors.pressedColor = ButtonPressed;
            colors.disabledColor = new Color(0.10f, 0.10f, 0.10f, 0.40f);
            colors.colorMultiplier = 1f;
            colors.fadeDuration = 0.05f;
            button.colors = colors;
            button.onClick.AddListener(TogglePanel);

            // A light-blue accent bar down the left edge.
            GameObject accent = NewUIObject("Accent", buttonGO.transform);
            RectTransform accentRT = accent.GetComponent<RectTransform>();
            accentRT.anchorMin = new Vector2(0f, 0f);
            accentRT.anchorMax = new Vector2(0f, 1f);
            accentRT.pivot = new Vector2(0f, 0.5f);
            accentRT.sizeDelta = new Vector2(8f, 0f);
            Image accentImage = accent.AddComponent<Image>();
            accentImage.color = new Color(0.42f, 0.72f, 1f, 1f);
            // Turning off raycasts on decorations lets clicks on the accent bar reach the button
            // beneath it.
            accentImage.raycastTarget = false;

            // The initial text has no count. UpdateButtonLabel replaces it with the label plus the
            // local player's card count.
            buttonLabel = CreateText(buttonGO.transform, "МОИ КАРТЫ", 30f, TextAlignmentOptions.Center, TextColor);
            buttonLabel.rectTransform.anchorMin = Vector2.zero;
            buttonLabel.rectTransform.anchorMax = Vector2.one;
            // The label is inset 18 units on each side, and text that does not fit ends in an
            // ellipsis instead of wrapping.
            buttonLabel.rectTransform.offsetMin = new Vector2(18f, 0f);
            buttonLabel.rectTransform.offsetMax = new Vector2(-18f, 0f);
            buttonLabel.enableWordWrapping = false;
            buttonLabel.overflowMode = TextOverflowModes.Ellipsis;
        }

        private void BuildPanel(Transform parent)
        {
            // The overlay stretches over the whole screen and dims it. As a raycast-target Image
            // it also catches clicks on this canvas everywhere outside the panel while it is
            // active.
            overlayGO = NewUIObject("CardsOverlay", parent);
            Stretch(overlayGO.GetComponent<RectTransform>());
            Image overlayImage = overlayGO.AddComponent<Image>();
            overlayImage.color = new Color(0f, 0f, 0f, 0.72f);

            panelGO = NewUIObject("CardsPanel", overlayGO.transform);
            RectTransform panelRT = panelGO.GetComponent<RectTransform>();
            panelRT.anchorMin = new Vector2(0.5f, 0.5f);
            panelRT.anchorMax = new Vector2(0.5f, 0.5f);
            panelRT.pivot = new Vector2(0.5f, 0.5f);
            panelRT.anchoredPosition = Vector2.zero;
            // The panel is a 1240x860 box centred on screen. All the following children are
            // positioned against its edges.
            panelRT.sizeDelta = new Vector2(1240f, 860f);
            Image panelImage = panelGO.AddComponent<Image>();
            panelImage.color = PanelColor;

            // Header accent line.
            GameObject headerLine = NewUIObject("HeaderLine", panelGO.transform);
            RectTransform headerRT = headerLine.GetComponent<RectTransform>();
            headerRT.anchorMin = new Vector2(0f, 1f);
            headerRT.anchorMax = new Vector2(1f, 1f);
            headerRT.pivot = new Vector2(0.5f, 1f);
            // Offsets from -6 to 0 below the top edge give a 6-unit strip across the full width.
            headerRT.offsetMin = new Vector2(0f, -6f);
            headerRT.offsetMax = new Vector2(0f, 0f);
            Image headerImage = headerLine.AddComponent<Image>();
            headerImage.color = new Color(0.42f, 0.72f, 1f, 1f);
            headerImage.raycastTarget = false;

            TMP_Text title = CreateText(panelGO.transform, "МОИ КАРТЫ", 38f, TextAlignmentOptions.Left, TextColor);
            RectTransform titleRT = title.rectTransform;
            titleRT.anchorMin = new Vector2(0f, 1f);
            titleRT.anchorMax = new Vector2(1f, 1f);
            titleRT.pivot = new Vector2(0.5f, 1f);
            // The title fills the band from 16 to 64 units below the top. Its right edge stops 100
            // units short of the panel edge so it clears the 48-unit close button placed 20 units
            // from the right.
            titleRT.offsetMin = new Vector2(28f, -64f);
            titleRT.offsetMax = new Vector2(-100f, -16f);
            title.enableWordWrapping = false;

            TMP_Text hint = CreateText(panelGO.transform, "Нажми на карту, чтобы убрать её. Выбор карты при этом завершится.", 20f, TextAlignmentOptions.Left, MutedColor);
            RectTransform hintRT = hint.rectTransform;
            hintRT.anchorMin = new Vector2(0f, 1f);
            hintRT.anchorMax = new Vector2(1f, 1f);
            hintRT.pivot = new Vector2(0.5f, 1f);
            // The hint line sits just under the title, from 66 to 102 units below the top edge.
            hintRT.offsetMin = new Vector2(28f, -102f);
            hintRT.offsetMax = new Vector2(-28f, -66f);
            hint.enableWordWrapping = false;
            hint.overflowMode = TextOverflowModes.Ellipsis;

            BuildCloseButton();

            // Scroll area + grid content.
            GameObject scrollObject = NewUIObject("Scroll", panelGO.transform);
            RectTransform scrollRT = scrollObject.GetComponent<RectTransform>();
            scrollRT.anchorMin = new Vector2(0f, 0f);
            scrollRT.anchorMax = new Vector2(1f, 1f);
            scrollRT.offsetMin = new Vector2(24f, 24f);
            // The scroll area starts 118 units below the top, clear of the hint line's bottom at
            // 102, and is inset 24 units on the other sides. That leaves a 1192x718 viewport.
            scrollRT.offsetMax = new Vector2(-24f, -118f);
            scrollRect = scrollObject.AddComponent<ScrollRect>();
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            // Clamped movement stops the content at its ends. Inertia with a 0.1 deceleration rate
            // lets a flick settle quickly.
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.scrollSensitivity = 55f;
            scrollRect.inertia = true;
            scrollRect.decelerationRate = 0.1f;

            GameObject viewport = NewUIObject("Viewport", scrollObject.transform);
            RectTransform viewportRT = viewport.GetComponent<RectTransform>();
            Stretch(viewportRT);
            Image viewportImage = viewport.AddComponent<Image>();
            viewportImage.color = new Color(0f, 0f, 0f, 0.001f); // near-invisible, keeps the mask well defined
            // RectMask2D clips tiles to the viewport's rectangle, so rows scrolled out of view are
            // not drawn over the header.
            viewport.AddComponent<RectMask2D>();

            GameObject content = NewUIObject("Content", viewport.transform);
            // The content is pinned to the top and stretched to the viewport width; its height is
            // set by the ContentSizeFitter. For example, 7 cards make 2 rows, giving a height of 8
            // + 300 + 16 + 300 + 8 = 632 units.
            contentRT = content.GetComponent<RectTransform>();
            contentRT.anchorMin = new Vector2(0f, 1f);
            contentRT.anchorMax = new Vector2(1f, 1f);
            contentRT.pivot = new Vector2(0.5f, 1f);
            contentRT.anchoredPosition = Vector2.zero;
            contentRT.sizeDelta = Vector2.zero;
            GridLayoutGroup grid = content.AddComponent<GridLayoutGroup>();
            grid.padding = new RectOffset(8, 8, 8, 8);
            grid.spacing = TileSpacing;
            grid.cellSize = TileSize;
            grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            grid.constraintCount = GridColumns;
            grid.childAlignment = TextAnchor.UpperCenter;
            ContentSizeFitter fitter = content.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // ScrollRect needs both references to know what to move and which rectangle clamps it.
            scrollRect.viewport = viewportRT;
            scrollRect.content = contentRT;

            // The empty-state label covers exactly the scroll area's rectangle. RebuildTiles shows
            // it only when the player has no cards to list.
            emptyGO = NewUIObject("Empty", panelGO.transform);
            RectTransform emptyRT = emptyGO.GetComponent<RectTransform>();
            emptyRT.anchorMin = new Vector2(0f, 0f);
            emptyRT.anchorMax = new Vector2(1f, 1f);
            emptyRT.offsetMin = new Vector2(24f, 24f);
            emptyRT.offsetMax = new Vector2(-24f, -118f);
            TMP_Text emptyLabel = CreateText(emptyGO.transform, "У тебя пока нет карт", 28f, TextAlignmentOptions.Center, MutedColor);
            Stretch(emptyLabel.rectTransform);
            emptyGO.SetActive(false);
        }

        private void BuildCloseButton()
        {
            // A 48x48 box in the panel's top-right corner, 20 units from the right and 16 from the
            // top, that closes the panel without requesting anything.
            GameObject closeObject = NewUIObject("Close", panelGO.transform);
            RectTransform closeRT = closeObject.GetComponent<RectTransform>();
            closeRT.anchorMin = new Vector2(1f, 1f);
            closeRT.anchorMax = new Vector2(1f, 1f);
            closeRT.pivot = new Vector2(1f, 1f);
            closeRT.anchoredPosition = new Vector2(-20f, -16f);
            closeRT.sizeDelta = new Vector2(48f, 48f);
            Image closeImage = closeObject.AddComponent<Image>();
            closeImage.color = Color.white;
            Button closeButton = closeObject.AddComponent<Button>();
            closeButton.targetGraphic = closeImage;
            closeButton.navigation = new Navigation { mode = Navigation.Mode.None };
            ColorBlock colors = closeButton.colors;
            colors.normalColor = new Color(0.16f, 0.07f, 0.08f, 1f);
            colors.highlightedColor = new Color(0.35f, 0.11f, 0.13f, 1f);
            colors.pressedColor = new Color(0.10f, 0.04f, 0.05f, 1f);
            colors.colorMultiplier = 1f;
            colors.fadeDuration = 0.05f;
            closeButton.colors = colors;
            closeButton.onClick.AddListener(ClosePanel);

            TMP_Text closeText = CreateText(closeObject.transform, "X", 28f, TextAlignmentOptions.Center, TextColor);
            Stretch(closeText.rectTransform);
        }

        // ------------------------------------------------------------------ panel logic

        private void TogglePanel()
        {
            // When opening, the pick is checked again because the click can arrive after the local
            // pick has ended. Without a local player the panel stays closed.
            if (panelOpen) ClosePanel();
            else
            {
                if (!IsMyPick(CardChoice.instance)) return;
                Player localPlayer = GetLocalPlayer();
                if (localPlayer == null) return;

                // Clearing lastSignature and lastButtonCount forces the tile grid to rebuild now
                // and the button label to be recomputed once the panel closes. The first timed
                // refresh then follows one interval later.
                viewedPlayerID = localPlayer.playerID;
                panelOpen = true;
                lastSignature = "";
                lastButtonCount = -1;
                nextRefreshTime = Time.unscaledTime + RefreshInterval;
                // Clearing the selection keeps the toggle that was just clicked from staying in
                // its selected state while it is hidden.
                ClearSelection();
                overlayGO.SetActive(true);
                buttonGO.SetActive(false);
                Refresh(force: true);
                // A vertical normalized position of 1 scrolls to the top, so every opening starts
                // at the first row.
                if (scrollRect != null) scrollRect.verticalNormalizedPosition = 1f;
            }
        }

        private void ClosePanel()
        {
            // Tiles are destroyed on close, so the next open always builds them from the current
            // cards. The toggle reappears on the next Update if the pick is still the local
            // player's.
            panelOpen = false;
            overlayGO.SetActive(false);
            ClearTiles();
            ClearSelection();
        }

        private void OnCardClicked(string cardObjectName)
        {
            // The viewed player is looked up again at click time, because the tile may have been
            // built from an earlier state. The panel closes only when Request returns true;
            // otherwise it stays open for another try.
            Player player = FindViewedPlayer();
            if (player == null) return;
            if (CardRemoverNetwork.Request(player, cardObjectName)) ClosePanel();
        }

        private static void ClearSelection()
        {
            // EventSystem.current can be null, for example before EnsureEventSystem has run, so
            // the call is guarded.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>Called on every client when a removal is applied; the picking player's own client then ends the pick.</summary>
        internal static void EndPickAfterRemoval(int playerID)
        {
            CardChoice cardChoice = CardChoice.instance;
            // Every client calls this, but it does nothing unless a pick is running and belongs to
            // the given player.
            if (cardChoice == null || !cardChoice.IsPicking || cardChoice.pickrID != playerID) return;

            // Ending the pick twice moves the round along too fast, so ignore repeats for a short while.
            if (Time.unscaledTime < endingPickUntil) return;

            Player player = CardRemoverNetwork.FindPlayer(playerID);
            // Only the client whose PhotonView for that player IsMine continues, so one client
            // ends the pick.
            if (player == null || player.data == null || player.data.view == null || !player.data.view.IsMine) return;

            // The 3-second window starts only after the ownership checks pass, so other clients
            // never set it. For example, a call at t = 10 blocks repeats until t = 13.
            endingPickUntil = Time.unscaledTime + 3f;
            CardRemoverPlugin.Log.LogInfo($"Removal confirmed; ending card pick for player {playerID}.");
            // picks is zeroed before either ending path runs. The local Pick(null, true) fallback
            // is used whenever the broadcast cannot be sent or reports failure.
            cardChoice.picks = 0;
            if (!TryBroadcastVanillaEndPick(cardChoice, playerID)) cardChoice.Pick(null, true);
        }

        /// <summary>
        /// Sends the game's own end-of-pick RPC to every client, so every client clears its spawned cards.
        /// </summary>
        private static bool TryBroadcastVanillaEndPick(CardChoice choice, int playerID)
        {
            // Outside a networked room there are no other clients to reach, so the caller falls
            // back to ending the pick locally.
            if (!PhotonNetwork.InRoom || PhotonNetwork.OfflineMode || PhotonNetwork.CurrentRoom == null) return false;

            try
            {
                // Reads CardChoice's private spawnedCards list by reflection. A missing field, a
                // different type or an empty list all return false, which leads the caller to its
                // local fallback.
                System.Reflection.FieldInfo spawnedField = typeof(CardChoice).GetField("spawnedCards",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                List<GameObject> spawnedCards = spawnedField == null ? null : spawnedField.GetValue(choice) as List<GameObject>;
                if (spawnedCards == null || spawnedCards.Count == 0) return false;

                List<int> cardIds = new List<int>();
                // The RPC needs one reference card, taken from the first usable card. A ViewID of
                // 0 marks "none chosen yet".
                int referenceViewID = 0;
                int referenceUpgradeOption = 0;
                for (int i = 0; i < spawnedCards.Count; i++)
                {
                    GameObject card = spawnedCards[i];
                    if (card == null) continue;
                    PhotonView cardView = card.GetComponent<PhotonView>();
                    PublicInt upgradeOption = card.GetComponent<PublicInt>();
                    // Cards lacking either a PhotonView or a PublicInt are left out of the id list
                    // as well. Example: for [A (view 1001, int 2), null, B (view 1002, int 0)],
                    // the list becomes [1001, 1002], the reference view is 1001 and the option is
                    // 2.
                    if (cardView == null || upgradeOption == null) continue;
                    if (referenceViewID == 0)
                    {
                        referenceViewID = cardView.ViewID;
                        referenceUpgradeOption = upgradeOption.theInt;
                    }
                    cardIds.Add(cardView.ViewID);
                }
                if (referenceViewID == 0) return false;

                PhotonView choiceView = choice.GetComponent<PhotonView>();
                if (choiceView == null) return false;

                CardRemoverPlugin.Log.LogInfo(
                    $"Broadcasting vanilla end-of-pick so every client clears its cards (player {playerID}).");
                // Arguments go in the order int[], int, int, int to the game's RPC. RpcTarget.All
                // also runs it on this client.
                choiceView.RPC("RPCA_DoEndPick",
                    RpcTarget.All,
                    cardIds.ToArray(),
                    referenceViewID,
                    referenceUpgradeOption,
                    playerID);
                return true;
            }
            catch (Exception ex)
            {
                // Any failure in reflection or in sending is logged and reported as false, so the
                // caller still ends the pick with its local Pick call.
                CardRemoverPlugin.Log.LogWarning("Vanilla end-of-pick broadcast failed: " + ex);
                return false;
            }
        }

        private void Refresh(bool force)
        {
            // If the viewed player no longer exists, the panel closes instead of showing stale
            // tiles.
            Player player = FindViewedPlayer();
            if (player == null)
            {
                ClosePanel();
                return;
            }

            string signature = BuildSignature(player);
            // The signature skips a rebuild when the card list is unchanged. force is used on
            // opening, where the old tiles were already destroyed.
            if (!force && signature == lastSignature) return;
            lastSignature = signature;
            RebuildTiles(player);
        }

        private void RebuildTiles(Player player)
        {
            // Tiles are created in GroupCards' sorted order, which is also their position order in
            // the grid.
            ClearTiles();
            List<CardGroup> groups = GroupCards(player);
            emptyGO.SetActive(groups.Count == 0);

            for (int i = 0; i < groups.Count; i++)
                tiles.Add(CreateTile(groups[i]));

            // Forces the grid and size fitter to lay out now, so the content height and scroll
            // range match the new tiles this frame instead of after the next layout pass.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRT);
        }

        private GameObject CreateTile(CardGroup group)
        {
            GameObject tileObject = NewUIObject("CardTile", contentRT);

            // The same accent colour tints the tile background, fills the bottom strip and,
            // darkened, stands in for missing art.
            Color accent = GetAccentColor(group.Card);

            Image tileImage = tileObject.AddComponent<Image>();
            tileImage.color = Color.white;

            Button tileButton = tileObject.AddComponent<Button>();
            tileButton.targetGraphic = tileImage;
            tileButton.navigation = new Navigation { mode = Navigation.Mode.None };
            ColorBlock colors = tileButton.colors;
            // Example: TileNormal blended 15% toward the Rare gold (1, 0.76, 0.25) gives r = 0.125
            // + 0.875 × 0.15 ≈ 0.256, g ≈ 0.225 and b ≈ 0.174.
            colors.normalColor = Blend(TileNormal, accent, 0.15f);
            colors.highlightedColor = Blend(TileHover, accent, 0.22f);
            colors.pressedColor = TilePressed;
            colors.colorMultiplier = 1f;
            colors.fadeDuration = 0.05f;
            tileButton.colors = colors;
            // Only the name string is captured by the click handler. It is the object-name key
            // that GroupCards used to merge duplicates.
            string cardObjectName = group.ObjectName;
            tileButton.onClick.AddListener(() => OnCardClicked(cardObjectName));

            // Card artwork, mirrored horizontally.
            GameObject imageObject = NewUIObject("Art", tileObject.transform);
            RectTransform imageRT = imageObject.GetComponent<RectTransform>();
            imageRT.anchorMin = new Vector2(0f, 1f);
            imageRT.anchorMax = new Vector2(1f, 1f);
            imageRT.pivot = new Vector2(0.5f, 1f);
            // The art area is inset 12 units from the tile's sides and spans 12 to 244 units below
            // its top, a 186x232 box inside the 210x300 tile. preserveAspect keeps the captured
            // image's proportions.
            imageRT.offsetMin = new Vector2(12f, -244f);
            imageRT.offsetMax = new Vector2(-12f, -12f);
            imageRT.localScale = new Vector3(-1f, 1f, 1f);
            Image artImage = imageObject.AddComponent<Image>();
            artImage.raycastTarget = false;
            artImage.preserveAspect = true;
            Sprite artSprite = GetCardPreview(group.Card);
            if (artSprite != null)
            {
                artImage.sprite = artSprite;
                artImage.color = Color.white;
            }
            else
            {
                // Without art, a 65%-brightness version of the accent fills the slot. For example,
                // gold (1, 0.76, 0.25) becomes (0.65, 0.494, 0.163).
                artImage.color = Blend(accent, Color.black, 0.35f);
                LogMissingPreviewOnce(group.ObjectName);
            }

            // Card name.
            string displayName = !string.IsNullOrEmpty(group.Card != null ? group.Card.cardName : null) ? group.Card.cardName : group.ObjectName;
            // The display name prefers cardName and falls back to the object name when cardName is
            // null or empty. GroupCards sorts by the same rule, so tile order follows the visible
            // names.
            TMP_Text name = CreateText(tileObject.transform, displayName, 21f, TextAlignmentOptions.Center, TextColor);
            name.rectTransform.anchorMin = new Vector2(0f, 0f);
            name.rectTransform.anchorMax = new Vector2(1f, 0f);
            name.rectTransform.pivot = new Vector2(0.5f, 0f);
            // From the bottom up, the tile holds a 5-unit accent strip, the small label from 6 to
            // 32 units and the wrapping name from 34 to 92 units, just below the art area.
            name.rectTransform.offsetMin = new Vector2(10f, 34f);
            name.rectTransform.offsetMax = new Vector2(-10f, 92f);
            name.enableWordWrapping = true;
            name.overflowMode = TextOverflowModes.Ellipsis;

            TMP_Text remove = CreateText(tileObject.transform, "Убрать", 16f, TextAlignmentOptions.Center, MutedColor);
            remove.rectTransform.anchorMin = new Vector2(0f, 0f);
            remove.rectTransform.anchorMax = new Vector2(1f, 0f);
            remove.rectTransform.pivot = new Vector2(0.5f, 0f);
            remove.rectTransform.offsetMin = new Vector2(10f, 6f);
            remove.rectTransform.offsetMax = new Vector2(-10f, 32f);
            remove.enableWordWrapping = false;

            // Accent strip along the bottom edge in the card's own color.
            GameObject accentStrip = NewUIObject("Accent", tileObject.transform);
            RectTransform accentRT = accentStrip.GetComponent<RectTransform>();
            accentRT.anchorMin = new Vector2(0f, 0f);
            accentRT.anchorMax = new Vector2(1f, 0f);
            accentRT.pivot = new Vector2(0.5f, 0f);
            accentRT.offsetMin = Vector2.zero;
            accentRT.offsetMax = new Vector2(0f, 5f);
            Image accentImage = accentStrip.AddComponent<Image>();
            accentImage.color = accent;
            accentImage.raycastTarget = false;

            // Count badge for stacked duplicates.
            if (group.Count > 1)
            {
                // The badge appears only for stacked copies: a 58x34 box 12 units in from the
                // top-right corner showing, for example, "x3".
                GameObject badge = NewUIObject("Count", tileObject.transform);
                RectTransform badgeRT = badge.GetComponent<RectTransform>();
                badgeRT.anchorMin = new Vector2(1f, 1f);
                badgeRT.anchorMax = new Vector2(1f, 1f);
                badgeRT.pivot = new Vector2(1f, 1f);
                badgeRT.anchoredPosition = new Vector2(-12f, -12f);
                badgeRT.sizeDelta = new Vector2(58f, 34f);
                Image badgeImage = badge.AddComponent<Image>();
                badgeImage.color = new Color(0.04f, 0.04f, 0.06f, 0.82f);
                badgeImage.raycastTarget = false;

                TMP_Text countText = CreateText(badge.transform, "x" + group.Count, 20f, TextAlignmentOptions.Center, new Color(1f, 0.83f, 0.40f, 1f));
                Stretch(countText.rectTransform);
            }
            
            return tileObject;
        }

        // ------------------------------------------------------------------ card artwork

        /// <summary>The card's own icon sprite, if the card component exposes one.</summary>
        private static Sprite GetCardIcon(CardInfo card)
        {
            // Returns the card's sprite field, or null when the card or its sprite is missing.
            if (card == null) return null;
            if (card.sprite != null) return card.sprite;
            return null;
        }

        private static Sprite GetPrefabIcon(GameObject root)
        {
            if (root == null) return null;
            Image rootImage = root.GetComponent<Image>();
            if (rootImage != null && rootImage.sprite != null) return rootImage.sprite;

            Image[] images = root.GetComponentsInChildren<Image>(true);
            for (int i = 0; i < images.Length; i++)
                if (images[i].sprite != null) return images[i].sprite;

            SpriteRenderer renderer = root.GetComponent<SpriteRenderer>();
            if (renderer != null && renderer.sprite != null) return renderer.sprite;

            SpriteRenderer[] renderers = root.GetComponentsInChildren<SpriteRenderer>(true);
            for (int i = 0; i < renderers.Length; i++)
                if (renderers[i].sprite != null) return renderers[i].sprite;
            return null;
        }

        private static Sprite GetCardPreview(CardInfo card)
        {
            // A rendered face is preferred. The card's plain sprite is used only when rendering
            // yields nothing, and either outcome is logged once per card name.
            Sprite face = GetCardFace(card);
            if (face != null)
            {
                LogPreviewOnce(card, "rendered card face");
                return face;
            }
            Sprite icon = GetCardIcon(card);
            LogPreviewOnce(card, icon != null ? "sprite '" + icon.name + "'" : "nothing");
            return icon;
        }

        private static void LogPreviewOnce(CardInfo card, string source)
        {
            string cardName = card != null && card.gameObject != null ? card.gameObject.name : "?";
            // HashSet.Add returns false for a name already logged, and logging stops entirely
            // after 10 distinct names.
            if (previewLogged.Count >= 10 || !previewLogged.Add(cardName)) return;
            CardRemoverPlugin.Log.LogInfo($"Card preview '{cardName}': {source}");
        }

        /// <summary>
        /// Renders the card's face off-screen once, from the game camera's angle, and turns it into a sprite.
        /// If the front comes out blank, the card is captured from the other side.
        /// </summary>
        private static Sprite GetCardFace(CardInfo card)
        {
            // A card with neither cardBase nor cardArt is swapped for another CardInfo with the
            // same cardName from CardChoice.cards. From then on, the cache key and everything
            // rendered come from that card.
            if (card == null || card.gameObject == null) return null;

            if (card.cardBase == null && card.cardArt == null)
            {
                CardInfo canonical = FindCanonicalCard(card);
                if (canonical != null) card = canonical;
            }

            string objectName = card.gameObject.name;
            // A cached null is returned just like a sprite, so each card name goes through the
            // render at most once.
            if (faceCache.TryGetValue(objectName, out Sprite cached)) return cached;

            Sprite result = null;
            GameObject isolatedRoot = null;
            RenderTexture renderTexture = null;
            try
            {
                // The copy is made from cardBase when set, otherwise from the whole card object.
                GameObject sourceRoot = card.cardBase != null ? card.cardBase : card.gameObject;
                if (sourceRoot == null)
                {
                    faceCache[objectName] = null;
                    return null;
                }

                // Render an isolated copy rather than the card object itself.
                isolatedRoot = UnityEngine.Object.Instantiate(sourceRoot);
                isolatedRoot.name = "CardRemoverPreview";
                isolatedRoot.SetActive(true);
                isolatedRoot.transform.SetParent(null, false);
                isolatedRoot.transform.position = new Vector3(20000f, 20000f, 0f);
                isolatedRoot.transform.rotation = Quaternion.identity;
                SetLayerRecursively(isolatedRoot.transform, PreviewLayerId);

                CardVisuals[] copiedVisuals = isolatedRoot.GetComponentsInChildren<CardVisuals>(true);
                for (int i = 0; i < copiedVisuals.Length; i++)
                {
                    // A still picture does not need the card's animation.
                    copiedVisuals[i].enabled = false;
                }

                // Animation and particle components are disabled as well, so their per-frame code
                // does not change the copy before it is captured.
                CardAnimation[] copiedAnimations = isolatedRoot.GetComponentsInChildren<CardAnimation>(true);
                for (int i = 0; i < copiedAnimations.Length; i++) copiedAnimations[i].enabled = false;

                GeneralParticleSystem[] copiedParticles = isolatedRoot.GetComponentsInChildren<GeneralParticleSystem>(true);
                for (int i = 0; i < copiedParticles.Length; i++) copiedParticles[i].enabled = false;

                // On the copy, the name is shown upper-cased in white. The effect text is shown
                // only when cardDestription is not empty.
                CardInfoDisplayer copiedInfo = isolatedRoot.GetComponentInChildren<CardInfoDisplayer>(true);
                if (copiedInfo != null)
                {
                    // Text and stat bars may still be hidden on a fresh copy, so switch them on here.
                    if (copiedInfo.nameText != null)
                    {
                        copiedInfo.nameText.gameObject.SetActive(true);
                        copiedInfo.nameText.text = (card.cardName ?? "").ToUpper();
                        copiedInfo.nameText.color = Color.white;
                    }
                    if (copiedInfo.effectText != null && !string.IsNullOrEmpty(card.cardDestription))
                    {
                        copiedInfo.effectText.gameObject.SetActive(true);
                        copiedInfo.effectText.text = card.cardDestription;
                    }

                    if (copiedInfo.grid != null)
                    {
                        // Fill the stat bars if the copy has none yet.
                        if (copiedInfo.grid.transform.childCount == 0 && card.cardStats != null)
                            copiedInfo.DrawCard(card.cardStats, card.cardName, card.cardDestription, card.sprite, isFlipped: false);

                        copiedInfo.grid.SetActive(true);
                        Transform gridTransform = copiedInfo.grid.transform;
                        for (int i = 0; i < gridTransform.childCount; i++)
                            gridTransform.GetChild(i).gameObject.SetActive(true);
                    }
                }

                CardVisuals copiedCardVisuals = isolatedRoot.GetComponentInChildren<CardVisuals>(true);
                // statsObj is switched on here because its rectangle later counts toward the
                // capture bounds only while it is active.
                if (copiedCardVisuals != null && copiedCardVisuals.statsObj != null) copiedCardVisuals.statsObj.SetActive(true);

                // Put the card's art into the "Art" slot, unless a child of the same name is already there.
                if (card.cardArt != null)
                {
                    // The art is added under the first descendant named "Art". A copy whose slot
                    // already has a child with the art's name keeps that child.
                    Transform slot = FindDescendant(isolatedRoot.transform, "Art");
                    if (slot != null)
                    {
                        bool alreadyPresent = false;
                        for (int i = 0; i < slot.childCount; i++)
                        {
                            if (slot.GetChild(i).name == card.cardArt.name)
                            {
                                alreadyPresent = true;
                                break;
                            }
                        }

                        if (!alreadyPresent)
                        {
                            GameObject artObject = UnityEngine.Object.Instantiate(card.cardArt, slot, false);
                            artObject.transform.localPosition = Vector3.zero;
                            artObject.transform.localRotation = Quaternion.identity;
                            artObject.transform.localScale = Vector3.one;
                            // The art is instantiated after the earlier layer pass, so it has to
                            // be moved onto the preview layer separately.
                            SetLayerRecursively(artObject.transform, PreviewLayerId);
                        }
                    }
                }

                // Hide the back and the other pieces that would cover the face.
                Transform backFace = FindDescendant(isolatedRoot.transform, "Back");
                // FindDescendant returns only the first object with each name, so only that one is
                // hidden.
                if (backFace != null) backFace.gameObject.SetActive(false);
                Transform blockFront = FindDescendant(isolatedRoot.transform, "BlockFront");
                if (blockFront != null) blockFront.gameObject.SetActive(false);
                Transform damagable = FindDescendant(isolatedRoot.transform, "Damagable");
                if (damagable != null) damagable.gameObject.SetActive(false);

                // Render every canvas in world space so the preview camera sees it.
                Canvas[] canvases = isolatedRoot.GetComponentsInChildren<Canvas>(true);
                for (int i = 0; i < canvases.Length; i++)
                {
                    // Screen-space canvases are not drawn by a camera rendering the scene, so each
                    // canvas in the copy is switched to world space for the preview camera to
                    // capture it.
                    canvases[i].renderMode = RenderMode.WorldSpace;
                    canvases[i].worldCamera = null;
                }

                // Capture at full opacity, not mid-fade.
                CanvasGroup[] canvasGroups = isolatedRoot.GetComponentsInChildren<CanvasGroup>(true);
                for (int i = 0; i < canvasGroups.Length; i++) canvasGroups[i].alpha = 1f;

                // The picture covers the front face, the stat grid and the stats.
                Transform frontFace = FindDescendant(isolatedRoot.transform, "Front");
                // When the copy has no "Front" child, the copy's root stands in. It only counts
                // toward the bounds if it is an active RectTransform.
                if (frontFace == null) frontFace = isolatedRoot.transform;

                List<Transform> facePieces = new List<Transform> { frontFace };
                Transform contents = FindDescendant(isolatedRoot.transform, "Grid");
                if (contents != null) facePieces.Add(contents);
                if (copiedCardVisuals != null && copiedCardVisuals.statsObj != null)
                    facePieces.Add(copiedCardVisuals.statsObj.transform);

                // If none of the pieces is an active RectTransform with a non-zero size, nothing
                // can be framed, and a null is cached for this card.
                if (!TryGetWorldRect(facePieces, out Vector3 center, out Vector2 worldSize))
                {
                    faceCache[objectName] = null;
                    return null;
                }

                EnsurePreviewCamera();

                // Width is fixed at 384 pixels, and height follows the face's world aspect,
                // clamped to 192 to 768. Example: a 2.5x3.5 face gives 384 × 1.4 = 537.6, so 538
                // pixels, an aspect of about 0.714, and an orthographic size of max(1.75, 1.751) ×
                // 1.03 ≈ 1.80, which leaves a 3% margin.
                int width = 384;
                int height = Mathf.Clamp(Mathf.RoundToInt(width * worldSize.y / worldSize.x), 192, 768);
                float aspect = (float)width / height;

                // The temporary render texture has a 16-bit depth buffer and is always returned in
                // the finally block.
                renderTexture = RenderTexture.GetTemporary(width, height, 16, RenderTextureFormat.ARGB32);
                previewCamera.targetTexture = renderTexture;
                previewCamera.orthographic = true;
                previewCamera.aspect = aspect;
                previewCamera.orthographicSize = Mathf.Max(worldSize.y * 0.5f, (worldSize.x * 0.5f) / aspect) * 1.03f;
                previewCamera.clearFlags = CameraClearFlags.SolidColor;
                // The clear colour is fully transparent, so pixels the card does not cover keep
                // zero alpha, which is what IsBlank checks.
                previewCamera.backgroundColor = new Color(0f, 0f, 0f, 0f);
                previewCamera.cullingMask = 1 << PreviewLayerId; // nothing but the card

                Camera gameCamera = GetGameCamera();
                Vector3 forward = gameCamera != null ? gameCamera.transform.forward : Vector3.forward;
                Quaternion viewRotation = gameCamera != null ? gameCamera.transform.rotation : Quaternion.identity;

                // The camera is placed 20 units back from the face centre along the game camera's
                // forward direction and shares its rotation. That distance lies within the 0.1 to
                // 100 clip range set in EnsurePreviewCamera.
                previewCamera.transform.position = center - forward * 20f;
                previewCamera.transform.rotation = viewRotation;
                previewCamera.enabled = true;
                previewCamera.Render();

                Texture2D captured = CaptureToTexture(renderTexture, width, height);
                if (IsBlank(captured))
                {
                    // A blank first shot means the camera looked at the back of the face. The
                    // second shot comes from the opposite side, turned 180 degrees about the local
                    // Y axis.
                    UnityEngine.Object.Destroy(captured);

                    previewCamera.transform.position = center + forward * 20f;
                    previewCamera.transform.rotation = viewRotation * Quaternion.Euler(0f, 180f, 0f);
                    previewCamera.enabled = true;
                    previewCamera.Render();
                    captured = CaptureToTexture(renderTexture, width, height);
                }

                if (IsBlank(captured))
                {
                    // If both shots are blank, the texture is discarded and result stays null, so
                    // the card is cached as having no face.
                    UnityEngine.Object.Destroy(captured);
                }
                else
                {
                    captured.wrapMode = TextureWrapMode.Clamp;
                    captured.filterMode = FilterMode.Bilinear;
                    // The sprite covers the whole texture, has its pivot at the centre and uses
                    // 100 pixels per unit.
                    result = Sprite.Create(captured, new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f), 100f);
                    result.name = "CardPreview_" + objectName;
                    textures.Add(captured);
                }
            }
            catch (Exception ex)
            {
                // On an exception, result stays null. The finally block still tidies up, and the
                // null is cached below so the failing card is not rendered again.
                CardRemoverPlugin.Log.LogWarning($"Card preview failed for '{(card != null ? card.gameObject.name : "?")}': {ex.Message}");
            }
            finally
            {
                // This also runs on the early returns inside the try: the camera is detached and
                // disabled, the render texture is released and the copy is destroyed.
                if (previewCamera != null)
                {
                    previewCamera.targetTexture = null;
                    previewCamera.enabled = false;
                }

                if (renderTexture != null) RenderTexture.ReleaseTemporary(renderTexture);

                if (isolatedRoot != null) UnityEngine.Object.Destroy(isolatedRoot);
            }

            faceCache[objectName] = result;
            return result;
        }

        // ------------------------------------------------------------------ snapshot capture

        /// <summary>Reads the render target into a texture.</summary>
        private static Texture2D CaptureToTexture(RenderTexture rt, int width, int height)
        {
            // ReadPixels reads from whatever RenderTexture is active, so the target is made active
            // for the read and the previous one is restored afterwards. Apply uploads the read
            // pixels to the texture.
            Texture2D snapshot = new Texture2D(width, height, TextureFormat.ARGB32, false);
            RenderTexture previous = RenderTexture.active;
            RenderTexture.active = rt;
            snapshot.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
            snapshot.Apply();
            RenderTexture.active = previous;

            return snapshot;
        }

        private static bool IsBlank(Texture2D tex)
        {
            // Any pixel with alpha above 24 out of 255 counts as content. Faint edges at or below
            // that level still leave the image blank.
            Color32[] pixels = tex.GetPixels32();
            for (int i = 0; i < pixels.Length; i++)
                if (pixels[i].a > 24) return false;
            return true;
        }

        /// <summary>
        /// Creates the off-screen camera used for card previews, once.
        /// </summary>
        private static void EnsurePreviewCamera()
        {
            // The camera starts disabled, so it never renders on its own, only through the Render
            // calls in GetCardFace. Its far clip of 100 covers the 20-unit distance used there.
            if (previewCamera != null) return;

            GameObject go = new GameObject("CardRemover_PreviewCamera");
            UnityEngine.Object.DontDestroyOnLoad(go);
            previewCamera = go.AddComponent<Camera>();
            previewCamera.enabled = false;
            previewCamera.orthographic = true;
            previewCamera.nearClipPlane = 0.1f;
            previewCamera.farClipPlane = 100f;
            previewCamera.allowHDR = false;
            previewCamera.allowMSAA = false;      // one card, no need
            previewCamera.useOcclusionCulling = false;

            // Lower than the game camera: it is only ever enabled for the instant it renders a photograph.
            previewCamera.depth = -100f;
        }

        private static Camera GetGameCamera()
        {
            // Camera.main finds only a camera tagged MainCamera. The fallback looks for an object
            // named "MainCamera" and may still return null, in which case GetCardFace uses
            // world-forward and no rotation.
            Camera main = Camera.main;
            if (main != null) return main;

            GameObject cameraObject = GameObject.Find("MainCamera");
            return cameraObject != null ? cameraObject.GetComponent<Camera>() : null;
        }


        private static void SetLayerRecursively(Transform transform, int layer)
        {
            // The layer is set on the given object and then, recursively, on every child, whether
            // active or not.
            transform.gameObject.layer = layer;
            for (int i = 0; i < transform.childCount; i++)
                SetLayerRecursively(transform.GetChild(i), layer);
        }

        private static Transform FindDescendant(Transform root, string name)
        {
            // The search includes inactive objects and the root itself, and returns the first
            // match in hierarchy order.
            if (root == null) return null;
            Transform[] all = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < all.Length; i++)
                if (all[i].name == name) return all[i];
            return null;
        }

        /// <summary>
        /// A world-space bounding rect over the active pieces that should be in the photograph.
        /// </summary>
        private static bool TryGetWorldRect(List<Transform> roots, out Vector3 center, out Vector2 size)
        {
            // The result is the union of the world corners of every listed piece that is active
            // and a RectTransform; other pieces are skipped. Example: front corners spanning x
            // -1..1 and y -1.5..1.5, plus a grid spanning y -1..0.5, give a centre at (0, 0) and a
            // size of (2, 3).
            center = Vector3.zero;
            size = Vector2.zero;

            bool found = false;
            float minX = 0f, maxX = 0f, minY = 0f, maxY = 0f, minZ = 0f, maxZ = 0f;
            for (int r = 0; r < roots.Count; r++)
            {
                Transform root = roots[r];
                if (root == null || !root.gameObject.activeInHierarchy) continue;

                RectTransform rect = root as RectTransform;
                if (rect == null) continue;

                Vector3[] corners = new Vector3[4];
                rect.GetWorldCorners(corners);
                for (int i = 0; i < corners.Length; i++)
                {
                    if (!found)
                    {
                        minX = maxX = corners[i].x;
                        minY = maxY = corners[i].y;
                        minZ = maxZ = corners[i].z;
                        found = true;
                        continue;
                    }
                    minX = Mathf.Min(minX, corners[i].x);
                    maxX = Mathf.Max(maxX, corners[i].x);
                    minY = Mathf.Min(minY, corners[i].y);
                    maxY = Mathf.Max(maxY, corners[i].y);
                    minZ = Mathf.Min(minZ, corners[i].z);
                    maxZ = Mathf.Max(maxZ, corners[i].z);
                }
            }

            if (!found) return false;

            center = new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f);
            size = new Vector2(maxX - minX, maxY - minY);
            // Sizes of 0.0001 world units or less count as empty, which protects the aspect
            // division in GetCardFace.
            return size.x > 0.0001f && size.y > 0.0001f;
        }

        /// <summary>Size and centre of one element in world space, following its rotation.</summary>
        private static bool TryGetWorldRect(Transform transform, out Vector3 center, out Vector2 size)
        {
            center = Vector3.zero;
            size = Vector2.zero;

            RectTransform rect = transform as RectTransform;
            if (rect == null) return false;

            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);

            float minX = corners[0].x, maxX = corners[0].x, minY = corners[0].y, maxY = corners[0].y, minZ = corners[0].z, maxZ = corners[0].z;
            for (int i = 1; i < corners.Length; i++)
            {
                minX = Mathf.Min(minX, corners[i].x);
                maxX = Mathf.Max(maxX, corners[i].x);
                minY = Mathf.Min(minY, corners[i].y);
                maxY = Mathf.Max(maxY, corners[i].y);
                minZ = Mathf.Min(minZ, corners[i].z);
                maxZ = Mathf.Max(maxZ, corners[i].z);
            }

            center = new Vector3((minX + maxX) * 0.5f, (minY + maxY) * 0.5f, (minZ + maxZ) * 0.5f);
            size = new Vector2(maxX - minX, maxY - minY);
            return size.x > 0.0001f && size.y > 0.0001f;
        }

        private static void LogMissingPreviewOnce(string objectName)
        {
            // Logging stops after 8 distinct names. Repeats of a name are dropped because
            // HashSet.Add returns false.
            if (missingLogged.Count >= 8 || !missingLogged.Add(objectName)) return;
            CardRemoverPlugin.Log.LogInfo($"No artwork found for card '{objectName}'.");
        }

        /// <summary>
        /// Finds another card with the same name in <c>CardChoice.cards</c>.
        /// </summary>
        private static CardInfo FindCanonicalCard(CardInfo card)
        {
            // The caller has already rejected a null card. With an empty cardName there is nothing
            // to match, and the first other card with an equal cardName wins.
            CardChoice cardChoice = CardChoice.instance;
            if (cardChoice == null || cardChoice.cards == null || string.IsNullOrEmpty(card.cardName)) return null;

            for (int i = 0; i < cardChoice.cards.Length; i++)
            {
                CardInfo candidate = cardChoice.cards[i];
                if (candidate == null || candidate == card) continue;
                if (candidate.cardName == card.cardName) return candidate;
            }
            return null;
        }

        // ------------------------------------------------------------------ data

        /// <summary>
        /// Groups the player's current cards by object name, with a count for duplicates, sorted by display name.
        /// </summary>
        private static List<CardGroup> GroupCards(Player player)
        {
            // Cards are grouped by GameObject name, and the first card of each name represents the
            // group. Example: a deck of [A, B, A] gives A with Count 2 and B with Count 1. An
            // empty list is returned when the player has no data or no card list.
            List<CardGroup> slots = new List<CardGroup>();
            if (player == null || player.data == null || player.data.currentCards == null) return slots;

            Dictionary<string, CardGroup> groups = new Dictionary<string, CardGroup>();
            List<CardInfo> deck = player.data.currentCards;
            for (int i = 0; i < deck.Count; i++)
            {
                CardInfo card = deck[i];
                if (card == null) continue;

                string objectName = card.name;
                CardGroup group;
                if (groups.TryGetValue(objectName, out group))
                {
                    group.Count++;
                }
                else
                {
                    group = new CardGroup(objectName, card);
                    groups.Add(objectName, group);
                    slots.Add(group);
                }
            }

            // Sorting uses each group's display name under ordinal, case-insensitive comparison,
            // matching the name shown on each tile.
            slots.Sort(delegate (CardGroup a, CardGroup b)
            {
                string aName = !string.IsNullOrEmpty(a.Card != null ? a.Card.cardName : null) ? a.Card.cardName : a.ObjectName;
                string bName = !string.IsNullOrEmpty(b.Card != null ? b.Card.cardName : null) ? b.Card.cardName : b.ObjectName;
                return string.Compare(aName, bName, StringComparison.OrdinalIgnoreCase);
            });

            return slots;
        }

        private static string BuildSignature(Player player)
        {
            // The signature is the player id plus each non-null card name in deck order, for
            // example "0:CardA;CardB;". Adding, removing or reordering cards changes it and
            // triggers a rebuild.
            if (player == null || player.data == null || player.data.currentCards == null) return "";
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(player.playerID).Append(':');
            List<CardInfo> deck = player.data.currentCards;
            for (int i = 0; i < deck.Count; i++)
            {
                CardInfo card = deck[i];
                if (card == null) continue;
                sb.Append(card.name).Append(';');
            }
            return sb.ToString();
        }

        private void ClearTiles()
        {
            // Destroy takes effect only at the end of the frame. Detaching each tile first removes
            // it from the grid at once, so the immediate layout rebuild in RebuildTiles no longer
            // sees old tiles.
            for (int i = 0; i < tiles.Count; i++)
            {
                GameObject tile = tiles[i];
                if (tile != null)
                {
                    tile.transform.SetParent(null, false);
                    UnityEngine.Object.Destroy(tile);
                }
            }
            tiles.Clear();
        }

        private void UpdateButtonLabel()
        {
            // The label counts every entry in currentCards, duplicates included. Three cards with
            // two copies of one show a count of 3 while the grid shows 2 tiles.
            Player player = GetLocalPlayer();
            int count = (player != null && player.data != null && player.data.currentCards != null) ? player.data.currentCards.Count : 0;
            if (count == lastButtonCount) return;
            lastButtonCount = count;
            buttonLabel.text = "МОИ КАРТЫ (" + count + ")";
        }

        // ------------------------------------------------------------------ player helpers

        private static bool IsMyPick(CardChoice cardChoice)
        {
            // A pick counts as the local player's only while CardChoice reports picking and its
            // pickrID equals the local player's playerID.
            if (cardChoice == null || !cardChoice.IsPicking) return false;
            Player local = GetLocalPlayer();
            return local != null && cardChoice.pickrID == local.playerID;
        }

        private static Player GetLocalPlayer()
        {
            // First checks the list slot at index pickrID and returns it if that player is local.
            // Otherwise it returns the first local player in the list, or null when there is none.
            PlayerManager playerManager = PlayerManager.instance;
            if (playerManager == null || playerManager.players == null) return null;

            int pickerID = CardChoice.instance != null ? CardChoice.instance.pickrID : -1;
            if (pickerID >= 0 && pickerID < playerManager.players.Count && IsLocal(playerManager.players[pickerID]))
                return playerManager.players[pickerID];

            for (int i = 0; i < playerManager.players.Count; i++)
            {
                if (IsLocal(playerManager.players[i])) return playerManager.players[i];
            }
            return null;
        }

        private Player FindViewedPlayer()
        {
            // Prefers the local player whose playerID matches viewedPlayerID. Otherwise it falls
            // back to GetLocalPlayer and stores that player's id, so later lookups find it
            // directly.
            PlayerManager playerManager = PlayerManager.instance;
            if (playerManager == null || playerManager.players == null) return null;

            for (int i = 0; i < playerManager.players.Count; i++)
            {
                Player player = playerManager.players[i];
                if (player != null && player.playerID == viewedPlayerID && IsLocal(player)) return player;
            }

            Player local = GetLocalPlayer();
            if (local != null) viewedPlayerID = local.playerID;
            return local;
        }

        private static bool IsLocal(Player player)
        {
            // A player counts as local when its PhotonView is owned by this client.
            return player != null && player.data != null && player.data.view != null && player.data.view.IsMine;
        }

        /// <summary>
        /// Rarity-driven accent color for a card tile. Common, Uncommon and Rare have fixed colors;
        /// other rarities fall back to the card's own color.
        /// </summary>
        private static Color GetAccentColor(CardInfo card)
        {
            // A null card gets the muted colour. Any other rarity uses the card's own colour
            // unless its alpha is 0.05 or below, which would make it nearly invisible.
            if (card == null) return MutedColor;
            switch (card.rarity)
            {
                case CardInfo.Rarity.Common:
                    return new Color(0.55f, 0.60f, 0.70f, 1f);

                case CardInfo.Rarity.Uncommon:
                    return new Color(0.30f, 0.65f, 1f, 1f); // cool blue

                case CardInfo.Rarity.Rare:
                    return new Color(1f, 0.76f, 0.25f, 1f); // warm gold

                default:
                    return card.cardColor.a > 0.05f ? card.cardColor : MutedColor;
            }
        }

        private static Color Blend(Color a, Color b, float t)
        {
            // t is clamped to 0..1 and the result is always fully opaque, whatever alpha either
            // input colour has.
            t = Mathf.Clamp01(t);
            return new Color(
                a.r + (b.r - a.r) * t,
                a.g + (b.g - a.g) * t,
                a.b + (b.b - a.b) * t,
                1f);
        }

        /// <summary>
        /// The EventSystem object this class created, if any. It is kept so it can be re-enabled
        /// instead of creating a second one.
        /// </summary>
        private GameObject eventSystemGO;

        private void EnsureEventSystem()
        {
            // An existing active EventSystem from the game is used as is. A new one is created
            // only when none is current and this class has not made one; it is kept across scene
            // loads.
            if (EventSystem.current != null) return;
            if (eventSystemGO != null)
            {
                // Re-enable the one we made if something disabled it.
                if (!eventSystemGO.activeSelf) eventSystemGO.SetActive(true);
                return;
            }

            eventSystemGO = new GameObject("CardRemover_EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
            UnityEngine.Object.DontDestroyOnLoad(eventSystemGO);
        }

        // ------------------------------------------------------------------ small UI factories

        private static GameObject NewUIObject(string name, Transform parent)
        {
            // Setting the parent with worldPositionStays set to false makes the anchors and
            // offsets assigned afterwards act directly in the parent's layout space.
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        private static void Stretch(RectTransform rt)
        {
            // The element fills its parent exactly, with zero offsets on every side.
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            rt.offsetMin = Vector2.zero;
            rt.offsetMax = Vector2.zero;
        }

        private static TMP_Text CreateText(Transform parent, string text, float size, TextAlignmentOptions alignment, Color color)
        {
            // Text never takes raycasts, so clicks pass through to the button behind it. Wrapping
            // is off and overflow is allowed by default; callers change these where needed. TMP's
            // default font is applied when one is configured.
            GameObject go = NewUIObject("Text", parent);
            TextMeshProUGUI tmp = go.AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            tmp.fontSize = size;
            tmp.alignment = alignment;
            tmp.color = color;
            tmp.raycastTarget = false;
            tmp.enableWordWrapping = false;
            tmp.overflowMode = TextOverflowModes.Overflow;
            TMP_FontAsset font = TMP_Settings.defaultFontAsset;
            if (font != null) tmp.font = font;
            return tmp;
        }

        private sealed class CardGroup
        {
            /// <summary>
            /// ObjectName is the grouping key, Card is the first card found with that name, and
            /// Count starts at 1 and is incremented for each further copy.
            /// </summary>
            public readonly string ObjectName;
            public readonly CardInfo Card;
            public int Count;

            public CardGroup(string objectName, CardInfo card)
            {
                ObjectName = objectName;
                Card = card;
                Count = 1;
            }
        }
    }
}
