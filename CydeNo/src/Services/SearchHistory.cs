using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Threading;

namespace CydeNo.Services
{
    /// <summary>
    /// This class holds a list of strings of recently searched terms
    /// </summary>
    public class SearchHistory
    {
        private readonly List<string> historyList;
        private const int HistoryCapacity = 20;
        const string SearchHistoryFile = "SearchHistory.json";

        public SearchHistory()
        {
          historyList = GetHistoryList();  
        }

        /// <summary>
        /// Prepares the entered string to be used as a regex pattern and matches it
        /// at a word start, ignoring case
        /// </summary>
        /// <param name="lookFor">String which is to be checked for a match</param>
        /// <param name="searchString">String to look for</param>
        /// <returns>Returns the Match of the pattern</returns>
        public static Match GetMatchResult(string lookFor, string searchString)
        {
            searchString = SanitizeSearchTerm(searchString);

            // (?i) makes the match ignore case and (?s) lets "." match newlines. \b anchors the
            // match at the start of a word in lookFor.
            const string regX = @"\b(?i)(?s)(" + "{0}" + ")";
            string search = String.Format(regX, searchString);
            // RegexOptions.Compiled compiles a new pattern for each query and entry, so filtering
            // a long list repeats that cost.
            return Regex.Match(lookFor, search, RegexOptions.Compiled);
        }

        /// <summary>
        /// adds a string to search history
        /// </summary>
        /// <param name="toAdd">string to add</param>
        public void AddStringToHistory(string toAdd)
        {
            // IsNullOrWhiteSpace already covers the empty case, so blank input is ignored and not
            // stored.
            if (string.IsNullOrEmpty(toAdd) || string.IsNullOrWhiteSpace(toAdd))
                return;

            toAdd = toAdd.Trim();
            for (int i = 0; i < historyList.Count; i++)
            {
                // Removes every entry that differs only in case, so the new term replaces them
                // all. i-- re-checks the index that shifted down after a removal.
                if (String.Equals(toAdd.ToLower(), historyList[i].ToLower()))
                {
                    historyList.RemoveAt(i--);
                }
            }

            // The oldest entry is dropped so the list holds at most HistoryCapacity (20) entries
            // once the new term is inserted.
            if (historyList.Count == HistoryCapacity)
                historyList.RemoveAt(historyList.Count - 1);
            historyList.Insert(0, toAdd.Trim());
            SaveHistoryList();
        }

        /// <summary>
        /// Filters the entries in the list by a filter string
        /// </summary>
        /// <param name="query">String that the history is to filter by</param>
        public string[] FilterHistoryByString(string query)
        {
            return !string.IsNullOrEmpty(query) ? historyList.Where(t => GetMatchResult(t, query).Success).ToArray() : historyList.ToArray();
        }

        /// <summary>
        /// Returns the current number of entries in the SearchHistory
        /// </summary>
        public int GetSearchHistoryLength()
        {
            return historyList.Count;
        }

        /// <summary>
        /// Clears SearchHistory
        /// </summary>
        public void ClearSearchHistory()
        {
            historyList.Clear();
            SaveHistoryList();
        }


        private static string SanitizeSearchTerm(string term)
        {
            // \W* matches empty strings too, so this removes every non-word character. For
            // example, "a-b c" becomes "abc", which is then joined into a\W*b\W*c and matches "a
            // b-c".
            term = Regex.Replace(term, @"\W*", string.Empty);
            // Only word characters remain, so none of them is a regex metacharacter that would
            // need escaping. An empty term yields an empty pattern, which matches every string.
            return string.Join(@"\W*", term.ToCharArray());
        }

        /// <summary>
        /// Trys to load the history from storage, returning the loaded list or
        /// a new list
        /// </summary>
        private List<string> GetHistoryList()
        {
            // Called only from the constructor, where historyList is still null, so the file is
            // read once.
            if (historyList == null)
            {
                string jsonString;
                using (var fileStorage = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = fileStorage.OpenFile(SearchHistoryFile, FileMode.OpenOrCreate))
                using (var reader = new StreamReader(stream))
                    jsonString = reader.ReadToEnd();

                if (!String.IsNullOrEmpty(jsonString))
                {
                    try
                    {
                        var tempDictionary = new DataContractJsonSerializer(typeof(string[]));

                        return new List<string>(
                            (string[])
                            tempDictionary.ReadObject(new MemoryStream(Encoding.UTF8.GetBytes(jsonString))));
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            return new List<string>();
        }


        /// <summary>
        /// Tombstones the history
        /// </summary>
        private void SaveHistoryList()
        {
            var dictionaryJsonStream = new MemoryStream();
            try
            {
                var dictionaryJsonSerializer = new DataContractJsonSerializer(typeof(List<string>));
                dictionaryJsonSerializer.WriteObject(dictionaryJsonStream, historyList);
                using (var fileStorage = IsolatedStorageFile.GetUserStoreForApplication())
                using (var stream = fileStorage.CreateFile(SearchHistoryFile))
                using (var writer = new StreamWriter(stream))
                {
                    // Only the first Length bytes of the buffer are valid JSON. Failures to save
                    // are swallowed, so the in-memory list and the file can diverge.
                    writer.Write(Encoding.UTF8.GetString(dictionaryJsonStream.GetBuffer(), 0,
                                                                         (int) dictionaryJsonStream.Length));
                    writer.Close();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                dictionaryJsonStream.Close();
            }
        }
    }
}
