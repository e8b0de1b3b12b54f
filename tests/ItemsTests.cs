using System.Linq;
using UnityEngine;
using Xunit;
using Mode = HCInventoryCharacter.InventoryMode;
using Tab = HCInventoryCharacter.ItemMode;

/// <summary>
/// The store and inventory screen in the world map's HCManager, with the player of a new game and
/// the shipped catalogue. Taps go through BMManager to HCManager, which hands them to the header
/// and the open screen; popup buttons are clicked where the popup lays them out.
/// </summary>
public class ItemsTests : MapTestBase
{
    // The starting kit as character creation leaves it: weapon, body, legs, support, secondary,
    // face, hair and skin, all worn.
    static readonly int[][] Kit = { new[] { 0, 1, 1 }, new[] { 12, 1, 1 }, new[] { 20, 1, 1 }, new[] { 80, 1, 1 },
        new[] { 74, 1, 1 }, new[] { 53, 1, 1 }, new[] { 37, 1, 1 }, new[] { 67, 1, 1 } };

    HCInventoryCharacter m_screen;
    HCHeader m_header;
    Player m_player;

    public ItemsTests(Xunit.Abstractions.ITestOutputHelper output) : base(output)
    {
    }

    [Fact]
    public void StoreListsWhatThePlayerCanBuyByCategory()
    {
        Scene(3, 100, Kit);
        Open(Mode.Store);
        Assert.Equal(new[] { 85, 1, 2, 86, 84, 3, 4, 5, 6 }, Listed());
        Assert.Contains("Sawn-off Shotgun", Entry(2).GetTextArray()[0]);

        Tap(TabOf(Tab.Secondary));
        Assert.Equal(new[] { 78, 75, 76, 77 }, Listed());

        Open(Mode.Inventory);
        Open(Mode.Store);
        Assert.Equal(11, m_screen.m_itemModeHashtable.Count);
    }

    [Fact]
    public void AGiftedItemLeavesTheStoreList()
    {
        Scene(3, 100, Kit);
        // The secret cave's reward, as its popup hands it over, and its "bought" notice answered.
        HCInventoryCharacter.BuyItem(84, 3, true);
        Answer("OK");
        Open(Mode.Store);

        Assert.Equal(84, m_player.CurrentWeapon.ID);
        Assert.DoesNotContain(84, Listed());
    }

    [Fact]
    public void BuyingWithCoinsChargesTheStorePriceAndWearsTheItem()
    {
        Scene(3, 1000, Kit);
        Open(Mode.Store);
        int price = (int)ItemSelector.GetItemStats(2, 3, m_player)["Value"];

        Tap(Entry(2), 1.5f);
        Tap(m_screen.Center_Button);
        Answer("YES");

        Assert.Equal(1000 - price, m_player.Money);
        Assert.Equal(2, m_player.CurrentWeapon.ID);
        Assert.Contains(m_player.Inventory, r => r.SequenceEqual(new[] { 2, 3, 1 }));
        Assert.Contains(m_player.Inventory, r => r.SequenceEqual(new[] { 0, 1, 0 }));
        Assert.True(ItemSelector.PlayerDict.ContainsKey(2));
        Assert.False(ItemSelector.StoreInventory.ContainsKey(2));
    }

    [Fact]
    public void PremiumItemIsPaidInDiamonds()
    {
        Scene(3, 1000, Kit);
        Settings.s_diamonds = 500;
        Open(Mode.Store);
        int price = (int)ItemSelector.GetItemStats(85, 3, m_player)["Value"];

        Tap(Entry(85), 1.5f);
        Tap(m_screen.Center_Button);
        Answer("YES");

        Assert.Equal(500 - price, Settings.s_diamonds);
        Assert.Equal(1000, m_player.Money);
        Assert.Equal(85, m_player.CurrentWeapon.ID);
    }

    [Fact]
    public void TooLittleMoneyBuysNothing()
    {
        Scene(3, 10, Kit);
        Open(Mode.Store);

        Tap(Entry(2), 1.5f);
        Tap(m_screen.Center_Button, 1f);

        Assert.Contains(LangText.GetText("MSG_NOTENOUGHMONEY"), Shown());
        Assert.Equal(10, m_player.Money);
        Assert.Equal(Kit.Length, m_player.Inventory.Count);
        Assert.Equal(0, m_player.CurrentWeapon.ID);
        Assert.True(ItemSelector.StoreInventory.ContainsKey(2));
    }

