using System.Collections.Generic;
using UnityEngine;
using cn.bmob.api;
using cn.bmob.io;

/// <summary>
/// The online player ranking, kept in the Bmob cloud through the BmobUnity component beside it.
/// </summary>
public class HelloBmob : MonoBehaviour {

    const string TABLE = "PlayerRank";

    /// <summary>
    /// Uploads the player's entry, reads the board back richest first and hands it to ViewStock,
    /// which shows it on its next frame. The player's own row is r itself, so ViewStock finds it.
    /// </summary>
    public void UpdateRank(Rank r) {
        var bmob = GetComponent<BmobUnity>();
        bmob.Create(TABLE, new PlayerRank { nickName = r.nickName, gold = r.gold }, (created, exception) => {
            if (exception != null) {
                Debug.Log(exception.Message);
                return;
            }
            var query = new BmobQuery();
            query.OrderByDescending("gold");
            bmob.Find<PlayerRank>(TABLE, query, (board, ex) => {
                if (ex != null) {
                    Debug.Log(ex.Message);
                    return;
                }
                var vs = transform.Find("Stock").GetComponent<ViewStock>();
                var list = new List<Rank>();
                for (int i = 0; i < board.results.Count; i++) {
                    var row = board.results[i];
                    var rank = row.objectId == created.objectId ? r : new Rank { nickName = row.nickName, gold = row.gold };
                    rank.rank = i + 1;
                    list.Add(rank);
                }
                vs.playerlist = list;
                vs.finish = true;
            });
        });
    }
}

public class PlayerRank : BmobTable {
    public string nickName;
    public double gold;

    public override void readFields(BmobInput input) {
        nickName = input.getString("nickName");
        gold = input.getDouble("gold");
    }

    public override void write(BmobOutput output) {
        output.Put("nickName", nickName);
        output.Put("gold", gold);
    }
}
