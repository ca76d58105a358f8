/*
 * Keeps integer counters keyed by string in a list that is written out as the per-save JSON. Each
 * lookup scans the list in a straight line.
 */
using System.Collections.Generic;

namespace TelteLor;

public sealed class ModSave
{
    public List<Data> dataList = new List<Data>();

    /// <summary>
    /// Adds point to the key's counter, creating the counter at 0 if it is missing, and never lets
    /// it drop below 0. For example, 3 plus -5 stores 0.
    /// </summary>
    public void ApplyChange(string key, int point)
    {
        var data = GetData(key); 
        data.point+=point;
        if (data.point < 0)
        {
            data.point=0;
        }
    }

    Data GetData(string key)
    {
        foreach (var item in dataList)
        {
            if (item.key == key)
            {
                return item;
            }
        }

        var newData = new Data(key);

        dataList.Add(newData);

        return newData;
    }

  

    /// <summary>
    /// Unlike GetData, this does not add an entry: an unknown key simply reads as 0.
    /// </summary>
    public int GetValue(string key)
    {
        foreach (var item in dataList)
        {
            if (item.key == key)
            {
                return item.point;
            }
        }
        return 0;
    }

    public void SetValue(string key,int val)
    {
        GetData(key).point = val;
    }

    public sealed class Data
    {
        public string key { get; set; }
        public int point { get; set; }
        public Data(string key)
        {
            this.key = key;
        }
    }
}