    [Fact]
    public void SellingAnUnwornItemPaysHalfItsValueAndReturnsItToTheStore()
    {
        Scene(3, 100, Kit.Append(new[] { 1, 2, 0 }).ToArray());
        Open(Mode.Inventory);
        int value = (int)ItemSelector.GetItemStats(1, 2, m_player)["Value"];

        Tap(Entry(1), 1.5f);
        Tap(m_screen.Left_Button, 1f);
        Assert.Contains("Sell Pocket Pistol for " + value / 2 + " coins?", Shown());
        Answer("YES");

        Assert.Equal(100 + value / 2, m_player.Money);
        Assert.DoesNotContain(m_player.Inventory, r => r[0] == 1);
        Assert.False(ItemSelector.PlayerDict.ContainsKey(1));
        Assert.True(ItemSelector.StoreInventory.ContainsKey(1));
        Assert.DoesNotContain(1, Listed());
    }

    [Fact]
    public void EquippingFillsTheSlotAndUnequippingEmptiesIt()
    {
        Scene(3, 100, Kit.Concat(new[] { new[] { 1, 3, 0 }, new[] { 27, 3, 0 }, new[] { 38, 1, 0 }, new[] { 75, 3, 0 }, new[] { 79, 3, 0 } }).ToArray());
        Open(Mode.Inventory);

        Equip(Tab.Weapon, 1, m_screen.Right_Button);
        Equip(Tab.Head, 27, m_screen.Right_Button);
        Equip(Tab.Hair, 38, m_screen.Center_Button);
        Equip(Tab.Secondary, 75, m_screen.Right_Button);
        Equip(Tab.Support, 79, m_screen.Right_Button);
        Assert.Equal(new[] { 1, 27, 38, 75, 79 }, new Item[] { m_player.CurrentWeapon, m_player.CurrentHelmet, m_player.CurrentHair, m_player.CurrentSecondary, m_player.CurrentSupport }.Select(i => i.ID));
        foreach (int id in new[] { 1, 27, 38, 75, 79 }) Assert.Contains(m_player.Inventory, r => r[0] == id && r[2] == 1);
        foreach (int id in new[] { 0, 37, 74, 80 }) Assert.Contains(m_player.Inventory, r => r[0] == id && r[2] == 0);

        Equip(Tab.Secondary, 75, m_screen.Center_Button);
        Assert.Null(m_player.CurrentSecondary);
        Assert.Contains(m_player.Inventory, r => r.SequenceEqual(new[] { 75, 3, 0 }));

        // An emptied slot takes the next item on a new object.
        Equip(Tab.Secondary, 74, m_screen.Right_Button);
        Assert.Equal(74, m_player.CurrentSecondary.ID);
    }

    [Fact]
    public void UpgradeRaisesTheWornWeaponToThePlayersLevelForTheDifference()
    {
        Scene(5, 5000, new[] { new[] { 1, 2, 1 } }.Concat(Kit.Skip(1)).ToArray());
        Open(Mode.Inventory);
        int price = (int)ItemSelector.GetItemStats(1, 5, m_player)["Value"] - (int)ItemSelector.GetItemStats(1, 2, m_player)["Value"];

        Tap(Entry(1), 1.5f);
        Tap(m_screen.Center_Button, 1f);
        Assert.Contains("Upgrade Pocket Pistol for " + price + " coins?", Shown());
        Answer("YES");

        Assert.Equal(5000 - price, m_player.Money);
        Assert.Equal(new[] { new[] { 1, 5, 1 } }, m_player.Inventory.Where(r => r[0] == 1));
        Assert.Equal(5, m_player.CurrentWeapon.Level);
        Assert.Equal(5, ItemSelector.PlayerDict[1]);
    }

    [Fact]
    public void LevelUpPopupWaitsForTheUnlockListAndListsTheNewLevelsItems()
    {
        ItemSelector.UnlockItems.Clear();
        Scene(3, 0, Kit, false);
        Popup.GetPopupManager().StartCoroutine(Popup.EventTerritoryMessage(null, m_player, HCMap.EventMode.LevelUp));
        Engine.Run(1f);
        Assert.DoesNotContain(GUI.LastFrame, r => r.kind == "button");

        // HCManager.LoadFactions reloads the lists after a level-up.
        m_screen.StartCoroutine(HCInventoryCharacter.LoadStoreList(true));
        Engine.Run(1.5f);

        string shown = Shown();
        Assert.Contains("- Sawn-off Shotgun (weapon) false", shown);
        Assert.Contains("- Smoke Bomb (secondary) false", shown);
        Assert.DoesNotContain("Lever Rifle", shown);
        Assert.Contains(GUI.LastFrame, r => r.kind == "button" && r.text == LangText.GetText("GOTO_STORE"));
    }

