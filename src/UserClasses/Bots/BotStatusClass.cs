using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace ALTEVEX.UserClasses.Bots
{
    class BotStatusClass
    {
        int InnerRoomID = 0;

        /// <summary>
        /// Whatever the bot's drink ID "is currently drinking". 0 by default.
        /// </summary>
        internal int DrinkID = 0;

        /// <summary>
        /// Sometimes the bot MAY STILL BE DRINKING, or give the user any other Type of status item, even after the status HAS BEEN REMOVED. Great caution is recommended when using this thread object. 
        /// </summary>
        internal Thread WaveThread;

        /// <summary>
        /// Sometimes the bot MAY STILL BE DRINKING, or give the user any other Type of status item, even after the status HAS BEEN REMOVED. Great caution is recommended when using this thread object. 
        /// </summary>
        internal Thread DrinkThread;

        Hashtable Statuses = Hashtable.Synchronized(new Hashtable());

        internal int RoomID = 0;

        public BotStatusClass(int InnerRoomID, int RoomID)
        {
            this.InnerRoomID = InnerRoomID;
            this.RoomID = RoomID;
            WaveThread = new Thread(new ThreadStart(ShowWave));
        }
        public override string ToString()
        {
            if (Statuses.Count < 1)
                Statuses = Hashtable.Synchronized(new Hashtable());
            string returnString = "";
            // Iterating over a copy keeps timer and drink threads that change Statuses from
            // breaking the enumeration.
            Hashtable cloned = (Hashtable)Statuses.Clone();
            string tempS;
            foreach (string s in cloned.Keys)
            {
                tempS = cloned[s].ToString();
                // A status with an empty value is written as "type/", otherwise as "type value/".
                if (tempS != "")
                    returnString += s + " " + cloned[s] + "/";
                else
                    returnString += s + "/";
            }
            return returnString;
        }

        /// <summary>
        /// Adds this thing to the thing.
        /// </summary>
        /// <param name="StatusType">Status Type</param>
        /// <param name="Value">Value</param>
        internal void Add(string StatusType, string Value)
        {
            // Any existing value for this type is removed first; it is then set by key, so a value
            // that another thread stored since is replaced.
            Remove(StatusType);
            // Keys are stored lower-cased, so Add("Wave") and Remove("wave") refer to the same
            // entry.
            Statuses[StatusType.ToLower()] = Value;
            ALTEVEX.Managers.RoomManager.GetInstance(RoomID).RefreshUser(this.InnerRoomID);
        }

        /// <summary>
        /// Adds this thing to the thing.
        /// </summary>
        /// <param name="StatusType">Status Type</param>
        /// <param name="Value">Value</param>
        internal void AddNoRefresh(string StatusType, string Value)
        {
            // Only the removal skips the refresh; the room is still refreshed once after the new
            // value is stored.
            RemoveNoRefresh(StatusType);
            Statuses[StatusType.ToLower()] = Value;
            ALTEVEX.Managers.RoomManager.GetInstance(RoomID).RefreshUser(this.InnerRoomID);
        }

        internal void Remove(string StatusType)
        {
            if (Statuses.ContainsKey(StatusType.ToLower()))
            {
                Statuses.Remove(StatusType.ToLower());
                ALTEVEX.Managers.RoomManager.GetInstance(RoomID).RefreshUser(this.InnerRoomID);
            }
        }

        internal void RemoveNoRefresh(string StatusType)
        {
            if (Statuses.ContainsKey(StatusType.ToLower()))
            {
                Statuses.Remove(StatusType.ToLower());
            }
        }

        /// <summary>
        /// The drink and wave threads are aborted so they cannot add statuses back after the clear.
        /// </summary>
        internal void Clear()
        {
            Statuses.Clear();

            try
            {
                DrinkThread.Abort();
            }
            catch { }

            try
            {
                WaveThread.Abort();
            }
            catch { }

            ALTEVEX.Managers.RoomManager.GetInstance(RoomID).RefreshUser(this.InnerRoomID);
        }

        internal delegate void DelegateTimedAdd(string s, int TimeValue);

        /// <summary>
        /// Adds a temporary status to the user, culling it automaticalla when the time set expires.
        /// </summary>
        /// <param name="StatusType">Status type</param>
        /// <param name="Value">Value of item.</param>
        /// <param name="TimeValue">Time in milliseconds of this item's existance.</param>
        internal void AddTimed(string StatusType, string Value, int TimeValue)
        {
            AddNoRefresh(StatusType, Value);

            DelegateTimedAdd d = new DelegateTimedAdd(TimedAddThreaded);
            // Expiry runs on a thread-pool thread. If the same type is added again before the time
            // runs out, the newer entry is still removed at the earlier expiry.
            d.BeginInvoke(StatusType, TimeValue, null, null);
        }

        /// <summary>
        /// Adds a temporary status to the user, culling it automaticalla when the time set expires. The status update packet IS sent to all in the room. When removed, the status removal packet is sent to.
        /// </summary>
        /// <param name="StatusType">Status type</param>
        /// <param name="Value">Value of item.</param>
        /// <param name="TimeValue">Time in milliseconds of this item's existance.</param>
        internal void AddTimedRefresh(string StatusType, string Value, int TimeValue)
        {
            Add(StatusType, Value);

            DelegateTimedAdd d = new DelegateTimedAdd(TimedAddThreadedRefresh);
            d.BeginInvoke(StatusType, TimeValue, null, null);
        }

        internal void TimedAddThreaded(string s, int TimeValue)
        {
            Thread.Sleep(TimeValue);
            RemoveNoRefresh(s);
        }

        internal void TimedAddThreadedRefresh(string s, int TimeValue)
        {
            Thread.Sleep(TimeValue);
            Remove(s);
        }

        internal delegate void DelegateDrink(int ID);

        /// <summary>
        /// Makes the user drink from a drink item.
        /// </summary>
        /// <param name="ID">ID of item to drink.</param>
        internal void Drink(int ID)
        {
            DrinkID = ID;

            try
            {
                // On the first call DrinkThread is null, so the catch also absorbs that exception.
                DrinkThread.Abort();
            }
            catch { }

            // A new thread is started every time, so calling Drink again restarts the sip cycle
            // with the new ID.
            DrinkThread = new Thread(new ThreadStart(DrinkRounds));
            DrinkThread.Start();

        }

        void DrinkRounds()
        {
            // Each pass shows carrying, then sipping, then carrying again; the room is refreshed
            // only by the Add calls, so the status briefly removed between them is never sent on
            // its own.
            for (int i = 0; i < Settings.TIMES_TO_DRINK; i++)
            {
                Add("carryd", DrinkID.ToString());
                Thread.Sleep(Settings.DELAY_BETWEEN_DRINK_SIPS);
                RemoveNoRefresh("carryd");
                Add("drink", DrinkID.ToString());
                Thread.Sleep(Settings.TIME_TAKEN_FOR_ONE_SIP);
                RemoveNoRefresh("drink");
                Add("carryd", DrinkID.ToString());
            }
            // After the last sip, the carried drink is removed with a refresh so the room stops
            // showing it.
            Remove("carryd");
            // DrinkID is reset only when the loop ends normally; if the thread is aborted, it
            // keeps the last ID.
            DrinkID = 0;
        }

        internal delegate void DelegateTimedAddReplaceWith(string s, string Status2, string Value2, int TimeValue);

        /// <summary>
        /// Adds a temporary status to the user, culling it automaticalla when the time set expires.
        /// </summary>
        /// <param name="StatusType">Status type</param>
        /// <param name="Value">Value of item.</param>
        /// <param name="Value2">Value of item.</param>
        /// <param name="TimeValue">Time in milliseconds of this item's existance.</param>
        internal void AddTimedReplaceWith(string StatusType, string Value, string Status2, string Value2, int TimeValue)
        {
            Add(StatusType, Value);

            DelegateTimedAddReplaceWith d = new DelegateTimedAddReplaceWith(TimedAddThreadedReplace);
            // After TimeValue milliseconds, the first status is dropped without a refresh and
            // Status2 is added with one, so the room sees a single swap.
            d.BeginInvoke(StatusType, Status2, Value2, TimeValue, null, null);
        }

        internal void TimedAddThreadedReplace(string s, string Status2, string Value2, int TimeValue)
        {
            Thread.Sleep(TimeValue);
            RemoveNoRefresh(s);
            Add(Status2, Value2);
        }

        /// <summary>
        /// Checks to see if the Habbo is containing the parsed StatusType.
        /// </summary>
        /// <param name="StatusType">Status type. E.G. "carryd" or "sleep"</param>
        /// <returns>Returns true or false on wheter the Habbo has the status StatusType or not.</returns>
        internal bool Contains(string StatusType)
        {
            // The lookup is lower-cased, as Add stored it.
            if (Statuses.Contains(StatusType.ToLower()))
                return true;
            return false;
        }



        /// <summary>
        /// Waves at room with status wave
        /// </summary>
        internal void Wave()
        {
            // The thread built in the constructor has never been started, so the first wave aborts
            // an unstarted thread before replacing it.
            WaveThread.Abort();
            WaveThread = new Thread(new ThreadStart(ShowWave));
            WaveThread.Start();
        }

        void ShowWave()
        {
            // A wave that is already present is kept as is, so no second refresh is sent for it.
            if (!Statuses.ContainsKey("wave"))
            {
                Statuses["wave"] = "";
                ALTEVEX.Managers.RoomManager.GetInstance(RoomID).RefreshUser(this.InnerRoomID);
            }

            // The wave lasts one second; Remove then refreshes the room.
            Thread.Sleep(1000);
            Remove("wave");
        }
    }   
}
