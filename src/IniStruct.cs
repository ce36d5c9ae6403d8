/*
 * Holds one ini section as key/value pairs kept in a SortedList, with comments in a separate list
 * kept in sorted key order. Lookups by key or position return an empty string instead of throwing,
 * and setters only change entries that Add already created.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace QueueCallerClient
{
    class IniStruct : IEnumerable
    {
        private List<string> _commentList;
        private SortedList<string, string> _keyValuePairs;
        /// <summary>
        /// initial class
        /// </summary>
        public IniStruct()
        {
            _keyValuePairs = new SortedList<string, string>();
            _commentList = new List<string>();
        }

        /// <summary>
        /// Finds the key's position in the sorted key list and returns the comment stored at that
        /// same position in the comment list.
        /// </summary>
        public string GetComment(string key)
        {
            if (_keyValuePairs.ContainsKey(key))
            {
                int index = _keyValuePairs.IndexOfKey(key);
                return _commentList[index];
            }
            return "";
        }

        public string this[int index]
        {
            // Positions count in sorted key order; an index at or past Count yields an empty
            // string.
            get { return _keyValuePairs.Count > index ? _keyValuePairs.Values[index] : ""; }
            set
            {
                if (_keyValuePairs.Count > index)
                    _keyValuePairs[_keyValuePairs.Keys[index]] = value;
            }
        }

        public string this[string key]
        {
            get { return _keyValuePairs.ContainsKey(key) ? _keyValuePairs[key] : ""; }
            set
            {
                // An unknown key is ignored, so new keys can only come in through Add.
                if (_keyValuePairs.ContainsKey(key))
                    _keyValuePairs[key] = value;
            }
        }

        public string Section { get; set; }

        /// <summary>
        /// add keyname and it's value
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(string key, string value, string comment)
        {
            // A duplicate key makes SortedList.Add throw before the comment is inserted, so the
            // two lists keep the same length.
            _keyValuePairs.Add(key, value);
            _commentList.Insert(_keyValuePairs.IndexOfKey(key), comment);
        }

        /// <summary>
        /// overwrite the to string
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return string.Format("{0}", Section);
        }

        public bool ContainKey(string key)
        {
            return _keyValuePairs.ContainsKey(key);
        }

        public IEnumerator GetEnumerator()
        {
            // Yields KeyValuePair<string, string> items in sorted key order.
            return _keyValuePairs.GetEnumerator();
        }
    }
}
