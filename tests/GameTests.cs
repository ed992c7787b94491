/*
 * Drives the game end to end through Host.Command, with the same click, type and wait commands a
 * console player enters. It then checks the text the host would print, the player's state on
 * ViewStock, PlayerPrefs and the clips AudioSource recorded. Play.Title clears the prefs, resets
 * the time scale and reloads the scene, so each test begins at the title; Continue and Bankrupt
 * write a hand-made save before clicking continue. Tests reach hidden state such as the stock
 * table through reflection and set fields like currentGold directly to force a case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Plays through the console host, as a player types into it.
static class Play {
    /// <summary>
    /// The ViewStock that the host's loader puts on Stock, looked up each time so it follows a
    /// reloaded scene.
    /// </summary>
    public static ViewStock Game => Host.Find("Stock").GetComponent<ViewStock>();
    public static double Cash => Game.player.currentGold;

    /// <summary>
    /// timeScale is static and each frame's time is scaled by it, so a value left over from before
    /// would change every wait.
    /// </summary>
    public static void Title() {
        PlayerPrefs.DeleteAll();
        Time.timeScale = 1;
        Host.Start();
    }

    /// <summary>
    /// Each command runs its own frame, or its frames for wait, before the next command.
    /// </summary>
    public static void Do(params string[] commands) {
        foreach (string command in commands) Host.Command(command);
    }

    /// <summary>
    /// A missing path throws, but a missing Text is added empty by the stub's GetComponent, so it
    /// reads as an empty string.
    /// </summary>
    public static string Text(string path) => Host.Find(path).GetComponent<Text>().text;
    public static string Tip => Text("Stock/Dialog/Image/Text");
    /// <summary>
    /// True only if the object and all its parents are active.
    /// </summary>
    public static bool Shown(string path) => Host.Find(path).gameObject.activeInHierarchy;
    public static AudioSource Source(string name) => GameObject.Find(name).GetComponent<AudioSource>();

    public static ViewStock NewGame(string role = "Role2") {
        Title();
        Do("click Start/Re", "click SelectRole/" + role, "click SelectRole/StartGame");
        return Game;
    }

    // Continue from a save of this player, as a played day leaves it.
    public static ViewStock Continue(Player saved) {
        Title();
        // Written after Title, whose DeleteAll would erase it, and before continue, which reads
        // it.
        PlayerPrefs.SetString("SaveGame", JsonUtility.ToJson(saved));
        Do("click Start/Button");
        return Game;
    }

    // A Sunday with an odd day counter charges the week's pay: more than the cash.
    public static ViewStock Bankrupt() => Continue(new Player { nickName = "测试玩家", da = "10008", currentGold = 100, weekPay = 8000, cd = 120 });

    /// <summary>
    /// The game's private stock table, keyed by each stock's content, as the lookups below use it.
    /// </summary>
    public static Dictionary<string, Stock> Stocks =>
        (Dictionary<string, Stock>)typeof(ViewStock).GetField("stock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game);

    // The place of the stock node that shows this stock.
    public static string Node(Stock st) => "Stock/Node/" + Enumerable.Range(0, Host.Find("Stock/Node").childCount)
        .First(i => Host.Find("Stock/Node").GetChild(i) == st.node);

    /// <summary>
    /// One entry per row of a multi-line list text, so row n is index n − 1.
    /// </summary>
    public static string[] Lines(string path) => Text(path).Split('\n');
}

public class StartTests {
    [Fact]
    public void TitleShowsAQuoteAndTheOpeningMusic() {
        Play.Title();
        Assert.True(Play.Shown("Start"));
        Assert.False(Play.Shown("Stock"));
        Assert.Contains(new[] { "当你在凝视", "其实人跟树", "由于爱所做", "谁终将声震", "那些没有消", "你遭受了痛" }, q => Play.Text("Start/Text").StartsWith(q));
        // Cube (1) is the background source; the title sets its clip.
        Assert.Equal("开屏音乐-金钱", Play.Source("Cube (1)").clip.name);
    }

    [Fact]
    public void NewGameClearsTheSaveAndShowsRoleChoice() {
        Play.Title();
        PlayerPrefs.SetString("SaveGame", JsonUtility.ToJson(new Player()));
        Play.Do("click Start/Re");
        // Re removed the save: GetString gives an empty string for a missing key.
        Assert.Equal("", PlayerPrefs.GetString("SaveGame"));
        Assert.True(Play.Shown("SelectRole"));
        Assert.False(Play.Shown("Start"));
    }

    [Theory]
    [InlineData("Role1", Job.Graduate, 5000, 4000, 180, "花费1K")]
    [InlineData("Role2", Job.Director, 10000, 8000, 120, "花费2K")]
    [InlineData("Role3", Job.Manager, 20000, 16000, 60, "花费3K")]
    public void ARoleStartsTheGameWithItsPayIntervalAndRefreshCost(string role, Job job, double income, double pay, float cd, string cost) {
        var game = Play.NewGame(role);
        Assert.Equal(job, game.player.job);
        // For each role, e.g. Role3: weekly income 20000, pay 16000, a 60-second refresh interval.
        Assert.Equal((income, pay, cd), (game.player.weekIncome, game.player.weekPay, game.player.cd));
        Assert.Equal(cost, Play.Text("Stock/RolePanel/RefreshCostTip"));
        Assert.False(Play.Shown("SelectRole"));
        Transform nodes = Host.Find("Stock/Node");
        Assert.Equal(7, Enumerable.Range(0, nodes.childCount).Count(i => nodes.GetChild(i).gameObject.activeInHierarchy));
    }

    [Fact]
    public void ContinueResumesTheSavedMoneyAndDateOrElseGoesToRoleChoice() {
        Play.NewGame();
        // One paid refresh, so the save holds a played day with changed cash and date.
        Play.Do("click Stock/RolePanel/RefreshButton");
        double cash = Play.Cash;
        string date = Play.Text("Stock/RolePanel/Role1/Time");
        // Host.Start reloads the scene without clearing PlayerPrefs, unlike Title, so the save
        // survives for continue.
        Host.Start();
        Play.Do("click Start/Button");
        Assert.Equal(cash, Play.Cash);
        Assert.Equal(date, Play.Text("Stock/RolePanel/Role1/Time"));
        Assert.True(Play.Shown("Stock"));

        Play.Title();
        // With no save, continue goes to role choice.
        Play.Do("click Start/Button");
        Assert.True(Play.Shown("SelectRole"));
        Assert.False(Play.Shown("Stock"));
    }
}

public class EndTests {
    [Fact]
    public void FinishPutsThePlayerInTheOnlineRankingByTotalAssets() {
        var game = Play.Bankrupt();
        game.player.allGold = 50000;
        Play.Do("click Stock/End/Finish");
        Assert.True(Play.Shown("Stock/Ranklist"));
        // The stub's tables are static and never cleared, so rows added by earlier Finish clicks
        // in the run are on the board too; the expected place is counted from the returned list,
        // one below each richer entry.
        int place = 1 + game.playerlist.Count(r => r.gold > 50000);
        Assert.Equal("测试玩家", Play.Lines("Stock/Ranklist/Image/nickname")[place - 1]);
        Assert.Equal(place.ToString(), Play.Lines("Stock/Ranklist/Image/rank")[place - 1]);
        // The player must have entries both above and below.
        Assert.True(place > 1 && place < game.playerlist.Count);
    }

    [Fact]
    public void ExitBringsTheTitleBackAndANewGamesClockRuns() {
        Play.Bankrupt();
        Play.Do("click Stock/End/Exit");
        Assert.True(Play.Shown("Start"));
        Assert.Equal("开屏音乐-金钱", Play.Source("Cube (1)").clip.name);
        Play.Do("click Start/Re", "click SelectRole/StartGame", "wait 3");
        // After three seconds the countdown must read between 1:50 and 1:57.
        Assert.Matches("距离下次行情刷新:1:5[0-7]$", Play.Text("Stock/RolePanel/RefreshTime"));
    }
}

public class TradingDayTests {
    [Fact]
    public void TheNewsStockMovesByItsPercentageAndTheOthersByTheirShift() {
        var game = Play.NewGame("Role3");
        for (int day = 0; day < 5; day++) {
            // The stock the day's news is about is read before the day turns; Role3's 60-second
            // interval makes wait 60 one day.
            Stock news = Play.Stocks[game.next];
            Play.Do("wait 60");
            foreach (Stock st in Play.Stocks.Values.Where(s => s.node.gameObject.activeSelf)) {
                // The news stock's change is signed by its attribute, e.g. a rose of −5 with
                // attribute false counts as +5, and must lie in its percentage range; other stocks
                // are checked by size alone against their shift range.
                float move = st == news ? st.rose * (st.attribute ? 1 : -1) : Math.Abs(st.rose);
                // 1e-6 allows for float rounding at the range ends.
                Assert.InRange(move, (st == news ? st.minPercent : st.minShift) - 1e-6, (st == news ? st.maxPercent : st.maxShift) + 1e-6);
            }
        }
    }

    [Fact]
    public void ADayComesOnTheTimerOrPaidAndNotWithoutTheCash() {
        var game = Play.NewGame("Role3");
        Play.Do("wait 60");
        Assert.Equal("2017年12月07日 星期四", Play.Text("Stock/RolePanel/Role1/Time"));
        Assert.Matches(@"^距离下次行情刷新:[01]:[0-5]\d$", Play.Text("Stock/RolePanel/RefreshTime"));

        Play.Do("wait 20");
        double cash = Play.Cash;
        Play.Do("click Stock/RolePanel/RefreshButton");
        // A paid refresh costs Role3 3000 and moves the date at once.
        Assert.Equal(cash - 3000, Play.Cash);
        Assert.Equal("2017年12月08日 星期五", Play.Text("Stock/RolePanel/Role1/Time"));
        // The paid refresh restarts a full 60-second countdown.
        Assert.Equal(60, game.targetTime - game.refreshTime, 3);

        // One short of the 3000 cost: nothing is charged and the date stays.
        game.player.currentGold = 2999;
        Play.Do("click Stock/RolePanel/RefreshButton");
        Assert.Equal("资金不足", Play.Tip);
        Assert.Equal(2999, Play.Cash);
        Assert.Equal("2017年12月08日 星期五", Play.Text("Stock/RolePanel/Role1/Time"));
    }

    [Fact]
    public void MonthsRaisePaySundaysPayOrChargeAndDebtEndsTheGame() {
        // This save is expected to raise weekly income from 10000 to 12500 and pay from 8000 to
        // 10000, each by a quarter.
        var game = Play.Continue(new Player { da = "10023", weekIncome = 10000, weekPay = 8000 });
        Assert.Equal((12500, 10000), (game.player.weekIncome, game.player.weekPay));
        Assert.Contains("收入:10K→12.50K", Play.Tip);

        // This save expects the weekly income paid on continue: 1000 + 10000 = 11000.
        game = Play.Continue(new Player { da = "10001", currentGold = 1000, weekIncome = 10000 });
        Assert.Equal(11000, Play.Cash);
        Assert.Contains("你拿到了10K元薪资", Play.Tip);

        game = Play.Bankrupt();
        // 100 cash less the 8000 pay leaves −7900.
        Assert.Equal(-7900, Play.Cash);
        Assert.Contains("你破产了", Play.Tip);
        Assert.True(Play.Shown("Stock/End"));
        string date = Play.Text("Stock/RolePanel/Role1/Time");
        // After bankruptcy, neither the timer (200 seconds is more than this save's 120-second
        // interval) nor a paid refresh advances the date.
        Play.Do("wait 200", "click Stock/RolePanel/RefreshButton");
        Assert.Equal(date, Play.Text("Stock/RolePanel/Role1/Time"));
        Assert.Equal("你破产了", Play.Tip);
    }

    [Fact]
    public void ASoldOutStockIsNotHeldAfterContinue() {
        Play.NewGame();
        Stock st = Play.Stocks.Values.First(s => s.node.gameObject.activeSelf);
        string node = Play.Node(st);
        Play.Do("click " + node, "click " + node + "/sell_buy/Buy", "type Stock/BuyPanel/InputField 10", "click Stock/BuyPanel/Sure",
            "click Stock/RolePanel/RefreshButton");
        // The node's place is looked up again after the refresh rather than assumed unchanged.
        node = Play.Node(st);
        // The sell panel starts at the held count, so Sure sells all ten.
        Play.Do("click " + node, "click " + node + "/sell_buy/Sell", "click Stock/SellPanel/Sure", "click Stock/RolePanel/RefreshButton");
        Host.Start();
        Play.Do("click Start/Button");
        // After the reload the stock objects are new, so the stock is found again by its content.
        Assert.Equal(0, Play.Stocks[st.content].count);
    }
}

public class JobTests {
    [Fact]
    public void BuyingTakesThePickedStockWithinTheCash() {
        var game = Play.NewGame();
        string node = "Stock/Node/3";
        Stock st = Play.Stocks.Values.First(s => s.node == Host.Find(node));
        Play.Do("click " + node, "click " + node + "/sell_buy/Buy");
        Assert.True(Play.Shown("Stock/BuyPanel"));
        // The buy panel starts at the most whole shares the 10000 cash buys, e.g. 266 at a price
        // of 37.5, and AddButton does not go past it.
        string max = ((int)(10000 / st.currentPrice)).ToString();
        Assert.Equal(max, Play.Text("Stock/BuyPanel/InputField/Text"));
        Play.Do("click Stock/BuyPanel/AddButton");
        Assert.Equal(max, Play.Text("Stock/BuyPanel/InputField/Text"));
        // ReduceButton does not go below 1.
        Play.Do("type Stock/BuyPanel/InputField 1", "click Stock/BuyPanel/ReduceButton");
        Assert.Equal("1", Play.Text("Stock/BuyPanel/InputField/Text"));

        // Empty, zero and an unaffordable 9M each give only a tip; the cash stays 10000.
        foreach (var (input, tip) in new[] { ("", "输入不能为空"), ("0", "输入不能小于1且只能为整数"), ("9M", "资金不足") }) {
            Play.Do("click " + node + "/sell_buy/Buy", "type Stock/BuyPanel/InputField " + input, "click Stock/BuyPanel/Sure");
            Assert.Equal(tip, Play.Tip);
        }
        Assert.Equal(10000, Play.Cash);

        // 0.1K is read as 100 shares.
        Play.Do("type Stock/BuyPanel/InputField 0.1K", "click Stock/BuyPanel/Sure");
        Assert.Equal(100, st.count);
        Assert.Equal(10000 - 100 * st.currentPrice, Play.Cash, 6);
        Assert.False(Play.Shown("Stock/BuyPanel"));
        double price = st.currentPrice;
        st.currentPrice *= 2;
        Play.Do("click " + node + "/sell_buy/Buy", "type Stock/BuyPanel/InputField 10", "click Stock/BuyPanel/Sure");
        // Buying 10 more at double the price averages the cost: (100p + 10 × 2p) / 110 = 120p /
        // 110.
        Assert.Equal(120 * price / 110, st.averageCost, 6);

        Play.Do("click " + node + "/sell_buy/Buy", "click Stock/BuyPanel/Cancel");
        Assert.False(Play.Shown("Stock/BuyPanel"));
    }

    [Fact]
    public void SellingGivesTheCashForNoMoreThanIsHeld() {
        Play.NewGame();
        Stock st = Play.Stocks.Values.First(s => s.node.gameObject.activeSelf);
        string node = Play.Node(st);
        Play.Do("click " + node, "click " + node + "/sell_buy/Buy", "type Stock/BuyPanel/InputField 10", "click Stock/BuyPanel/Sure");
        // A gain of 1.5 a share on the 10 held shows as 15.
        st.currentPrice = st.averageCost + 1.5;
        Play.Do("click " + node + "/sell_buy/Sell");
        Assert.Equal("10", Play.Text("Stock/SellPanel/InputField/Text"));
        Assert.Equal("15", Play.Text("Stock/SellPanel/LoseText"));
        Play.Do("type Stock/SellPanel/InputField 11", "click Stock/SellPanel/Sure");
        Assert.Equal("没有那么多的股票", Play.Tip);
        double cash = Play.Cash;
        Play.Do("click " + node + "/sell_buy/Sell", "type Stock/SellPanel/InputField 4", "click Stock/SellPanel/Sure");
        Assert.Equal(6, st.count);
        // Selling 4 of 10 leaves 6 and pays 4 times the price.
        Assert.Equal(cash + 4 * st.currentPrice, Play.Cash, 6);
        Assert.False(Play.Shown("Stock/SellPanel"));

        // A loss of exactly 999 on the six left.
        st.averageCost = 176.5;
        // 6 × (10 − 176.5) = −999.
        st.currentPrice = 10;
        Play.Do("click " + node + "/sell_buy/Sell");
        Assert.Equal("-999", Play.Text("Stock/SellPanel/LoseText"));
    }

    [Fact]
    public void TheMagicBoxCostsFiveThousandAndWinsOrLosesItsPercentage() {
        var game = Play.NewGame();
        game.player.currentGold = 4999;
        Play.Do("click Box/MagicBox/OpenBox");
        Assert.Equal("资金不足", Play.Tip);
        Assert.Equal(4999, Play.Cash);

        game.player.currentGold = 10000;
        // Opening the box takes 5000, and No does not give it back.
        Play.Do("click Box/MagicBox/OpenBox", "click Box/MagicBox/No");
        Assert.Equal(5000, Play.Cash);

        game.player.currentGold = 10000;
        Play.Do("click Box/MagicBox/OpenBox");
        Assert.NotEmpty(Play.Text("Box/MagicBox/NewContentText"));
        Play.Do("click Box/MagicBox/Yes");
        bool won = Play.Tip.StartsWith("成功,资金增加");
        double percent = double.Parse(Play.Tip.Split(won ? "增加" : "减少")[1].TrimEnd('%'));
        // The outcome is a percentage of the 5000 left, e.g. a 20% win makes 6000.
        Assert.Equal(won ? 1 + percent / 100 : 1 - percent / 100, Play.Cash / 5000, 6);
        Assert.Equal(won ? "魔盒盈利" : "魔盒亏损", Play.Source("Cube").clip.name);
    }

    [Fact]
    public void TheRichListShowsTheTopTenThenThePlayersPlace() {
        Play.NewGame();
        Play.Do("click Stock/RolePanel/Role1/Ranklist/View");
        Assert.True(Play.Shown("Stock/Ranklist"));
        string[] ranks = Play.Lines("Stock/Ranklist/Image/rank"), golds = Play.Lines("Stock/Ranklist/Image/gold");
        // The first ten rows are ranks 1 to 10, richest first, with gold values carrying a B
        // suffix.
        Assert.Equal(Enumerable.Range(1, 10).Select(i => i.ToString()), ranks.Take(10));
        var top = golds.Take(10).Select(g => double.Parse(g.TrimEnd('B'))).ToList();
        Assert.Equal(top.OrderByDescending(g => g), top);
        // After the top ten come a gap row and ranks 12 and 13, with the new player's 10K at 13.
        Assert.Equal(new[] { "……", "12", "13" }, ranks.Skip(10).Take(3));
        Assert.Equal("10K", golds[12]);
        string list = Play.Text("Stock/Ranklist/Image/nickname");
        Play.Do("click Stock/Ranklist/local");
        Assert.Equal(list, Play.Text("Stock/Ranklist/Image/nickname"));
        Play.Do("click Stock/Ranklist/player");
        Assert.Equal("暂未开放", Play.Tip);

        // Twelfth, between 6.5B and 3.2B: the entry below doesn't take the player's rank.
        Play.Game.player.currentGold = 5e9;
        Play.Do("click Stock/RolePanel/RefreshButton");
        Assert.Equal("财富排名:12", Play.Text("Stock/RolePanel/Role1/Ranklist"));
    }

    [Fact]
    public void TheRoleCardRenamesThePlayerWithinSevenCharacters() {
        Play.NewGame();
        Play.Do("click Stock/RolePanel/BG/Show");
        Assert.True(Play.Shown("Stock/ShowRole"));
        Assert.False(Play.Shown("Stock/RolePanel/BG/RedPoint"));
        string name = Play.Text("Stock/ShowRole/Image/InputField/Text");
        Assert.Contains(name, Play.Lines("Stock/Ranklist/Image/nickname"));
        // Empty and eight-character names are refused; seven characters is the most that is
        // accepted.
        foreach (var (input, tip) in new[] { ("", "请输入昵称"), ("一二三四五六七八", "昵称最多七个字符") }) {
            Play.Do("type Stock/ShowRole/Image/InputField " + input, "click Stock/ShowRole/Change");
            Assert.Equal(tip, Play.Tip);
        }
        Play.Do("type Stock/ShowRole/Image/InputField 一二三四五六七", "click Stock/ShowRole/Change", "click Stock/RolePanel/Role1/Ranklist/View");
        Assert.Contains("一二三四五六七", Play.Lines("Stock/Ranklist/Image/nickname"));
        Assert.DoesNotContain(name, Play.Lines("Stock/Ranklist/Image/nickname"));
        Play.Do("click Stock/ShowRole/CDK");
        Assert.Equal("错误的CDK", Play.Tip);
    }

    [Fact]
    public void AYearOnTheSummaryNamesTheRankAndTotalAssets() {
        Play.Continue(new Player { da = "10362" });
        Assert.Equal("经过了一年的努力\n你的财富排名达到了世界13位\n合计拥有了66.67K元", Play.Tip);
    }

    [Fact]
    public void MusicPlaysClicksLoopsTracksAndMutesTheBackground() {
        Play.NewGame();
        AudioSource effect = Play.Source("Cube"), background = Play.Source("Cube (1)");
        // A new game plays the new-day clip on the effect source with the background muted.
        Assert.Equal("新一天开始", effect.clip.name);
        Assert.True(background.mute);
        Play.Do("wait 1");
        Assert.True(background.mute);
        Play.Do("wait 0.5");
        // The background comes back between 1 and 1.5 seconds in.
        Assert.False(background.mute);

        Play.Do("click Stock/Node/1");
        Assert.Equal("UI操作按键音", effect.clip.name);

        AudioSource.started.Clear();
        float length = background.clip.length;
        // The background track must start again only once its clip's length has passed, within the
        // last three seconds.
        Play.Do("wait " + (length - 3));
        Assert.DoesNotContain(AudioSource.started, s => s.source == background);
        Play.Do("wait 3");
        Assert.Contains(AudioSource.started, s => s.source == background);

        var music = Host.Canvas.GetComponent<Music>();
        // Pause(2) mutes the effect, Pause(1) unmutes it and Pause(0) stops it.
        music.Pause(2);
        Assert.True(effect.mute);
        music.Pause(1);
        Assert.False(effect.mute);
        music.Pause(0);
        Assert.False(effect.isPlaying);
    }
}

public class CodeTests {
    [Fact]
    public void DesRoundTripsWithAnEightCharacterKeyAndElseGivesTheInputBack() {
        string secret = Code.EncryptDES("富豪榜", "k3y-2017");
        Assert.NotEqual("富豪榜", secret);
        Assert.Equal("富豪榜", Code.DecryptDES(secret, "k3y-2017"));
        // A key that is not eight characters gives the input back unchanged.
        Assert.Equal("富豪榜", Code.EncryptDES("富豪榜", "short"));
    }
}