    [Fact]
    public void FactionRewardsStayListedAfterTheBossDuelDropsTheFactionName()
    {
        Scene(3, 0, Kit);
        // As HCManager.LoadFactions does after the Black Widows' boss duel is won.
        HCMap.s_factionsNamesList.Remove("BlackWidows");

        m_screen.StartCoroutine(HCInventoryCharacter.LoadStoreList(true));
        Engine.Run(0.2f);

        Assert.Equal(new[] { 7, 8, 9, 10, 11, 63, 64, 65, 66 }, ItemSelector.UnlockItemsFactions);
    }

    [Fact]
    public void DiamondPurchaseIsUnpaidAndCoinBundlesCostDiamonds()
    {
        Scene(3, 1000, Kit);
        Settings.s_diamonds = 100;
        HCOnlineCharacter store = HCManager.GetHCManager().m_HCOnlineCharacter;
        Tap(m_header.PremiumShop_Button, 1f);

        Tap(store.Diamond_Button);
        Assert.Equal(6, store.Premium_Scroll.m_buttonListArray.Count);
        Tap(Slot(store));
        Engine.Run(1f);
        Assert.Contains("Purchase pack2: unpaid", m_log.ToString());
        Assert.Equal(100, Settings.s_diamonds);

        Tap(store.Money_Button);
        Assert.Equal(5, store.Premium_Scroll.m_buttonListArray.Count);
        Tap(Slot(store));
        Answer("YES");
        Engine.Run(2f);
        Assert.Equal(75, Settings.s_diamonds);
        Assert.Equal(6000, m_player.Money);
    }

    // ---- the scene ----

    /// <summary>The map of a new game holding the screen, its player at this level with this money and inventory, gear and lists reloaded as a map load does.</summary>
    void Scene(int level, int money, int[][] inventory, bool loaded = true)
    {
        HCManager m = Map(map =>
        {
            // The scene holds the store and inventory screen as its prefab lays it out, not the map
            // builder's plain one; the premium store's list lies below its tabs, its slot a plain
            // box (its packs show no icons).
            map.m_HCInventoryCharacter.transform.parent = null;
            map.m_HCInventoryCharacter = InventoryScreen(map.transform);
            ScrollList premium = map.m_HCOnlineCharacter.Premium_Scroll;
            premium.transform.position = new Vector3(0f, -1f, 0f);
            foreach (string part in new[] { "Icon", "Icon2", "ProgressBarParent" }) premium.parentObject.transform.FindChild(part).parent = null;
        });
        m_screen = m.m_HCInventoryCharacter;
        m_header = m.m_HCHeader;
        m_player = m.m_player;
        m_player.Level = level;
        m_player.Money = money;
        m_player.Inventory.Clear();
        m_player.Inventory.AddRange(inventory.Select(r => (int[])r.Clone()));
        if (!loaded)
        {
            ItemSelector.UnlockItems.Clear();
            return;
        }
        // As HCManager.LoadFactions does.
        m.StartCoroutine(ItemSelector.LoadPlayerEquip(m_player));
        m.StartCoroutine(HCInventoryCharacter.LoadStoreList(true));
        Engine.Run(1f);
    }

