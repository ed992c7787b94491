/*
 * Plain data for one ranking entry: a nickname, a gold amount and a rank.
 */
using UnityEngine;

public class Rank {
    public string nickName;
    public double gold;
    public double rank;
}
