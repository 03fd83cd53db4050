/*
 * Reads and writes a line-based text format in which each line is comma-separated key:value pairs,
 * such as a:1,b:2, mapped to one dictionary per line. WriteData produces lines that LoadText can
 * read back.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MireMex
{
    public class TextBasic
    {

        public static LoadData LoadText(string fileName)
        {
            List<Dictionary<string, string>> texts = new List<Dictionary<string, string>>();
            string[] lines;
            try
            {
                lines = File.ReadAllLines(fileName);
            }
            catch (FileNotFoundException)
            {
                // The message is printed and the same exception is rethrown, so callers still see
                // the missing file.
                Console.WriteLine("file not found");
                throw;
            }

            foreach (string str in lines)
            {
                texts.Add(LoadDictionary(str));
            }
            return new LoadData(texts);
        }

        public static void WriteData(string fileName,
            List<Dictionary<string,string>> writeDataList)
        {
            string writedata = "";
            string[] lines=new string[writeDataList.Count];
            int lineIndex = 0;
            int pairCount;
            int pairNumber;

            foreach (var wlist in writeDataList)
            {
                pairCount = wlist.Count;
                pairNumber = 1;
                writedata="";
                foreach (var item in wlist)
                {
                    // A comma follows every pair but the last, so {a:1, b:2} becomes a:1,b:2.
                    if (pairNumber < pairCount)
                    {
                        writedata += item.Key + ":" + item.Value + ",";
                    }
                    else
                    {
                        writedata += item.Key + ":" + item.Value;
                    }
                    pairNumber++;
                }
                lines[lineIndex] = writedata;
                lineIndex++;
            }
            try
            {
                // An IOException is passed on, so the caller knows the file was not written.
                File.WriteAllLines(fileName, lines);
            }
            catch (IOException)
            {
                throw;
            }
        }

        static private Dictionary<string,string> LoadDictionary(string str)
        {
            Dictionary<string, string> text = new Dictionary<string, string>();
            string[] data = str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            string[] word;
            foreach (string dt in data)
            {
                // The text after the first colon becomes the value, so k:1:2 stores 1:2. An empty
                // line is an empty dictionary. A piece with no colon throws
                // IndexOutOfRangeException, and a repeated key throws from Add.
                word = dt.Split(new char[]{':'}, 2);
                text.Add(word[0] , word[1]);
            }
            return text;
        }

    }
}