    /// <summary>
    /// The screen's objects as its prefab lays them out: tabs on the left, the item list at inPos,
    /// the detail panel off to the side with its stat slots, and the three action buttons.
    /// </summary>
    static HCInventoryCharacter InventoryScreen(Transform parent)
    {
        HCInventoryCharacter s = new GameObject("HCInventoryCharacter").AddComponent<HCInventoryCharacter>();
        Transform t = s.transform;
        t.parent = parent;
        s.inPos = Node("inPos", t, new Vector3(-1f, 4f, 0f));
        s.outPos = Node("outPos", t, new Vector3(-30f, 4f, 0f));
        s.Top_Scroll = List("Top_Scroll", "Top_Button", t, new Vector3(-7f, 4.5f, 0f));
        s.Item_Scroll = List("Item_Scroll", "Item_Button", t, s.inPos.position);
        s.ItemInfoPrefab = Node("ItemInfoPrefab", t, new Vector3(30f, 4f, 5f));
        s.ItemInfo = Button("ItemInfo", new Vector3(30f, 4f, 5f), s.ItemInfoPrefab, 4);
        Button("Arrow", new Vector3(30f, 4f, 5f), s.ItemInfo.transform);
        Button("Icon", new Vector3(30f, 4f, 5f), s.ItemInfo.transform);
        s.statButtons = Enumerable.Range(0, 10).Select(i =>
        {
            ButtonMesh stat = Button("Stat" + i, new Vector3(30f, 3f - i * 0.5f, 5f), s.ItemInfoPrefab, 1);
            stat.m_textMeshArray[0].gameObject.AddComponent<MeshRenderer>();
            Node("Button_Background", stat.transform, stat.transform.position).gameObject.AddComponent<AtlasLabel>();
            return stat;
        }).ToArray();
        s.Left_Button = Button("Left_Button", new Vector3(4f, -4f, 0f), t, 1);
        s.Center_Button = Button("Center_Button", new Vector3(5.5f, -4f, 0f), t, 1);
        s.Right_Button = Button("Right_Button", new Vector3(7f, -4f, 0f), t, 1);
        s.HairColor_Button = Button("HairColor_Button", new Vector3(7f, 2f, 0f), t);
        s.EmptyScroll = Node("EmptyScroll", t, new Vector3(0f, -10f, 0f)).gameObject.AddComponent<TextMesh>();
        return s;
    }

    static Transform Node(string name, Transform parent, Vector3 at)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = at;
        return go.transform;
    }

    /// <summary>
    /// A vertical list whose own collider is its view, thin and behind the slots it lays out from
    /// its top, long enough that a dozen entries stay in sight.
    /// </summary>
    static ScrollList List(string name, string slot, Transform parent, Vector3 at)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        go.transform.position = at;
        ScrollList list = go.AddComponent<ScrollList>();
        BoxCollider view = go.GetComponent<BoxCollider>();
        view.center = new Vector3(0f, -6f, 1f);
        view.size = new Vector3(1f, 13f, 0.01f);
        list.m_viewArea = view;
        list.m_distanceBetweenObjects = 0.5f;
        list.m_perspective = false;
        list.m_currentDirection = ScrollList.Direction.VERTICAL;
        list.m_arrows = new ButtonMesh[0];
        list.parentObject = Button(slot, at, go.transform, 4);
        list.parentObject.GetComponent<BoxCollider>().size = new Vector3(1f, 0.4f, 1f);
        Button("Icon", at + Vector3.forward, list.parentObject.transform);
        Button("Icon2", at + Vector3.forward, list.parentObject.transform);
        return list;
    }

    // ---- driving it ----

    /// <summary>Opens the screen from its header button, past the store's offers on the first visit, then waits for the list to slide in.</summary>
    void Open(Mode mode)
    {
        bool offers = mode == Mode.Store && HCManager.s_currentMenuMode == HCManager.ModeState.Map;
        Tap(mode == Mode.Store ? m_header.Store_Button : m_header.Inventory_Button, 1.5f);
        if (offers) Click(LangText.GetText("OK"));
    }

    void Equip(Tab tab, int id, ButtonMesh action)
    {
        Tap(TabOf(tab), 1.5f);
        Tap(Entry(id), 1.5f);
        Tap(action, 1.5f);
    }

    ButtonMesh TabOf(Tab tab)
    {
        return m_screen.Top_Scroll.GetVisibleButtons().First(b => b.m_ID == (int)tab);
    }

    /// <summary>The premium list's slot in view: its first pack.</summary>
    static ButtonMesh Slot(HCOnlineCharacter store) { return store.Premium_Scroll.GetVisibleButtons().First(b => b.collider.enabled); }

    ButtonMesh Entry(int id)
    {
        int index = m_screen.m_itemHashtable.FindIndex(h => (int)h["ID"] == id);
        return m_screen.Item_Scroll.GetVisibleButtons().First(b => b.m_ID == index);
    }

    int[] Listed()
    {
        return m_screen.m_itemHashtable.Select(h => (int)h["ID"]).ToArray();
    }

    /// <summary>Waits for the open popup to reach its size and clicks the button with that text.</summary>
    static void Answer(string label)
    {
        Engine.Run(1f);
        GUIRecord button = GUI.LastFrame.First(r => r.kind == "button" && r.text == LangText.GetText(label));
        Input.Tap(new Vector2(button.rect.x + button.rect.width / 2f, UnityEngine.Screen.height - (button.rect.y + button.rect.height / 2f)));
        Engine.Run(0.5f);
    }

    static string Shown()
    {
        return string.Join("\n", GUI.LastFrame.Select(r => r.text));
    }
}
