// Replacement of the maker's in-house library DataAdapter (DataList: a page of rows plus the total count).
using System;
using System.Collections.Generic;

namespace DataAdapter
{
    /// <summary>分页结果：count 为符合条件的总数</summary>
    [Serializable]
    public class DataList
    {
        public int count;
    }

    /// <summary>分页结果：data.rows 为当前页数据，count 为总数</summary>
    [Serializable]
    public class DataList<T> : DataList
    {
        public DataListData<T> data = new DataListData<T>();
    }

    [Serializable]
    public class DataListData<T>
    {
        public List<T> rows = new List<T>();
    }
}
