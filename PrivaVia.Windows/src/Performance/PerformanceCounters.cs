namespace PrivaVia.Windows.Performance
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Diagnostics;
    using PrivaVia.Logging.Logs;


    /// <summary>
    /// <para>Contains all the performance counters.</para>
    /// </summary>
    public class PerformanceCounters : IPerformanceCounters
    {
        /// <summary>
        /// Counters are registered with the system only when StartCounters runs. AddCounter and
        /// RemoveCounter change only this list, so they take effect at the next StartCounters.
        /// </summary>
        private class counterDefinition
        {
            public string CounterName;
            public string CounterHelp;
            public PerformanceCounterType CounterType;
        }

        private string _categoryName;
        private string _categoryHelp;
        /// <summary>
        /// Gates IncrementBy and SetCounterValue. It becomes true only when StartCounters runs with
        /// the setting enabled, and StopCounters clears it without disposing the cached counters.
        /// </summary>
        private bool countersActive = false;
        Dictionary<string, PerformanceCounter> counters;
        List<counterDefinition> counterDefinitions;
        /// <summary>
        /// The literal is interned, so every instance locks the same object and dictionary access
        /// is serialized across all instances.
        /// </summary>
        private readonly string dictLock = "dictLock";


        /// <summary>Initializes a new instance of the <see cref="PerformanceCounters"/> class. </summary>
        public PerformanceCounters()
        {
            // The category name stays null here, so SetCategory must be called before
            // StartCounters.
            counterDefinitions = new List<counterDefinition>(0);
            counters = new Dictionary<string, PerformanceCounter>(0);
        }

        /// <summary>Initializes a new instance of the <see cref="PerformanceCounters"/> class. </summary>
        /// <param name="categoryName">Name of the performance counter category.</param>
        /// <param name="categoryHelp">Help message for the performance counter category.</param>
        public PerformanceCounters(string categoryName, string categoryHelp)
        {
            _categoryName = categoryName;
            _categoryHelp = categoryHelp;
            counterDefinitions = new List<counterDefinition>(0);
            counters = new Dictionary<string, PerformanceCounter>(0);
        }

        /// <summary>
        /// <para>Sets the performance counters category.</para>
        /// </summary>
        /// <param name="categoryName">Name of the performance counter category.</param>
        /// <param name="categoryHelp">Help message for the performance counter category.</param>
        public void SetCategory(string categoryName, string categoryHelp)
        {
            // Cached counters are keyed by name only and keep their old category, so changing the
            // category after counters were written does not move them.
            _categoryName = categoryName;
            _categoryHelp = categoryHelp;
        }

        /// <summary>
        /// <para>Adds a performance counter.</para>
        /// </summary>
        /// <param name="counterName">Name of the performance counter.</param>
        /// <param name="counterHelp">Help message for the performance counter.</param>
        /// <param name="counterType">Type of the performance counter.</param>
        public void AddCounter(string counterName, string counterHelp, PerformanceCounterType counterType)
        {
            counterDefinitions.Add(new counterDefinition { CounterName = counterName, CounterHelp = counterHelp, CounterType = counterType });
        }

        /// <summary>
        /// <para>Removes a performance counter.</para>
        /// </summary>
        /// <param name="counterName">Name of the performance counter.</param>
        public void RemoveCounter(string counterName)
        {
            counterDefinition cDef = counterDefinitions.FirstOrDefault(c => c.CounterName == counterName);
            if(cDef != null) counterDefinitions.Remove(cDef);
        }

        /// <summary>
        /// The category is rebuilt when it is missing, when the counter counts differ, or when a
        /// registered name is not defined. With A and B defined and A and C registered, it is
        /// rebuilt. Help text and counter types are not compared, so changing only a type triggers
        /// no rebuild.
        /// </summary>
        private void updateSystemCounters()
        {
            //need to update perf counters
            bool requiresUpdate = false;
            //check if they exist
            if (PerformanceCounterCategory.Exists(_categoryName) == true)
            {
                PerformanceCounterCategory category = new PerformanceCounterCategory(_categoryName);
                PerformanceCounter[] existingCounters = category.GetCounters();
                if (existingCounters.Length == counterDefinitions.Count)
                {
                    //check if each counter is valid otherwise we'll have to reset it
                    foreach (PerformanceCounter counter in existingCounters)
                    {
                        if (counterDefinitions.Exists(cd => cd.CounterName == counter.CounterName) == false)
                        {
                            requiresUpdate = true;
                            break;
                        }
                    }
                }
                else //force update as number of counters doesnt match
                    requiresUpdate = true;
            }
            else
                requiresUpdate = true;

            if (requiresUpdate == true)
            {
                // Create fails if the category already exists, so it is deleted first. Deleting
                // removes the category for every process on the machine.
                if (PerformanceCounterCategory.Exists(_categoryName))
                    PerformanceCounterCategory.Delete(_categoryName);

                CounterCreationDataCollection counterData = new CounterCreationDataCollection();
                //create counter collection
                foreach (counterDefinition cDef in counterDefinitions)
                {
                    counterData.Add(new CounterCreationData(cDef.CounterName, cDef.CounterHelp, cDef.CounterType));
                }

                // SingleInstance is the reason counters are later opened by name with no instance
                // name.
                PerformanceCounterCategory.Create(_categoryName, "", PerformanceCounterCategoryType.SingleInstance, counterData);
            }
        }

        /// <summary>
        /// <para>The performance counters should be started after performing
        /// all required initialisation e.g. loading config.</para>
        /// </summary>
        public void StartCounters()
        {
            // When the setting is off, nothing is registered and countersActive stays false, so
            // every later update is silently ignored.
            if (PerformanceAppSettings.PerformanceCountersEnabled)
            {
                updateSystemCounters();
                if (countersActive == false)
                {
                    countersActive = true;
                }
            }
        }

        /// <summary>
        /// <para>Stops all performance counters.</para>
        /// </summary>
        public void StopCounters()
        {
            countersActive = false;
        }

        /// <summary>
        /// <para>Increments a performance counter by the specified amount.</para>
        /// </summary>
        /// <param name="counterName">Name of the performance counter.</param>
        /// <param name="value">The amount to increment by.</param>
        public void IncrementBy(string counterName, long value)
        {
            // Returning early means no counter is opened before StartCounters.
            if (countersActive == false)
                return;

            PerformanceCounter counter;
            // The lock covers only the lookup and insert; the update itself runs outside it.
            lock (dictLock)
            {
                if (counters.ContainsKey(counterName) == true)
                    counter = counters[counterName];
                else
                {
                    // Opened writable. The name must be one of the counters registered in the
                    // category.
                    counter = new PerformanceCounter(_categoryName, counterName, false);
                    counters.Add(counterName, counter);
                }
            }
            
            // A negative value decrements the counter.
            counter.IncrementBy(value);
        }

        /// <summary>
        /// <para>Increments a performance counter by 1.</para>
        /// </summary>
        /// <param name="counterName">Name of the performance counter.</param>
        public void Increment(string counterName)
        {
            IncrementBy(counterName, 1);
        }

        /// <summary>
        /// <para>Set the specified performance counter value.</para>
        /// </summary>
        /// <param name="counterName">Name of the performance counter.</param>
        /// <param name="value">The value.</param>
        public void SetCounterValue(string counterName, long value)
        {
            if (countersActive == false)
                return;

            PerformanceCounter counter;
            lock (dictLock)
            {
                // On a miss, TryGetValue leaves counter null, which is what the check below relies
                // on.
                counters.TryGetValue(counterName, out counter);
                if (counter == null)
                {
                    counter = new PerformanceCounter(_categoryName, counterName, false);
                    counters.Add(counterName, counter);
                }
            }

            // This overwrites the value outright instead of adding to it.
            counter.RawValue = value;
        }
    }
}
