// A plain stand-in for the Bmob cloud and its Unity SDK, which cannot be had here: only the members
// that HelloBmob calls. Tables are kept in memory for the run; a table starts from the rows in
// Bmob/<table>.txt beside the program (a header line of field names, then a row a line, split on '#').
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using cn.bmob.exception;
using cn.bmob.io;
using cn.bmob.response;

namespace cn.bmob.io {
    public abstract class BmobTable {
        public string objectId;

        public abstract void readFields(BmobInput input);

        public abstract void write(BmobOutput output);
    }

    public class BmobInput {
        internal Dictionary<string, object> row;

        public string getString(string name) => Convert.ToString(row[name]);

        public double getDouble(string name) => Convert.ToDouble(row[name]);
    }

    public class BmobOutput {
        internal readonly Dictionary<string, object> row = new Dictionary<string, object>();

        public void Put(string name, object value) => row[name] = value;
    }

    public class BmobQuery {
        internal string descending;

        public BmobQuery OrderByDescending(string column) {
            descending = column;
            return this;
        }
    }
}

namespace cn.bmob.response {
    public class CreateCallbackData {
        public string objectId;
    }

    public class QueryCallbackData<T> {
        public List<T> results;
    }
}

namespace cn.bmob.exception {
    public class BmobException : Exception { }
}

namespace cn.bmob.api {
    public class BmobUnity : MonoBehaviour {
        static readonly Dictionary<string, List<Dictionary<string, object>>> tables = new Dictionary<string, List<Dictionary<string, object>>>();

        static List<Dictionary<string, object>> Table(string name) {
            if (!tables.TryGetValue(name, out var rows)) {
                rows = new List<Dictionary<string, object>>();
                string file = Path.Combine(AppContext.BaseDirectory, "Bmob", name + ".txt");
                if (File.Exists(file)) {
                    string[] lines = File.ReadAllLines(file);
                    string[] fields = lines[0].Split('#');
                    foreach (string line in lines.Skip(1)) {
                        rows.Add(fields.Zip(line.Split('#'), (f, v) => (f, v: double.TryParse(v, out double d) ? (object)d : v))
                            .ToDictionary(p => p.f, p => p.v));
                        rows.Last()["objectId"] = NewId();
                    }
                }
                tables[name] = rows;
            }
            return rows;
        }

        static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 10);

        public void Create(string tableName, BmobTable data, Action<CreateCallbackData, BmobException> callback) {
            var output = new BmobOutput();
            data.write(output);
            output.row["objectId"] = NewId();
            Table(tableName).Add(output.row);
            callback(new CreateCallbackData { objectId = (string)output.row["objectId"] }, null);
        }

        public void Find<T>(string tableName, BmobQuery query, Action<QueryCallbackData<T>, BmobException> callback) where T : BmobTable, new() {
            IEnumerable<Dictionary<string, object>> rows = Table(tableName);
            if (query.descending != null) rows = rows.OrderByDescending(r => (IComparable)r[query.descending]);
            var results = rows.Select(r => {
                var t = new T { objectId = (string)r["objectId"] };
                t.readFields(new BmobInput { row = r });
                return t;
            }).ToList();
            callback(new QueryCallbackData<T> { results = results }, null);
        }
    }
}
