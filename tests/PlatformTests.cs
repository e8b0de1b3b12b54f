using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using clientPlatform;
using PlatformStandIn;
using UnityEngine;
using Xunit;
using static clientPlatform.Responses;

/// <summary>
/// The platform client against the platform server stand-in on 127.0.0.1, started by each test.
/// The game boots as its first scene holds it (Main Camera, Platform, Brand); the overlay is
/// opened as the world map's G4M3 button does, and driven by clicks on what it laid out.
/// </summary>
public class PlatformTests : EngineTestBase
{
    // Where the code keeps them on a phone.
    const string AccountFile = "/sdcard/G4M3World/accounts.xml";
    const string BatchFile = "/sdcard/G4M3World/oddland/batch.xml";

    static readonly string s_catalogue = File.ReadAllText(Path.Combine(Resources.Root, "ProjectAssets/Misc/Items/Items.xml")) + "<!-- served -->";

    readonly PlatformServer m_server;
    readonly int m_port;
    static readonly HttpClient s_http = new HttpClient();

    public PlatformTests()
    {
        File.Delete(AccountFile);
        File.Delete(BatchFile);
        AppStart();
        SaveOneGame();
        m_server = new PlatformServer(s_catalogue, File.ReadAllText(Path.Combine(Resources.Root, "PlatformResources/ID.xml")));
        m_port = m_server.Start();
        Environment.SetEnvironmentVariable("GAME_HOST_MAP", PlatformServer.HostMap(m_port));
    }

