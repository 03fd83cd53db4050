/*
 * Holds the rows read from a key:value text file, one dictionary per line in file order. The
 * constructor that takes a list keeps the caller's list itself, not a copy.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MireMex
{
    public class LoadData
    {
        private List<Dictionary<string, string>> data;

        public List<Dictionary<string, string>> Data
        {
            get
            {
                return data;
            }
        }
        public LoadData()
        {
            data = new List<Dictionary<string, string>>();
        }
        public LoadData(List<Dictionary<string, string>> list)
        {
            data = list;
        }
    }
}
