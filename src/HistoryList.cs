/*
 * Keeps a history of History entries in the application's isolated storage settings under the key
 * "history", newest first, capped at ten on saves that find the key present. Each method reads or
 * writes the settings entry directly, and the static historyarray caches the list last loaded or
 * saved. ClearHistory deletes the key and empties the cache, so the next save takes the first-save
 * branch.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace BandWidth
{
    public static class HistoryList
    {
       /// <summary>
       /// After a load or first save, this is the same list object stored in the settings.
       /// </summary>
       static List<History> historyarray = new List<History>();
	   static IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;
        public static List<History> GetHistory()
        {
            if (Exists())
            {
                // Loading also refreshes the shared cache as a side effect.
                historyarray = (List < History >)userSettings["history"];
                return historyarray;
            }
            else
            {
                return new List<History>();
            }

        }

        public static void SavetoIsolated(History tosave, string key)
        {
            if (Exists())
            {
                try
                {
                    
                    historyarray = (List < History >) userSettings["history"];
                    // Index 0 holds the newest entry, so trimming from the end drops the oldest.
                    historyarray.Insert(0, tosave);
                    userSettings["history"] = historyarray;

                }
                catch (Exception)
                {
                }

              

                // The list is trimmed to ten before it is saved.
                if (Count() > 10)
                {
                    try
                    {
                        // Example: ten stored entries plus one new one give eleven, and one
                        // removal from the end leaves the ten newest.
                        while (historyarray.Count > 10)
                        {
                            historyarray.RemoveAt(historyarray.Count - 1);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Persists the settings, including the trimmed list.
                userSettings.Save();
            }
            else
            {
                try
                {
                    historyarray.Insert(0, tosave);

                    if (Exists())
                    {
                        userSettings["history"] = historyarray;
                    }
                    else
                    {
                        // On a first save the key is created with the cached list as its value.
                        userSettings.Add("history", historyarray);
                    }
                    userSettings.Save();
                }
                catch (Exception)
                {
                }
            }
        }
        public static bool Exists()
        {
            if (userSettings.Contains("history"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public static int Count()
        {
            // Reads the key without checking it exists, so callers test Exists first.
            List<History> history = (List<History>)userSettings["history"];
            return history.Count;
        }
        public static void PrintHistory()
        {
            if (Exists())
            {
                List<History> history = (List<History>)userSettings["history"];
                foreach (History item in history)
                {
                }
            }
        }
        public static void ClearHistory()
        {
            
            userSettings.Remove("history");
            userSettings.Save();
            // Emptying the cache keeps old entries out of the next first save.
            historyarray.Clear();
            
        }
    }
}