    public override void Dispose()
    {
        m_server.Stop();
        // What the boot's popups leave set (the achievement banner stays subscribed without its prefab).
        BMManager.s_active = true;
        BMManager.s_actualLayer = ButtonMesh.ButtonLayer.BASE;
        typeof(BMManager).GetField("ReturnButton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(Popup).GetField("s_showAchievement", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Environment.SetEnvironmentVariable("GAME_HOST_MAP", null);
        base.Dispose();
    }

    /// <summary>The statics as a fresh start of the app has them.</summary>
    static void AppStart()
    {
        ((Dictionary<string, string>)typeof(ID).GetField("IDDictionary", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        typeof(UniversalGUI).GetField("s_hasList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
        TextBoxPlatform.createBox = false;
        TextBoxPlatform.s_waiting = false;
        TextBoxPlatform.ignoreOutPulsations = false;
        DataBase.s_itemsXML = null;
        DataBase.s_worldData = null;
        Settings.s_settings = null;
        Settings.AchivementList.Clear();
        Settings.LeaderboardList.Clear();
        Settings.StatList.Clear();
        Settings.StatOnlineList.Clear();
    }

    /// <summary>Whether the player's and the game's data were in when the main menu was loaded.</summary>
    static bool s_dataInAtMenu;

    /// <summary>The boot scene; Brand then goes on to the main menu (of the saved game), here empty.</summary>
    static Platform Boot()
    {
        s_dataInAtMenu = false;
        Engine.AddScene("Brand", () =>
        {
            MainCamera();
            Platform platform = new GameObject("Platform").AddComponent<Platform>();
            platform.m_leaderboardsWhiteTexture = new Texture2D(1, 1) { name = "Highscores" };
            platform.m_leaderboardsBlackTexture = platform.m_leaderboardsWhiteTexture;
            platform.m_achiviementsWhiteTexture = new Texture2D(1, 1) { name = "Achievements" };
            platform.m_achiviementsBlackTexture = platform.m_achiviementsWhiteTexture;
            new GameObject("Brand").AddComponent<Brand>();
        });
        Engine.AddScene("MainMenu", () =>
        {
            MainCamera();
            s_dataInAtMenu = Platform.GetPlatform().GetUserData();
        });
        Engine.LoadScene("Brand");
        Engine.Run(3f);
        return Platform.GetPlatform();
    }

    /// <summary>What HCHeader.ShowPlatform does, then time for the panel to settle.</summary>
    static void Open(Platform platform)
    {
        platform.LaunchMainScreen();
        platform.SetShowPlatform(true);
        Engine.Run(8f);
    }

    static IEnumerable<GUIRecord> Drawn(string kind) { return GUI.LastFrame.Where(r => r.kind == kind); }

    static string[] Texts(string kind) { return Drawn(kind).Select(r => r.text).ToArray(); }

    static void Click(GUIRecord r)
    {
        Input.Tap(new Vector2(r.rect.x + r.rect.width / 2f, Screen.height - (r.rect.y + r.rect.height / 2f)));
        Engine.Run(0.5f);
    }

    /// <summary>Clicks the last button of that text laid out, once a popup has opened far enough to show it.</summary>
    static void Click(string text)
    {
        for (int i = 0; i < 150 && !Texts("button").Contains(text); i++) Engine.Frame();
        Click(Drawn("button").Last(r => r.text == text));
    }

    /// <summary>Ranks shown in the leaderboard ("1  ", "2  ", ...), in order.</summary>
    static int[] Ranks() { return Texts("label").Where(t => Regex.IsMatch(t, @"^\d+  $")).Select(t => int.Parse(t.Trim())).ToArray(); }

    /// <summary>The up or down arrow of the leaderboard (its only untitled button right of the menu).</summary>
    static void ClickArrow() { Click(Drawn("button").Single(r => r.text == "" && r.rect.x > 480f)); }

    static T Ask<T>(Platform platform, Func<Action<T>, IEnumerator> request) where T : SDKResponse
    {
        T answer = null;
        platform.StartCoroutine(request(r => answer = r));
        Engine.Run(1f);
        return answer;
    }

    /// <summary>Another player of the game, straight to the server as a client would.</summary>
    string Post(string endpoint, string json, string loginToken)
    {
        HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:" + m_port + "/api/v1/" + endpoint);
        request.Content = new StringContent(json);
        request.Headers.Add(PlatformServer.GAME_TOKEN_HEADER, Constants.gameToken);
        if (loginToken != null) request.Headers.Add(PlatformServer.LOGIN_TOKEN_HEADER, loginToken);
        return s_http.Send(request).Content.ReadAsStringAsync().Result;
    }

    void Rival(int i, string country, string region, long level)
    {
        string token = Regex.Match(Post("createUser", "{\"deviceUUID\":\"rival" + i + "\"}", null), "\"loginToken\":\"(\\w+)\"").Groups[1].Value;
        Post("updateUser", "{\"nick\":\"rival " + i.ToString("00") + "\",\"country\":\"" + country + "\",\"region\":\"" + region + "\"}", token);
        Post("createScore", "{\"leaderboardKey\":\"lb_level\",\"value\":" + level + "}", token);
    }

    [Fact]
    public void AnonymousAccountIsCreatedOnTheFirstRequestAndTheNextStartSignsInWithItBeforeTheMenu()
    {
        string token = Boot().GetComponent<AccountManager>().myAccount;

        Assert.False(string.IsNullOrEmpty(token));
        Assert.DoesNotContain(token, File.ReadAllText(AccountFile));
        Assert.Equal(token, new myFileManager("/sdcard/G4M3World/", null, "accounts.xml", Constants.globalG4M3AESPASS).load());

        // The next start signs in with it: a new account would come with a new token. On a network
        // slower than the intro (1.5 s a frame), the player's data is in when the intro ends and the
        // game's a frame later; the menu waits for both.
        Engine.Reset();
        Engine.AddAsset("ProjectAssets/Prefabs/GUI/AchiviementPopUp", Banner());
        AppStart();
        Time.timeScale = 45f;
        Platform platform = Boot();
        Assert.True(s_dataInAtMenu);
        Assert.Equal(token, platform.GetComponent<AccountManager>().myAccount);
    }

    [Fact]
    public void BootStoresTheServedItemsCatalogue()
    {
        Platform platform = Boot();

        DataBase.s_itemsXML = null;
        DataBase.DecryptDataFile(DataBase.ITEM_FILE_NAME);
        Assert.Equal(s_catalogue, Encoding.UTF8.GetString(DataBase.s_itemsXML));
        Open(platform);
        Assert.Contains("player1", Texts("label"));
    }

    [Fact]
    public void ScoresReachedInPlayAreSent()
    {
        Platform platform = Boot();
        Settings settings = (Settings)UnityEngine.Object.FindObjectOfType(typeof(Settings));
        settings.StartCoroutine(Settings.CreateStats());
        Engine.Frame();

        // Four victories (LEADERBOARD_VICTORY on the next save).
        Settings.StatList[17].Value = 4;
        Settings.SaveSettings();
        Engine.Run(2f);

        apiBELLAVO api = platform.GetComponent<apiBELLAVO>();
        ScoreGetRankingResponse victories = Ask<ScoreGetRankingResponse>(platform, cb => api.getGlobalHistoricalRanking("lb_victory", null, 30, false, cb));
        Assert.Equal(4, victories.rankingSlice.Single().value);
    }

    [Fact]
    public void OverlayLeaderboardPagesAndFiltersByRegionAndTime()
    {
        for (int i = 1; i <= 34; i++)
        {
            Rival(i, i <= 20 ? "Spain" : i <= 30 ? "Italy" : "France", i <= 10 ? "Madrid" : i <= 20 ? "Galicia" : "Lazio", 100 + i);
        }
        // Rivals 1 to 5 (of Madrid) scored over a week ago.
        foreach (object score in ((IList)typeof(PlatformServer).GetField("m_scores", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_server)).Cast<object>().Take(5))
        {
            score.GetType().GetField("CreateTime").SetValue(score, DateTime.UtcNow.AddDays(-8));
        }
        Platform platform = Boot();
        Open(platform);

        Assert.Equal(Enumerable.Range(1, 30), Ranks());
        Assert.Equal("rival 34", Texts("label")[Array.IndexOf(Texts("label"), "1  ") + 1]);
        ClickArrow();
        Assert.Equal(Enumerable.Range(31, 4), Ranks());
        ClickArrow();
        Assert.Equal(Enumerable.Range(1, 30), Ranks());

        // National with no country of one's own asks for country and region first.
        Click("Global");
        Click("National");
        Click("Spain");
        Click("Madrid");
        Assert.Equal(Enumerable.Range(1, 20), Ranks());
        Assert.Equal("rival 20", Texts("label")[Array.IndexOf(Texts("label"), "1  ") + 1]);
        Click("National");
        Click("Local");
        Assert.Equal(Enumerable.Range(1, 10), Ranks());
        Click("All time");
        Click("This week");
        Assert.Contains("This week", Texts("button"));
        Assert.Equal(Enumerable.Range(1, 5), Ranks());

        // After the country and region lists, a list still closes on a tap beside it.
        Click("This week");
        Assert.Contains("All time", Texts("button"));
        Input.Tap(new Vector2(20f, 20f));
        Engine.Run(0.5f);
        Assert.DoesNotContain("All time", Texts("button"));
    }

    [Fact]
    public void OverlayListsAchievementsAndEditsTheProfile()
    {
        Platform platform = Boot();
        // FIRST BLOOD reached, as the achievement tracker sends it.
        platform.SetAchievement("ach_first_blood");
        Open(platform);

        Click("[Achievements]");
        Assert.Contains("Completed: 1/16", Texts("label"));
        Assert.Contains("First Blood", Texts("label"));

        // The untitled buttons: the settings button of the menu, then the still empty country.
        Click(Drawn("button").First(r => r.text == ""));
        Click(Drawn("field").Single());
        TouchScreenKeyboard.Type("Rambo");
        Engine.Run(0.5f);
        Click(Drawn("button").First(r => r.text == ""));
        Click("Portugal");
        // Opened again, the country list starts two rows above Portugal, under a filler as high
        // as the two rows it leaves out.
        Click("Portugal");
        List<GUIRecord> rows = Drawn("button").ToList();
        int italy = rows.FindLastIndex(r => r.text == "Italy");
        Assert.Equal(2 * rows[italy].rect.height, rows[italy - 1].rect.height);
        Click("Italy");
        Click("Lazio");
        Click("Sicily");
        Click("Update");
        Click("Accept");

        UserGetResponse user = Ask<UserGetResponse>(platform, cb => platform.GetComponent<apiBELLAVO>().getInfoUser(cb));
        Assert.Equal(new[] { "Rambo", "Italy", "Sicily" }, new[] { user.nick, user.country, user.region });
        Assert.Contains("Rambo", Texts("label"));
    }

    [Fact]
    public void ScoreSentWhileTheServerIsDownIsQueuedAndSentOnceItIsUp()
    {
        Platform platform = Boot();
        Batch batch = platform.GetComponent<Batch>();

        m_server.Stop();
        platform.SetScore("lb_level", 9);
        Engine.Run(0.5f);
        Assert.Single(batch.getRequests());
        Assert.True(File.Exists(BatchFile));

        // The next request that goes through sends the queue.
        m_server.Start(m_port);
        platform.SetScore("lb_money", 100);
        Engine.Run(1f);
        Assert.Empty(batch.getRequests());
        apiBELLAVO api = platform.GetComponent<apiBELLAVO>();
        ScoreGetRankingResponse level = Ask<ScoreGetRankingResponse>(platform, cb => api.getGlobalHistoricalRanking("lb_level", null, 30, false, cb));
        Assert.Equal(9, level.rankingSlice.Single().value);
    }

    [Fact]
    public void WithoutAnAccountOrServerTheCallerHearsOnceOfTheLostConnection()
    {
        m_server.Stop();
        Platform platform = Boot();
        List<string> heard = new List<string>();

        platform.StartCoroutine(platform.GetComponent<apiBELLAVO>().getInfoUser(r => heard.AddRange(r.errors.Select(e => e.getCode()))));
        Engine.Run(1f);

        Assert.Equal(new[] { "CONNECTION_FAILED" }, heard);
    }
}
