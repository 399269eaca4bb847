/*
 * Holds one player's stored progress (cash, multiplier, unlock flags, per-car unlock and upgrade
 * levels, championship progress) and reconciles two copies of it. Merge never lowers a value:
 * numbers take the maximum, and dictionaries take the union of keys with the higher value per key.
 * IsChanged works as a dirty flag. The full constructor and NewChanges set it, and AcceptChanges
 * clears it.
 */
using LANTAVAN.DataStore.Core;
using LANTAVAN.DataStore.Core.Local;
using System.Collections.Generic;
using System;
using UnityEngine;

namespace LANTAVAN.DataStore.Core.Local
{
	[Serializable]
    public class LocalUser : IUser
    {
        
    	[SerializeField]
        private string _username;
        public int CareerCash;
        public float WinningsMultiplier;
        public int AllTheThings;
        public int UnlockQuickRace;
        public int UnlockCars;
        public Dictionary<string, int> CarUnlocks;
        public Dictionary<string, int> CarUpgrades;
        public Dictionary<int, List<int>> ChampionshipProgress;
        public Dictionary<string, int> ChampionshipUnlocks;
        public LocalUser()
        {

        }
        //Custom copy constructor
        public LocalUser(LocalUser newUser)
        {
            // The dictionaries are assigned by reference, so this copy and newUser share them, and
            // a change made through one shows in the other. IsChanged is not copied and stays
            // false.
            this.Username = newUser.Username;
            this.CareerCash = newUser.CareerCash;
            this.WinningsMultiplier = newUser.WinningsMultiplier;
            this.UnlockCars = newUser.UnlockCars;
            this.UnlockQuickRace = newUser.UnlockQuickRace;
            this.AllTheThings = newUser.AllTheThings;
            this.CarUnlocks = newUser.CarUnlocks;
            this.CarUpgrades = newUser.CarUpgrades;
            this.ChampionshipProgress = newUser.ChampionshipProgress;
            this.ChampionshipUnlocks = newUser.ChampionshipUnlocks;
        }
        public LocalUser(string username, int careerCash, float winningsMultiplier, int unlockCars, Dictionary<string, int> carUnlocks, Dictionary<string, int> carUpgrades, int unlockQuickrace, int allTheThings, Dictionary<int, List<int>> championshipProgress, Dictionary<string,int> championshipUnlocks)
        {
            this.Username = username;
            this.CareerCash = careerCash;
            this.WinningsMultiplier = winningsMultiplier;
            this.AllTheThings = allTheThings;
            this.UnlockCars = unlockCars;
            this.UnlockQuickRace = unlockQuickrace;
            this.CarUnlocks = carUnlocks;
            this.CarUpgrades = carUpgrades;
            this.ChampionshipProgress = championshipProgress;
            this.ChampionshipUnlocks = championshipUnlocks;
            // Only this constructor marks a new instance as changed. The parameterless and copy
            // constructors leave IsChanged false.
            IsChanged = true;
        }

        public string Username
        {
            get
            {
                return _username;
            }
            set
            {
                _username = value;
            }
        }

        public bool IsChanged { get; private set; }

        public void AcceptChanges() { IsChanged = false; }
        public void NewChanges() { IsChanged = true; }
        /// <summary>
        /// All four dictionaries on both users must be non-null, or Count, enumeration or
        /// ContainsKey throws. Merge leaves IsChanged as it was.
        /// </summary>
        public void Merge(LocalUser altUser)
        {
			
            CareerCash = Mathf.Max(CareerCash, altUser.CareerCash);
            AllTheThings = Mathf.Max(AllTheThings, altUser.AllTheThings);
            WinningsMultiplier = Mathf.Max(WinningsMultiplier, altUser.WinningsMultiplier);
            UnlockCars = Mathf.Max(UnlockCars, altUser.UnlockCars);
            UnlockQuickRace = Mathf.Max(UnlockQuickRace, altUser.UnlockQuickRace);
            
            // The dictionary with more championship keys becomes the base. On a tie the alt user's
            // dictionary is chosen, because the test is strictly greater.
            bool currentGreaterThanAlt = ChampionshipProgress.Count > altUser.ChampionshipProgress.Count;
            
			Dictionary<int, List<int>> largerProgress = currentGreaterThanAlt ? ChampionshipProgress : altUser.ChampionshipProgress;
           
            
			Dictionary<int, List<int>> smallerProgress = currentGreaterThanAlt ? altUser.ChampionshipProgress : ChampionshipProgress;
           
		   // The loop runs over a copy of the entries so that assigning into largerProgress does
		   // not change the collection being enumerated. For each key the longer list wins, and a
		   // tie keeps the larger dictionary's list. Keys found only in smallerProgress are not
		   // added. Example: this {1:[a,b]} and alt {1:[a],2:[c]}. Alt is larger, and key 1 takes
		   // this user's two-item list, giving {1:[a,b],2:[c]}.
		   foreach(KeyValuePair<int, List<int>> kvp in new List<KeyValuePair<int, List<int>>>(largerProgress))
            {
                List<int> correspondingValues;
                bool wasPresent = smallerProgress.TryGetValue(kvp.Key, out correspondingValues);
                if (wasPresent && correspondingValues.Count > kvp.Value.Count)
                {
                    largerProgress[kvp.Key] = correspondingValues;
                }
            }//for ease of carring on, set champ progress BIG to SMALL merge'ed
            // This can be altUser's own dictionary object, which both users then share.
            ChampionshipProgress = largerProgress;
			
            // This takes the union by key and keeps the higher value. For example, this {"x":1}
            // and alt {"x":3,"y":2} give {"x":3,"y":2}. Entries found only in this user are kept.
            // CarUpgrades and ChampionshipUnlocks below follow the same rule.
            foreach (KeyValuePair<string, int> kvp in altUser.CarUnlocks)
            {
                if (!CarUnlocks.ContainsKey(kvp.Key))
                {
                    CarUnlocks.Add(kvp.Key, kvp.Value);
                }
                else if (CarUnlocks[kvp.Key] < kvp.Value)
                {
                    CarUnlocks[kvp.Key] = kvp.Value;
                }
            }
            foreach (KeyValuePair<string, int> kvp in altUser.CarUpgrades)
            {
                    if (!CarUpgrades.ContainsKey(kvp.Key))
                    {
                        CarUpgrades.Add(kvp.Key, kvp.Value);        
                    }
                    else if (CarUpgrades[kvp.Key] < kvp.Value)
                    {
                        CarUpgrades[kvp.Key] = kvp.Value;
                    }
            }

            foreach (KeyValuePair<string, int> kvp in altUser.ChampionshipUnlocks)
            {
                if (!ChampionshipUnlocks.ContainsKey(kvp.Key))
                {
                    ChampionshipUnlocks.Add(kvp.Key, kvp.Value);
                }
                else if (ChampionshipUnlocks[kvp.Key] < kvp.Value)
                {
                    ChampionshipUnlocks[kvp.Key] = kvp.Value;
                }
            }
        }
    }
}
