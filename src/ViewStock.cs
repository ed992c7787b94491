/*
 * Runs a stock-trading game screen in which each refresh advances the in-game date by one day,
 * moves stock prices at random, pays or charges the player on Sundays and saves progress to
 * PlayerPrefs. StartGame must run first. It restores or creates the player, loads the text configs
 * from Resources, builds one UI node per stock, then calls Refresh and RegisterButton, in that
 * order. After that, Update drives a countdown that calls Refresh every player.cd seconds. Button
 * handlers drive trading (Buy, ChangeCount, Sure), the magic box gamble and the ranking board. All
 * of them share currentStock, player and the stock dictionary.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class ViewStock : MonoBehaviour
{
	/// <summary>
	/// Keyed by each stock's content (news) text, not by its name, so `next` can index it directly.
	/// </summary>
	private Dictionary<string, Stock> stock = new Dictionary<string, Stock> ();
	private Stock currentStock;
	/// <summary>
	/// Keyed by each box's nickName, which is also the text shown when the box opens.
	/// </summary>
	private Dictionary<string, MagicBox> mbox = new Dictionary<string, MagicBox>();
	public Player player;
	public Transform sell_buy;
	public float refreshTime;
	public float targetTime;
	[HideInInspector]
	public Music music;
	/// <summary>
	/// Holds the content key of the stock that the current news is about. The value "first" means
	/// no news has been picked yet, so Refresh adds no news stock on its first call.
	/// </summary>
	public string next = "first";
	public bool finish = false;
	public List<Rank> playerlist = new List<Rank>();
	public List<string> nicklist;

	/// <summary>
	/// Config loading order matters: nicknames must be loaded before MakeRanklistConfig, because
	/// GetNickName draws from nicklist. Stocks must exist before the node loop below.
	/// </summary>
	public void StartGame(Job job = Job.Director)
	{
		//set存档文件
		string data = PlayerPrefs.GetString("SaveGame");
		bool save= false;
		if (!String.IsNullOrEmpty (data)) {
			// A non-empty save restores the player, and MakeStockConfig also restores held stocks
			// from the numbered slots.
			player = JsonUtility.FromJson<Player> (data);
			save = true;
		}
		//读取昵称排行榜数据
		MakeNickNameConfig ();
		//读取神奇盒子配置
		MakeMagicBoxConfig ();
		//读取股票配置
		MakeStockConfig (save);
		//读取玩家排行榜配置
		MakeRanklistConfig (save);
		//读取存档文件
		if (save)
		{
		} 
		//如果没有存档
		else
		{
			//存档设置
			player = new Player ();
			// A new player starts with 10000 cash. The job sets weekly income, weekly expense, the
			// refresh countdown in seconds and the paid-refresh price.
			player.job = job;
			player.currentGold = 10000;
			if (player.job == Job.Graduate)
			{
				player.weekIncome = 5000;
				player.weekPay = 4000;
				player.cd =180;//3分钟
				player.refreshCost = 1000;
			}
			else if (player.job == Job.Director)
			{
				player.weekIncome = 10000;
				player.weekPay = 8000;
				player.cd =  120;//2分钟
				player.refreshCost = 2000;
			}
			else if (player.job == Job.Manager) {
				player.weekIncome = 20000;
				player.weekPay = 16000;
				player.cd =  60;//1分钟
				player.refreshCost = 3000;
			}
			player.time = GetDate ();
		}
		//游戏初期产生时必要的参数计算
		refreshTime = Time.time;
		// refreshTime starts at the current game time and is then stepped one second at a time by
		// RefreshTime. The next automatic refresh is due cd seconds later.
		targetTime = player.cd + refreshTime;
		sell_buy = transform.Find ("sell_buy");
		//刷新花销文本
		UseText(transform.Find("RolePanel/RefreshCostTip").GetComponent<Text>(),"花费"+GetNum(player.refreshCost));
		//在开始的时候把股票都创建出来
		GameObject stockPrefab = Resources.Load<GameObject> ("Prefab/StockNode");
		Transform node = transform.Find ("Node");
		List<string> keyList = stock.Keys.ToList ();
		for (int i = 0; i < keyList.Count; i++) {
			// The click handler captures this stock and its node, so pressing a row selects it and
			// moves the shared buy/sell panel under it.
			Stock st = stock [ keyList [i] ];
			GameObject go = Instantiate (stockPrefab, node);
			st.node = go.transform;
			st.roseImage = go.transform.Find ("RoseImage").GetComponent<Image> ();
			UpdateStockText (st);
			Button btn = go.GetComponent<Button> ();
			btn.onClick.AddListener (() => {
				music.Play("UI操作按键音");
				View(st, go);
			});
		}
		date = new DateTime(2017, 12, 5, 9, 30, 0);
		if (save)
		{
			// A saved game rebuilds the date from the day counter in player.da, offset by 9997, on
			// top of the fixed start date.
			int i = int.Parse(player.da) - 9997;
			date = date.AddDays(i);
		}
		//刷新一次
		Refresh (false);
		//注册按钮
		RegisterButton ();
		UpdateUI ();
		StartCoroutine(music.RandomPlay());
	}

	void Update()
	{
		// Time.time runs ahead of refreshTime, and each frame moves refreshTime forward by one in
		// RefreshTime, so the countdown ticks once per frame until it catches up.
		if (Time.time > refreshTime)
		{
			RefreshTime();
		}
		if (finish)
		{
			finish = false;
			Finish();
		}
	}

	/// <summary>
	/// Shows a stock's name, price, change, held count and average cost. Rises are red with an Up
	/// icon, falls are green with a Down icon, and no change clears the icon.
	/// </summary>
	void UpdateStockText(Stock st)
	{
		//更新股票信息
		UseText(st.node.Find("NickName").GetComponent<Text>(),
			st.nickName);
		UseText (st.node.Find ("CurrentPrice").GetComponent<Text> (),
			GetNum (st.currentPrice));
		string num = string.Empty;
		if (st.rose > 0) {
			num = "<color=#ce0a0a>";
			st.roseImage.sprite = Resources.Load<Sprite>("Config/Icon/Up");
		}
		else if(st.rose<0)
		{
			num = "<color=#36a224>";
			st.roseImage.sprite = Resources.Load<Sprite>("Config/Icon/Down");
		}
		else
		{
			st.roseImage.sprite = null;
		}
		// rose is a fraction, so 0.0523 is shown as "5.23%".
		num += GetNum (st.rose * 100)+ "%</color>";
		UseText (st.node.Find ("Rose").GetComponent<Text> (),
			num);

		UseText (st.node.Find ("RosePrice").GetComponent<Text> (),
			GetNum (st.rosePrice));
		UseText (st.node.Find ("Count").GetComponent<Text> (),
			GetNum (st.count));
		UseText (st.node.Find ("AverageCost").GetComponent<Text> (),
			st.count <= 0 ? "0" : GetNum (st.averageCost));
	}

	/// <summary>
	/// Formats the absolute value with two decimals and a K/M/B/T suffix by magnitude, puts back
	/// the sign and drops a trailing ".00". Examples: 12345.678 becomes "12.35K", 2000 becomes "2K"
	/// and -5 becomes "-5".
	/// </summary>
	string GetNum(double num,bool inttype=false)
	{
		string s = num.ToString();
		if (inttype)
		{
			num = (int)num;
		}

		double n = num;
		if (n < 0)
		{
			n *= -1;
		}
		if (n >= 0 && n <= 999)
		{
			s = n.ToString ("F2");
		}
		else if (n > 999 && n <= 999999)
		{
			s = (n / 1000).ToString ("F2") + "K";
		}
		else if (n > 999999 && n <= 999999999)
		{
			s = (n / 1000000).ToString ("F2") + "M";
		}
		else if (n > 999999999 && n <= 999999999999)
		{
			s = (n / 1000000000).ToString("F2") + "B";
		}
		else if (n > 999999999999 && n <= 999999999999999)
		{
			s = (n / 1000000000000).ToString("F2") + "T";
		}
		if (num < 0)
		{
			s = s.Insert(0, "-");
		}
		if (inttype)//如果是int类型移除点数
		{
			// In integer mode the dot and its two decimals are cut out, so 1234 becomes "1.23K"
			// and then "1K".
			s=s.Remove(s.IndexOf('.'), 3);
		}

		s = s.Replace(".00", string.Empty);
		return s;
	}

	/// <summary>
	/// Public entry for a stock row click; later Buy/Sell act on whichever stock was viewed last.
	/// </summary>
	public void View(Stock st, GameObject go)
	{
		currentStock = st;
		sell_buy.parent = go.transform;
	}

	/// <summary>
	/// Advances one trading day. When cost is true it is a paid manual refresh that also restarts
	/// the countdown. It returns early without saving when the player is already bankrupt or cannot
	/// pay.
	/// </summary>
	public void Refresh(bool cost)
	{
		if (player.currentGold < 0)
		{
			ShowTip("你破产了");
			return;
		}
		if (cost)
		{
			if (player.currentGold < player.refreshCost)
			{
				ShowTip("资金不足");
				return;
			}
			player.currentGold -= player.refreshCost;
			// A paid refresh moves the next automatic refresh a full cd away from now.
			targetTime = refreshTime + player.cd;
		}
		//保存
		Debug.Log(JsonUtility.ToJson(player));
		// The save is written before the day advances, so the stored counter and date lag this
		// refresh by one day.
		PlayerPrefs.SetString ("SaveGame", JsonUtility.ToJson(player));
		DateTime endDate = new DateTime (2018, 12, 5, 9, 30, 0);
		if (date == endDate)
		{
			Ranklist(2);
			ShowTip("经过了一年的努力\n你的财富排名达到了世界" +GetNum(playerRank.rank)+"位\n合计拥有了"+ GetNum (playerRank.gold) + "元");
		}
		int i= int.Parse(player.da);
		i = i + 1;
		// player.da is a numeric day counter stored as a string. Its parity below decides Sunday
		// income or expense.
		player.da = i.ToString (); 
		//下一天
		music.Play("新一天开始");
		date = date.AddDays (1);
		player.time = GetDate ();
		List<Stock> shownStocks = new List<Stock>();
		if (next != "first")
		{
			shownStocks.Add(stock[next]);
		}
		//更新UI颜色显示
		EnableOther (shownStocks);
		// Only the news stock follows its configured direction (attribute true means up, within
		// minPercent..maxPercent). Every other visible stock moves by minShift..maxShift with a
		// coin-flip sign.
		for (int j = 0; j < shownStocks.Count; j++) {
			Stock st = shownStocks [j];
			if (st.content == next) {
				st.rose = UnityEngine.Random.Range (st.minPercent, st.maxPercent);
				
				st.rose *= st.attribute ? 1 : -1;
				Debug.Log (st.nickName+(st.attribute?"上涨":"下跌"));

			}
			else
			{ st.rose = UnityEngine.Random.Range(st.minShift, st.maxShift);
				st.rose *= UnityEngine.Random.Range (0, 2) == 1 ? 1 : -1;
			}
			// Example: at price 100 with rose 0.05, rosePrice is 5 and the price becomes 105, then
			// it is clamped into minPrice..maxPrice.
			st.rosePrice = (float)st.currentPrice * st.rose;
			st.currentPrice += st.rosePrice;

			if (st.currentPrice > st.maxPrice)
			{
				st.currentPrice = st.maxPrice;
			}else if (st.currentPrice < st.minPrice)
			{
				st.currentPrice = st.minPrice;
			}
				UpdateStockText (st);

		}
		string text = string.Empty;
		int curr = date.Month;
		int last = date.AddDays (-1).Month;
		// A month change raises weekly income and expense by 25%, for example 10000 becoming
		// 12500. The tip shows the old and new values before they are applied.
		if (curr != last)
		{
			text = "过去一个月了，接下来一点一个月里\n收入和开支都会增加25%哦"+ 
					"\n收入:"+GetNum(player.weekIncome) + "→" + GetNum(player.weekIncome * 1.25)+
					"\n支出:"+GetNum(player.weekPay) + "→" + GetNum(player.weekPay * 1.25);
			player.weekIncome *= 1.25f;
			player.weekPay *= 1.25f;
		}
		if (date.DayOfWeek == DayOfWeek.Sunday)
		{
			if (!string.IsNullOrEmpty(text))
			{
				text += "\n";
			}
			// Consecutive Sundays are seven days apart, an odd number, so the counter's parity
			// flips. This makes the player alternate between receiving income and paying expenses
			// each week.
			if (i % 2 == 0)
			{
				player.currentGold += player.weekIncome;
				text +=("经过一周的努力工作\n你拿到了" + GetNum(player.weekIncome)+"元薪资");
			}else
			{

				player.currentGold -= player.weekPay;
				text +=("一周的花天酒地\n你总共消耗了" + GetNum(player.weekPay)+"元开支");
			}
		}
		if (player.currentGold < 0)
		{
			if (!string.IsNullOrEmpty(text)){
				text += "\n";
			}
			text += "<color=orange>你破产了</color>";
			// Bankruptcy freezes game time and shows the End panel; ReStart sets the time scale
			// back to 1.
			Time.timeScale = 0;
			transform.Find("End").gameObject.SetActive(true);
		}
		if (!string.IsNullOrEmpty(text))
		{
			ShowTip(text);
		}
		//计算总资产
		var group = stock.GroupBy(t => t.Value.count > 0);
		double gold=0;
		int index = 0;
		foreach (var g in group)
		{
			foreach (var kv in g)
			{
				if (kv.Value.count > 0)
				{
					index++;
					gold += ( kv.Value.count * kv.Value.currentPrice);
					PlayerPrefs.SetString (index.ToString(), JsonUtility.ToJson (kv.Value));
				}
			}
		}
		// Slots past the last one written held stocks that are sold out now.
		for (int k = index + 1; k <= 7; k++)
		{
			PlayerPrefs.SetString (k.ToString(), string.Empty);
		}
		player.allGold = player.currentGold + gold;
		UpdateUI ();
		//选择下一个新闻
		List<string> contentList = shownStocks.Select (t => t.content).ToList ();
		// The next news is drawn from the stocks shown this round, and its content key drives next
		// day's directed move.
		next =  contentList [UnityEngine.Random.Range (0, contentList.Count)];
		UseText(transform.Find("NewContentText").GetComponent<Text>(),next);
	}

	/// <summary>
	/// Fills shownStocks up to seven: all held stocks are shown, the rest are drawn at random
	/// without repeats, and stocks that are not held are hidden first. The news stock is then
	/// forced visible.
	/// </summary>
	private void EnableOther(List<Stock> shownStocks)
	{
		//启动旧的股票
		//创建不够7个的股票
		//右下角股票信息显示
		List<Stock> valueList = stock.Values.ToList ();
		for (int i = 0; i < valueList.Count; i++) {
			if (valueList [i].count > 0) {
				bool contain = false;
				for (int j = 0; j < shownStocks.Count; j++) {
					if (shownStocks [j].nickName == valueList [i].nickName) {
						contain = true;
					}
				}
				if (!contain) {
					shownStocks.Add(valueList[i]);
					valueList [i].node.gameObject.SetActive (true);
				}
			} else {
				valueList [i].node.gameObject.SetActive (false);
			}
		}
		for (int j = 0; j < 7; j++) {
			if (shownStocks.Count >= 7)
				break;
			Stock s = valueList [UnityEngine.Random.Range (0, valueList.Count)];
			bool contain = false;
			for (int i = 0; i < shownStocks.Count; i++) {
				if (shownStocks[i].nickName == s.nickName) {
					contain = true;
				}
			}
			if (contain) {
				// Undoing j repeats this pass until a stock not already shown is drawn.
				j--;
			} else {
				s.node.gameObject.SetActive (true);
				shownStocks.Add (s);
			}
		}
		if (next != "first")
		{
			stock[next].node.gameObject.SetActive (true);
		}
		// When a news stock exists it was added to shownStocks first, so the buy/sell panel
		// attaches to the stock the news is about.
		currentStock = shownStocks[0];
		// The panel moves under the first shown stock and that row moves to the top of the list.
		sell_buy.parent = currentStock.node;
		currentStock.node.SetAsFirstSibling ();
		sell_buy.gameObject.SetActive (true);
	}
	/// <summary>
	/// Opens the buy or sell panel with the largest quantity allowed. For buying this is cash
	/// divided by price, rounded down, so 10000 at price 300 gives 33. For selling it is all held
	/// shares, and LoseText shows the unrealised gain or loss on them.
	/// </summary>
	public void Buy(bool buy)
	{
		//显示买入界面
		music.Play ("UI操作按键音");
		string path = buy ? "BuyPanel" : "SellPanel";
		int max = 0;
		if (buy) {
			if (player.currentGold < currentStock.currentPrice) {
				max = 0;
			} else {
				max = (int)(player.currentGold / currentStock.currentPrice);
			}
		}
		else
		{
			max = (int)currentStock.count;
			transform.Find(path + "/LoseText").GetComponent<Text>().text = 
				GetNum(currentStock.count * (currentStock.currentPrice - currentStock.averageCost),true);
		}
		// Records the holding at open time; ChangeCount uses it as the sell cap and step base.
		currentCount = currentStock.count;
		transform.Find (path+"/InputField").GetComponent<InputField> ().text = max.ToString();
		transform.Find (path).gameObject.SetActive (true);
	}

	/// <summary>
	/// Reads the quantity from the input's displayed text, accepting a K/M/B/T suffix ("1.5K" means
	/// 1500), then checks funds or holdings before trading. Failed checks leave the panel open, and
	/// success closes it.
	/// </summary>
	public void Sure(bool buy)
	{
		//购买/卖出
		//提示金额不足或者股票数额不足等
		string path = buy ? "BuyPanel" : "SellPanel";
		Text count = transform.Find (path+"/InputField/Text").GetComponent<Text> ();

		if(string.IsNullOrEmpty(count.text))
		{
			ShowTip ("输入不能为空");
			return;
		}
		int inputCount = 0;
		if (string.IsNullOrEmpty (count.text)) {
			count.text = "0";
		}

		if (count.text.Contains ("K")) {
			inputCount =(int)(float.Parse (count.text.Replace ("K", string.Empty)) * 1000);
		} else if (count.text.Contains ("M")) {
			inputCount =(int)(float.Parse (count.text.Replace ("M", string.Empty)) * 1000000);
		} else if (count.text.Contains ("B")) {
			inputCount =(int)(float.Parse (count.text.Replace ("B", string.Empty)) * 1000000000);
		} else if (count.text.Contains ("T")) {
			inputCount =(int)(float.Parse (count.text.Replace ("T", string.Empty)) * 1000000000000);
		} else {
			inputCount = (int)float.Parse (count.text);
		}

		if (inputCount < 1) {
			ShowTip ("输入不能小于1且只能为整数");
			return;
		}

		if (buy) 
		{
			double allCost = currentStock.currentPrice * inputCount;
			if (allCost > player.currentGold) {
				ShowTip ("资金不足");
			} else {
				ShowTip ( "你花费了" + GetNum(allCost) + "元买入<color=red>" + currentStock.nickName + "</color>×" + inputCount);
				currentStock.count += inputCount;
				// Weighted average cost. Holding 100 at 10 and buying 50 for 600 gives
				// (10×100+600)/150, about 10.67. Selling leaves the average unchanged.
				currentStock.averageCost = (currentStock.averageCost * ( currentStock.count - inputCount ) + allCost) / currentStock.count;
				player.currentGold -= allCost;
				UpdateStockText (currentStock);
				UpdateUI ();
				transform.Find (path).gameObject.SetActive (false);
			}
		} else {
			if (inputCount > currentStock.count) {
				ShowTip ("没有那么多的股票");
			} else {
				double allCost = currentStock.currentPrice * inputCount;
				ShowTip ( "你卖掉了<color=red>" + currentStock.nickName + "</color>×" + inputCount+"获得了"+ GetNum(allCost) + "元");
				player.currentGold += allCost;
				currentStock.count -= inputCount;
				UpdateStockText (currentStock);
				UpdateUI ();
				transform.Find (path).gameObject.SetActive (false);
			}
		}
		Cancel (buy);

	}
	private void Cancel(bool buy)
	{
		transform.Find (buy ? "BuyPanel" : "SellPanel").gameObject.SetActive (false);
	}

	/// <summary>
	/// Builds the displayed date from the current game date with a Chinese weekday name.
	/// </summary>
	string GetDate()
	{
		string week = date.DayOfWeek.ToString ();
		switch (week) {
		case "Monday":
			week = "星期一";
			break;
		case "Tuesday":
			week = "星期二";
			break;
		case "Wednesday":
			week = "星期三";
			break;
		case "Thursday":
			week = "星期四";
			break;
		case "Friday":
			week = "星期五";
			break;
		case "Saturday":
			week = "星期六";
			break;
		case "Sunday":
			week = "星期日";
			break;
		}
		return date.ToString ("yyyy年MM月dd日 "+week);
	}

	/// <summary>
	/// Wires every panel button once. It must run after the first Refresh, because the Buy/Sell
	/// buttons are found under currentStock's node, where EnableOther has moved the sell_buy panel.
	/// </summary>
	public void RegisterButton()
	{
		transform.Find("End/Finish").GetComponent<Button>().onClick.AddListener(() => {
			Ranklist(2);
			GetComponentInParent<HelloBmob> ().UpdateRank (playerRank);
		});
		transform.Find("RolePanel/BG/Show").GetComponent<Button>().onClick.AddListener(() => {
			transform.Find("ShowRole/Image/InputField").GetComponent<InputField>().text = playerRank.nickName;
			transform.Find("ShowRole").gameObject.SetActive(true);
			transform.Find("RolePanel/BG/RedPoint").gameObject.SetActive(false);
		});
		transform.Find("ShowRole/Change").GetComponent<Button>().onClick.AddListener(() => {
			string input = transform.Find("ShowRole/Image/InputField").GetComponent<InputField>().text;
			if (string.IsNullOrEmpty(input))
			{
				ShowTip("请输入昵称");
				return;
			}
			// Names longer than seven characters are rejected with a tip; shorter ones update both
			// the ranking entry and the saved player.
			if (input.Length > 7)
			{
				ShowTip("昵称最多七个字符");
			}
			else
			{
				playerRank.nickName = input;
				player.nickName = input;
			}
		});
		transform.Find("ShowRole/CDK").GetComponent<Button>().onClick.AddListener(() => {
			ShowTip("错误的CDK");
		});
		transform.Find("RolePanel/Role1/Ranklist/View").GetComponent<Button>().onClick.AddListener(() => {
			transform.Find("Ranklist").gameObject.SetActive(true);
			Ranklist(2);
		});
		transform.Find("Ranklist/player").GetComponent<Button>().onClick.AddListener(() => {
			Ranklist(1);
		});
		transform.Find("Ranklist/local").GetComponent<Button>().onClick.AddListener(() => {
			Ranklist(2);
		});
		transform.Find("End/Exit").GetComponent<Button>().onClick.AddListener(() => {
			ReStart(true);
		});
		transform.Find("End/Restart").GetComponent<Button>().onClick.AddListener(() => {
			ReStart(false);
		});
		transform.Find("BuyPanel/AddButton").GetComponent<Button>().onClick.AddListener(() => {
			ChangeCount(true,true);
		});
		transform.Find("BuyPanel/ReduceButton").GetComponent<Button>().onClick.AddListener(() => {
			ChangeCount(false,true);
		});
		transform.Find("SellPanel/AddButton").GetComponent<Button>().onClick.AddListener(() => {
			ChangeCount(true,false);
		});
		transform.Find("SellPanel/ReduceButton").GetComponent<Button>().onClick.AddListener(() => {
			ChangeCount(false,false);
		});
		transform.Find("SellPanel/Sure").GetComponent<Button>().onClick.AddListener(() => {
			music.Play ("UI操作按键音");
			Sure(false);
		});
		transform.Find("SellPanel/Cancel").GetComponent<Button>().onClick.AddListener(() => {
			music.Play ("UI操作按键音");
			Cancel(false);
		});
		transform.Find("BuyPanel/Sure").GetComponent<Button>().onClick.AddListener(() => {
			music.Play ("UI操作按键音");
			Sure(true);
		});
		transform.Find("BuyPanel/Cancel").GetComponent<Button>().onClick.AddListener(() => {
			music.Play ("UI操作按键音");
			Cancel(true);
		});
		currentStock.node.Find("sell_buy/Buy").GetComponent<Button>().onClick.AddListener(() => {
			music.Play ("UI操作按键音");
			Buy(true);
		});
		currentStock.node.Find("sell_buy/Sell").GetComponent<Button>().onClick.AddListener(() => {
			music.Play ("UI操作按键音");
			Buy(false);
		});
		transform.parent.Find("Box/MagicBox/OpenBox").GetComponent<Button>().onClick.AddListener(() => {
			music.Play ("UI操作按键音");
			// Opening the box costs 5000 and reveals a random box entry. The Yes/No listeners are
			// cleared and rebound so that a choice always applies to the box just opened.
			if (player.currentGold < 5000)
			{
				ShowTip("资金不足");
				return;
			}
			player.currentGold -= 5000;
			transform.parent.Find("Box/MagicBox").GetComponent<Animator>().Play("magicBox");
			List<string> keyList = mbox.Keys.ToList ();
			string key = keyList[UnityEngine.Random.Range(0,keyList.Count)];
			transform.parent.Find("Box/MagicBox/NewContentText").GetComponent<Text>().text = key;
			UpdateUI();
			Button b = transform.parent.Find("Box/MagicBox/Yes").GetComponent<Button>();
			b.onClick.RemoveAllListeners();
			b.onClick.AddListener(()=> {
				music.Play ("UI操作按键音");
				SelectMagicBox(true, key);
			});
			b = transform.parent.Find("Box/MagicBox/No").GetComponent<Button>();
			b.onClick.RemoveAllListeners();
			b.onClick.AddListener(()=> {
				music.Play ("UI操作按键音");
				SelectMagicBox(false, key);
			});
		});
		transform.Find("RolePanel/RefreshButton").GetComponent<Button>().onClick.AddListener(() => {
			music.Play ("UI操作按键音");
			Refresh(true);
		});
	}

	/// <summary>
	/// Resets the box animation and buttons. When the player accepts, a roll of 1 to 100 wins if it
	/// is no more than chance, so a chance of 40 wins on rolls 1 to 40.
	/// </summary>
	void SelectMagicBox(bool yes, string content)
	{
		transform.parent.Find("Box/MagicBox").GetComponent<Animator>().Play("Idle");
		transform.parent.Find("Box/MagicBox/OpenBox").gameObject.SetActive(true);
		transform.parent.Find("Box/MagicBox/Yes").gameObject.SetActive(false);
		transform.parent.Find("Box/MagicBox/No").gameObject.SetActive(false);
		if (yes)
		{
			MagicBox mb = mbox[content];
			int roll = UnityEngine.Random.Range(1, 101);//[1,100]
			Debug.Log(mb.chance+"+"+roll);
			if (roll <= mb.chance)
			{
				ShowTip("成功,资金增加"+ mb.winShift + "%");
				music.Play ("魔盒盈利");
				// The gain or loss is a percentage of current cash: winShift 20 on 10000 adds
				// 2000.
				player.currentGold += mb.winShift * 0.01 * player.currentGold;
			}
			else
			{
				ShowTip("失败,资金减少"+ mb.loseShift + "%");
				music.Play ("魔盒亏损");
				player.currentGold -= mb.loseShift * 0.01 * player.currentGold;
			}
			UpdateUI();
		}
		else
		{
			Debug.Log("放弃");
		}
	}
		
	/// <summary>
	/// Refreshes the role panel. It calls Ranklist(2) first so the rank shown reflects the latest
	/// total assets.
	/// </summary>
	public void UpdateUI()
	{
		string job = string.Empty;
		if (player.job == Job.Graduate)
		{
			job = "毕业生";
		} else if (player.job == Job.Director)
		{
			job = "主管";
		}else if (player.job == Job.Manager)
		{
			job = "经理";
		}
		Ranklist(2);
		UseText(transform.Find("RolePanel/Role1/Job").GetComponent<Text>(), "职业:" + job);
		UseText(transform.Find("RolePanel/Role1/Time").GetComponent<Text>(), player.time + "");
		UseText(transform.Find("RolePanel/Role1/Ranklist").GetComponent<Text>(), "财富排名:" + GetNum(playerRank.rank));
		UseText(transform.Find("RolePanel/Role2/Salary").GetComponent<Text>(), "周薪酬:" + GetNum(player.weekIncome));
		UseText(transform.Find("RolePanel/Role2/Cost").GetComponent<Text>(), "周开销:" + GetNum(player.weekPay));
		UseText(transform.Find("RolePanel/Role2/AllGold").GetComponent<Text>(), "总资产:" + GetNum(player.allGold));
		UseText(transform.Find("RolePanel/Role2/CurrentGold").GetComponent<Text>(), "现金:" + GetNum(player.currentGold));
	}
	public void ShowTip(string content)
	{
		UseText (transform.Find ("Dialog/Image/Text").GetComponent<Text> (), content);
		transform.Find ("Dialog").gameObject.SetActive (true);
	}
	/// <summary>
	/// Advances the internal clock by one second. When it reaches targetTime, it schedules the next
	/// target and runs a free refresh. It then shows the remaining time as m:ss, so 125 seconds
	/// shows "2:05".
	/// </summary>
	private void RefreshTime()
	{
		refreshTime++;
		if (refreshTime >= targetTime)
		{
			targetTime += player.cd;
			Refresh (false);
		}
		int second = (int)(targetTime - refreshTime);
		int s = second % 60;
		string ss = second / 60 + ":" + (s < 10 ? "0" + s : s+"");
		UseText(transform.Find("RolePanel/RefreshTime").GetComponent<Text>(), "距离下次行情刷新:" + ss);
	}
	public void UseText(Text text,string content)
	{
		text.text = content;
	}

	/// <summary>
	/// Steps the quantity by 10% of the maximum: cash divided by price when buying, or the holding
	/// from when the panel opened when selling. Adding is capped at that maximum and subtracting
	/// stops at 1. Example: holding 200 and showing 200, one reduce gives 180.
	/// </summary>
	private void ChangeCount(bool add,bool buy)
	{
		//音效
		music.Play ("UI操作按键音");
		string path = buy ? "BuyPanel" : "SellPanel";
		InputField input = transform.Find(path+"/InputField").GetComponent<InputField>();
		double count = double.Parse (input.text);
		double step = 0;
		if (buy) {
			//最大值
			double max = player.currentGold / currentStock.currentPrice;
			step = max * 0.1f;
		}
		else
		{
			step = currentCount * 0.1f;
		}
		count += (add?step:-step);
		if (add)
		{
			int cap = (int)(player.currentGold / currentStock.currentPrice);
			if (!buy)
			{
				cap = (int)currentCount;
			}
			if (count > cap)
			{
				count = cap;
			}
		}
		else
		{
			if (count < 1)
			{
				count = 1;
			}
		}
		int amount = (int)count;
		if (!buy)
		{
			transform.Find(path + "/LoseText").GetComponent<Text>().text =
				GetNum(amount * (currentStock.currentPrice - currentStock.averageCost), true);
		}
		input.text = amount.ToString();
	}

	/// <summary>
	/// A true argument loads the Start scene and a false one quits the application; End/Exit passes
	/// true and End/Restart passes false.
	/// </summary>
	public void ReStart(bool restart)
	{
		music.Play ("UI操作按键音");
		if (restart)
		{
			// Bankruptcy stopped the clock; the new scene needs it running.
			Time.timeScale = 1;
			SceneManager.LoadScene("Start");
		}
		else
		{
			Application.Quit();
		}
	}

	private void MakeMagicBoxConfig()
	{
		string path = "Config/MagicBox";
		TextAsset t = Resources.Load<TextAsset> (path);
		// Records are separated by '*' and the text before the first one is skipped. Fields are
		// separated by '#', and percent signs are stripped, so "20%" is read as 20.
		string[] lines = t.text.Split ('*');
		for (int i = 1; i < lines.Length; i++)
		{
			MagicBox m = new MagicBox();
			string[] fields = lines[i].Split('#');
			m.nickName = fields[0];
			m.winShift = float.Parse(fields[1].Replace("%", string.Empty));
			m.chance = float.Parse(fields[2].Replace("%", string.Empty));
			m.loseShift = float.Parse(fields[3].Replace("%", string.Empty));
			m.hope = float.Parse(fields[5]);
			mbox.Add(m.nickName, m);
		}
	}

	/// <summary>
	/// Builds every stock from the config. A config row whose nickName matches one of the seven
	/// saved slots takes that saved stock instead, with its price, holding and cost. Each slot can
	/// match only one row.
	/// </summary>
	private void MakeStockConfig(bool save)
	{
		string path = "Config/Stock";
		TextAsset t = Resources.Load<TextAsset>(path);
		string[] stockLines = t.text.Split('*');
		Stock loadStock = JsonUtility.FromJson<Stock>(PlayerPrefs.GetString("1"));
		Stock loadStock2 = JsonUtility.FromJson<Stock>(PlayerPrefs.GetString("2"));
		Stock loadStock3 = JsonUtility.FromJson<Stock>(PlayerPrefs.GetString("3"));
		Stock loadStock4 = JsonUtility.FromJson<Stock>(PlayerPrefs.GetString("4"));
		Stock loadStock5 = JsonUtility.FromJson<Stock>(PlayerPrefs.GetString("5"));
		Stock loadStock6 = JsonUtility.FromJson<Stock>(PlayerPrefs.GetString("6"));
		Stock loadStock7 = JsonUtility.FromJson<Stock>(PlayerPrefs.GetString("7"));

		bool getS = true;
		bool getS2 = true;
		bool getS3 = true;
		bool getS4 = true;
		bool getS5 = true;
		bool getS6 = true;
		bool getS7 = true;
		for (int i = 1; i < stockLines.Length; i++)
		{
			string[] stockContent = stockLines[i].Split('#');
			Stock st = new Stock();
			st.id = stockContent[0];
			st.nickName = stockContent[1];
			bool initial = true;
			if (loadStock != null && st.nickName == loadStock.nickName && getS)
			{
				st = loadStock;
				initial = false;
				getS = false;
				Debug.Log("A");
			}
			if (loadStock2 != null && st.nickName == loadStock2.nickName && getS2)
			{
				st = loadStock2;
				initial = false;
				getS2 = false;
				Debug.Log("A");
			}
			if (loadStock3 != null && st.nickName == loadStock3.nickName && getS3)
			{
				st = loadStock3;
				initial = false;
				getS3 = false;
				Debug.Log("A");
			}
			if (loadStock4 != null && st.nickName == loadStock4.nickName && getS4)
			{
				st = loadStock4;
				initial = false;
				getS4 = false;
				Debug.Log("A");
			}
			if (loadStock5 != null && st.nickName == loadStock5.nickName && getS5)
			{
				st = loadStock5;
				initial = false;
				getS5 = false;
				Debug.Log("A");
			}
			if (loadStock6 != null && st.nickName == loadStock6.nickName && getS6)
			{
				st = loadStock6;
				initial = false;
				getS6 = false;
				Debug.Log("A");
			}
			if (loadStock7 != null && st.nickName == loadStock7.nickName && getS7)
			{
				st = loadStock7;
				initial = false;
				getS7 = false;
				Debug.Log("A");
			}
			if (initial)
			{
				st.startPrice = double.Parse(stockContent[2]);
				st.minPrice = double.Parse(stockContent[3]);
				st.maxPrice = double.Parse(stockContent[4]);
				// Config percentages become fractions, so "5%" becomes 0.05; the price moves in
				// Refresh use these fractions directly.
				st.minShift = float.Parse(stockContent[5].Replace("%", string.Empty))/100;
				st.maxShift = float.Parse(stockContent[6].Replace("%", string.Empty))/100;
				st.attribute = stockContent[7] == "上涨";
				st.content = stockContent[8];
				st.minPercent = float.Parse(stockContent[9].Replace("%", string.Empty)) / 100;
				st.maxPercent = float.Parse(stockContent[10].Replace("%", string.Empty)) / 100;
				st.currentPrice = st.startPrice;
			}
			// Rows with duplicate content text keep only the first one, since content is the
			// dictionary key.
			if (!stock.ContainsKey(st.content))
			{
				stock.Add(st.content, st);
			}
		}
	}

	private void MakeNickNameConfig()
	{
		string path = "Config/NickName";
		TextAsset t = Resources.Load<TextAsset>(path);
		// The segment before the first '*' is skipped, like the other configs.
		string[] lines = t.text.Split('*');
		nicklist = new List<string>();
		for (int i = 1; i < lines.Length; i++)
		{
			nicklist.Add(lines[i]);
		}
	}

	/// <summary>
	/// Draws a random nickname and removes it from the list, so no name is handed out twice, and
	/// strips line breaks left from the config.
	/// </summary>
	private string GetNickName()
	{
		int index = UnityEngine.Random.Range(0,nicklist.Count);
		string newName = nicklist[index].Replace("\r\n", string.Empty);
		nicklist.RemoveAt(index);
		return newName;
	}

	/// <summary>
	/// Seeds the board with the player's entry at a placeholder rank of 600000000, then adds rows
	/// of rank#name#gold. Rows with the placeholder name in the check get a random nickname
	/// instead.
	/// </summary>
	public void MakeRanklistConfig(bool save)
	{
		playerRank = new Rank();
		playerRank.nickName = save ? player.nickName : GetNickName();
		playerRank.gold = player.currentGold;
		playerRank.rank = 600000000;
		string path = "Config/Ranklist";
		TextAsset t = Resources.Load<TextAsset>(path);
		string[] lines = t.text.Split('*');
		rank = new List<Rank>();
		rank.Add(playerRank);
		for (int i = 1; i < lines.Length; i++)
		{
			string[] body = lines[i].Split('#');
			Rank rs = new Rank();
			rs.nickName = body[1];
			if (rs.nickName == "刘翔1")
			{
				rs.nickName = GetNickName();
			}
			rs.gold = double.Parse(body[2]);
			rs.rank = double.Parse(body[0]);
			rank.Add(rs);
		}
	}

	/// <summary>
	/// State 1 only shows a "not open yet" tip. State 2 highlights the local-board tab, syncs the
	/// player's gold to total assets and redraws the board sorted by gold, highest first.
	/// </summary>
	private void Ranklist(int state)
	{
		if (state == 1)
		{
			ShowTip("暂未开放");
			return;
		}
		Text rankText = transform.Find("Ranklist/Image/rank").GetComponent<Text>();
		Text nickNameText = transform.Find("Ranklist/Image/nickname").GetComponent<Text>();
		Text goldText = transform.Find("Ranklist/Image/gold").GetComponent<Text>();
		Image localImage = transform.Find("Ranklist/local").GetComponent<Image>();
		Image playerImage = transform.Find("Ranklist/player").GetComponent<Image>();
		rankText.text = string.Empty;
		nickNameText.text = string.Empty;
		goldText.text = string.Empty;
		playerRank.gold = player.allGold;
		List<Rank> board = rank.OrderByDescending(t => t.gold).ToList();

		if (state == 0)
		{

		}else if (state == 1)
		{
			ShowTip("暂未开放");
		}else if (state == 2)
		{
			localImage.sprite = Resources.Load<Sprite>("Config/Icon/世界富豪排行榜蓝");
			playerImage.sprite = Resources.Load<Sprite>("Config/Icon/玩家排行榜灰");
			UpdateRank(rankText, nickNameText, goldText, board);
		}
	}
	/// <summary>
	/// Writes the top ten rows, renumbering them 1 to 10, and moves the highlight to the first row
	/// whose gold is below the player's total. If the player is outside the top ten or matched no
	/// row, an ellipsis is followed by the richer neighbour, the player and the next row.
	/// </summary>
	private void UpdateRank(Text rankText,Text nickNameText,Text goldText,List<Rank> board)
	{
		RectTransform selection = transform.Find("Ranklist/Image/Selection").GetComponent<RectTransform>();
		Vector2 v = new Vector2(200,-117);
		int add = -1;
		bool isAdd = false;
		//播放第一到第十位的数字，播放玩家之前的数据
		for (int i = 0; i < 10; i++)
		{
			Rank rs = board[i];
			rs.rank = (i + 1);
			add++;
			if (player.allGold > rs.gold && !isAdd)
			{
				isAdd = true;
				// Here add equals the row index i, so a match at row 2 puts the highlight at
				// -163-30 = -193.
				v.y = -163 - (add - 1) * 30;
				selection.anchoredPosition = v;
			}
			rankText.text += GetNum(rs.rank,true) + "\n";
			nickNameText.text += rs.nickName + "\n";
			goldText.text += GetNum(rs.gold) + "\n";
		}
		if (playerRank.rank > 10 || !isAdd)
		{
			rankText.text += "……\n";
			nickNameText.text += "……\n";
			goldText.text += "……\n";
			int index = board.IndexOf(playerRank);
			double before = board[index - 1].rank;
			if (playerRank.rank > 11)
			{
					// The player's rank is briefly set to the neighbour's rank so the neighbour's
					// row can be printed; the line below then places the player one rank below
					// that neighbour.
					playerRank.rank = before;
					add++;
					rankText.text += GetNum(playerRank.rank)+ "\n";
					nickNameText.text += board[index - 1].nickName + "\n";
					goldText.text += GetNum(board[index - 1].gold)+ "\n";
			}
			playerRank.rank = before + 1;
			rankText.text += GetNum(playerRank.rank) + "\n";
			nickNameText.text += playerRank.nickName + "\n";
			goldText.text += GetNum(playerRank.gold) + "\n";
			add++;
			if (index < board.Count - 1)
			{
				add++;
				rankText.text += GetNum(before + 2);
				nickNameText.text += board[index + 1].nickName;
				goldText.text += GetNum(board[index + 1].gold);
			}
			// Each added row lowers the highlight by 30. With no top-ten match, add is 9 after the
			// loop, and three more rows make it 12, so y becomes -117-360 = -477.
			v.y -= add * 30;
			selection.anchoredPosition = v;
		}
	}

	private DateTime date;
	private float currentCount;
	public List<Rank> rank;
	private Rank playerRank;
	/// <summary>
	/// Runs from Update when finish is set and draws the board from playerlist instead of the local
	/// ranking.
	/// </summary>
	private void Finish()
	{
		Text rankText = transform.Find("Ranklist/Image/rank").GetComponent<Text>();
		Text nickNameText = transform.Find("Ranklist/Image/nickname").GetComponent<Text>();
		Text goldText = transform.Find("Ranklist/Image/gold").GetComponent<Text>();
		rankText.text = string.Empty;
		nickNameText.text = string.Empty;
		goldText.text = string.Empty;

		UpdateRank(rankText,nickNameText,goldText,playerlist);
	}
}
