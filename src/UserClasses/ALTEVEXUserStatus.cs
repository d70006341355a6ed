/*
 * Keeps a user's status entries in a table keyed by lowercased status name, renders them as a
 * slash-separated string, and asks the user's manager instance to refresh after changes. Add and
 * Remove refresh only conditionally: while the user is walking, only an "mv" change triggers a
 * refresh. The timed methods store a status, then remove it or swap it for another after a delay,
 * using an asynchronous delegate call. Drinking and waving run on their own threads, which Clear
 * and restarts abort. The table is synchronized, and ToString enumerates a clone of it.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Threading;

namespace ALTEVEX.UserClasses
{
    class ALTEVEXUserStatus
    {

        /// <summary>
        /// Used on every change to look up the user's manager instance, room and position.
        /// </summary>
        int HabboID = 0;
        internal int DrinkID = 0;
       
        /// <summary>
        /// Created but not started, so the first Wave call has a non-null thread to abort;
        /// DrinkThread stays null until the first Drink.
        /// </summary>
        internal Thread WaveThread;
        internal Thread DrinkThread;
        /// <summary>
        /// Values are strings; an empty value marks a status that has no parameter.
        /// </summary>
        Hashtable Statuses = Hashtable.Synchronized(new Hashtable());

        public ALTEVEXUserStatus(int HabboID)
        {
            this.HabboID = HabboID;



            this.WaveThread = new Thread(ShowWave);
        }

        public override string ToString()
        {
        // An empty table is swapped for a new synchronized one, which also yields an empty result.
        if (Statuses.Count<1) Statuses = Hashtable.Synchronized(new Hashtable()); 	
            string Result = "";
            // Enumerating a clone keeps other threads' Add and Remove calls from disturbing the
            // loop below.
            Hashtable Copy =(Hashtable)Statuses.Clone();
            List<string> Keys =new List<string>(); 

              foreach (string s in Copy.Keys)
              {Keys.Add(s);}                  

            //Get all Values - Aquire all statuses.

            for (int i = 0; i < Keys.Count; i++)
            {
                            
                // For example, "mv" mapped to "3,4,0" and "sit" mapped to "" give "mv 3,4,0/sit/",
                // in the table's enumeration order.
                if (Copy[Keys[i]].ToString() != "")
                {
                    Result = Result + Keys[i] + " " + Copy[Keys[i]] + "/";
                }
                else
                    Result = Result + Keys[i] + "/";

            }            
            return Result;
        }

        /// <summary>
        /// Any earlier entry of the same type is removed first, which may refresh on its own.
        /// </summary>
        internal void Add(string StatusType, string Value)
        {

            //Remove in case its duplicated.

            Remove(StatusType); 

            //Check if its a sit status.

            if (StatusType.ToLower() == "sit")
            {
            int InnerID = ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._InnerRoomID;

            int x = ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._MyRoom.GetInstanceUserValues(InnerID).X;
            int y = ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._MyRoom.GetInstanceUserValues(InnerID).Y;

            // A sit request on a tile that is not a seat returns without storing anything or
            // refreshing.
            if (!ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._MyRoom._FurnitureManager.IsSeat(x, y))
            return;

            // The sitting user's head and body both turn to the rotation stored for that tile.
            ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._MyRoom.GetInstanceUserValues(InnerID).HeadDirection = ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._MyRoom._RotationCord[x,y];
            ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._MyRoom.GetInstanceUserValues(InnerID).BodyDirection = ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._MyRoom._RotationCord[x,y];
            }

            // Set by key, so a value that another thread stored since the Remove is replaced.
            Statuses[StatusType.ToLower()] = Value;

            // While walking, only a movement change is pushed, so other changes wait for the next
            // refresh.
            if (ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._MyRoom.GetInstanceUserValues(ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._InnerRoomID).Walking)
            {
            if (StatusType.ToLower() == "mv")
            ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID).RefreshMyStatus();
            }
            else
            {
            ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID).RefreshMyStatus();
            }
        }

        /// <summary>
        /// Only the removal step is silent; the refresh after storing always runs.
        /// </summary>
        internal void AddNoRefresh(string StatusType, string Value)
        {
            RemoveNoRefresh(StatusType);
            Statuses[StatusType.ToLower()] = Value;
            ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID).RefreshMyStatus();
        }        

        /// <summary>
        /// The refresh happens only when the key existed, so removing an absent status changes
        /// nothing.
        /// </summary>
        internal void Remove(string StatusType)
        {
            if (Statuses.ContainsKey(StatusType.ToLower()))
            {
                Statuses.Remove(StatusType.ToLower());

                if (ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._MyRoom.GetInstanceUserValues(ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID)._InnerRoomID).Walking)
                {
                    if (StatusType.ToLower() == "mv")
                        ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID).RefreshMyStatus();
                }
                else
                {
                    ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID).RefreshMyStatus();
                }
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
        /// Both aborts are wrapped because either thread may be null or unusable; the catch blocks
        /// swallow every exception.
        /// </summary>
        internal void Clear()
        {
            Statuses.Clear();

            try
            {
                DrinkThread.Abort();
            }
            catch
            {
            }
            try
            {
                WaveThread.Abort();
            }
            catch
            { }

            ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID).RefreshMyStatus();
        }

        // TIMED ADD [TIMED]

        internal delegate void DelegateTimedAdd(string s, int TimeValue);

        /// <summary>
        /// The expiry is silent, so the status stays visible to others until some later refresh.
        /// </summary>
        internal void AddTimed(string StatusType, string Value, int TimeValue)
        {
            AddNoRefresh(StatusType, Value);

            DelegateTimedAdd dtd = new DelegateTimedAdd(TimedAddThreaded);
            // BeginInvoke runs the delayed removal off the calling thread, and its result is never
            // collected.
            dtd.BeginInvoke(StatusType, TimeValue, null, null);
        }
        internal void AddTimedRefresh(string StatusType, string Value, int TimeValue)
        {
            Add(StatusType, Value);

            DelegateTimedAdd dtd = new DelegateTimedAdd(TimedAddThreadedRefresh);
            dtd.BeginInvoke(StatusType, TimeValue, null, null);
        }


        /// <summary>
        /// TimeValue is in milliseconds, as Thread.Sleep takes it.
        /// </summary>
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
        /// DrinkID is set before the new thread starts so that DrinkRounds reads the new item.
        /// </summary>
        internal void Drink(int ID)
        {
            this.DrinkID = ID;

            try
            {
                DrinkThread.Abort();
            }
            catch
            {
            }
            DrinkThread = new Thread(DrinkRounds);
            DrinkThread.Start();
        }

        /// <summary>
        /// Each round shows carrying, then sipping, then carrying again. Each silent removal before
        /// an Add lets that Add's single refresh show the swap at once. With TIMES_TO_DRINK at 2,
        /// the user sips twice, and then the final Remove clears carrying and refreshes.
        /// </summary>
        private void DrinkRounds()
        {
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
                Remove("carryd");

            // The reset happens only if the rounds finish without an abort.
            DrinkID = 0;

        }

        // TIMED ADD REPLACE WITH [TIMED]

        internal delegate void DelegateTimedAddReplaceWith(string s, string Status2, string Value2, int TimeValue);

        /// <summary>
        /// Shows the first status and, after TimeValue milliseconds, replaces it with Status2.
        /// </summary>
        internal void AddTimedReplaceWith(string StatusType, string Value, string Status2, string Value2, int TimeValue)
        {
            Add(StatusType, Value);

            DelegateTimedAddReplaceWith dtd = new DelegateTimedAddReplaceWith(TimedAddThreadedReplace);
            dtd.BeginInvoke(StatusType, Status2, Value2, TimeValue, null, null);
        }

        internal void TimedAddThreadedReplace(string s, string Status2, string Value2, int TimeValue)
        {
            Thread.Sleep(TimeValue);
            // The silent removal lets the Add below send one refresh that shows the swap.
            RemoveNoRefresh(s);
            Add(Status2, Value2);
        }


        internal bool Contains(string StatusType)
        {
            // The key is lowercased here, as in Add and Remove.
            if (Statuses.Contains(StatusType.ToLower()))
                return true;
            else
                return false;
        }



        /// <summary>
        /// Restarting the thread makes a new wave begin the one-second timer again.
        /// </summary>
        internal void Wave()
        {
            WaveThread.Abort();
            WaveThread = new Thread(ShowWave);
            WaveThread.Start();
        }

        private void ShowWave()
        {

            // The wave is written straight into the table, bypassing Add, and is refreshed only if
            // the user was not already waving.
            if (!Statuses.ContainsKey("wave"))
            {
                    Statuses["wave"] = "";
                    ALTEVEX.Managers.ALTEVEXUserManager.GetInstance(HabboID).RefreshMyStatus();
            }

            Thread.Sleep(1000);
            // The wave ends after one second through Remove, which refreshes unless the user is
            // walking.
            Remove("wave");
        }
    }
}
