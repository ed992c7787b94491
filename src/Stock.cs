/*
 * Declares the serializable data types for stocks, the player, jobs and magic boxes. These hold
 * values and Unity references, with no behaviour. Player carries starting defaults for its money,
 * income, pay and nickname.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class Stock {
    public string id;
    public string nickName;
    public double startPrice;
    public double minPrice;
    public double maxPrice;
    public float minShift;
    public float maxShift;
    public bool attribute;
    public string content;
    public float minPercent;
    public float maxPercent;
    public double currentPrice;
    public float rose;
    /// <summary>
    /// Scene references kept alongside the data so each stock can reach its UI row.
    /// </summary>
    public Image roseImage;
    public float rosePrice;
    public float count;
    public double averageCost;
    public Transform node;

    public Stock() {
    }
}

[Serializable]
public class Player {
    /// <summary>
    /// Starting values for a new Player; currentGold starts at twice allGold.
    /// </summary>
    public string nickName = "学生";
    public double weekIncome = 4000;
    public double weekPay = 2000;
    public double allGold = 66666;
    public double currentGold = 133333;
    public Job job;
    public string time;
    public int localRanklist;
    public int playerRanklist;
    public string da = "9997";
    public string address;
    public float cd;
    public float refreshCost;
}

/// <summary>
/// StartGame maps Role1, Role2 and Role3 to these three values in declaration order.
/// </summary>
public enum Job {
    Graduate,
    Director,
    Manager
}

[Serializable]
public class MagicBox {
    public string nickName;
    public float chance;
    public float winShift;
    public float loseShift;
    public float hope;

}
