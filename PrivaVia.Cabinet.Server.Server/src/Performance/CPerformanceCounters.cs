/*
 * Keeps one Windows performance counter category, named by a fixed string, behind a lazily created
 * shared instance that holds a list of counter names, each paired with the test types that use it.
 * Increment, IncrementBy and SetValue first check the app setting and a current test name. Each
 * then calls CreateAllIfNotExists, which rebuilds the category through ReCreate when it is missing
 * or out of step with the list. Finally each opens the named counter, changes its raw value and
 * closes it. CurrentTestType decides which list entries become counters and which are read back by
 * GetAllCurrentCounterValues, so it should be set before these calls.
 */
using PrivaVia.Windows.Performance;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Performance {
	/// <summary>
	/// This is a global call, that is intended to perform common performance counter operation like:
	/// Create CPerformanceCounters if they don't exist, reset the performance counters,
	/// increment a performance counter, changing a specific CPerformanceCounters value
	/// and fetching the current values of the performance counters.
	/// </summary>
	public class CPerformanceCounters {
		/// <summary>
		/// Every category lookup, creation, deletion and counter open in this class uses this name,
		/// so all counters share one category.
		/// </summary>
		string _performanceCounterCategoryName = "CPerformanceCounters";
		public string PerformanceCounterCategoryName {
			get { return _performanceCounterCategoryName; }
		}

		private static CPerformanceCounters _instance;
		/// <summary>
		/// The getter builds the instance on first access; assigning null through the setter makes
		/// the next get construct a fresh instance with a fresh counter list.
		/// </summary>
		public static CPerformanceCounters Instance {
			get {
				if (_instance == null)
					_instance = new CPerformanceCounters();

				return _instance;
			} set {
				_instance = value;
			}
		}

		/// <summary>
		/// Filters the counter list by test type; TestType.None makes CreateAllIfNotExists,
		/// ReCreate and GetAllCurrentCounterValues do nothing.
		/// </summary>
		public TestType CurrentTestType { get; set; }

		/// <summary>
		/// Ordered list of counter name to the test types that use it; names are TestDataType
		/// member names from ToString, and every write method rejects a name not found here.
		/// </summary>
		List<KeyValuePair<string, List<TestType>>> _performanceCounters = new List<KeyValuePair<string, List<TestType>>>();
		public ReadOnlyCollection<KeyValuePair<string, List<TestType>>> PerformanceCounters {
			get {
				return _performanceCounters.AsReadOnly();
			}
		}

		/// <summary>
		/// Registers 19 names, each used only by TestType.GuiTest, so ReCreate includes all 19
		/// counters when CurrentTestType is GuiTest.
		/// </summary>
		private CPerformanceCounters() {
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.NetworkCalls.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.BuffersReceived.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.BuffersSent.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.BytesReceived.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.BytesSent.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.ConnectionTime.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.CursorOpens.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.ExecutionTime.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.IduCount.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.IduRows.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.NetworkServerTime.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.PreparedExecs.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.Prepares.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.SelectCount.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.SelectRows.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.ServerRoundtrips.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.SumResultSets.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.Transactions.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
			_performanceCounters.Add(new KeyValuePair<string, List<TestType>>(TestDataType.UnpreparedExecs.ToString(), new List<TestType>() 
				{ TestType.GuiTest }));
		}

		/// <summary>
		/// Static, so it outlives a replaced Instance; while it is null, Increment, IncrementBy and
		/// SetValue without forceSet return without touching any counter.
		/// </summary>
		public static string CurrentTestName { get; set; }
		public void SetCurrentTestName(string currentTestName) {
			CurrentTestName = currentTestName;
		}
		/// <summary>
		/// Common gate for the write methods: counters must be enabled in the app settings and a
		/// test name must be set.
		/// </summary>
		public bool CheckAppSettingAndCurrentTestName()
        {
            return PrivaVia.Windows.Performance.PerformanceAppSettings.PerformanceCountersEnabled && CurrentTestName != null;
        }

        /// <summary>
        /// Leaves a matching category alone and calls ReCreate when the category is absent or
        /// differs from the counter list, so callers can invoke it before every write.
        /// </summary>
        public void CreateAllIfNotExists()
        {
            if (!PrivaVia.Windows.Performance.PerformanceAppSettings.PerformanceCountersEnabled || CurrentTestType == TestType.None)
                return;

            if (PerformanceCounterCategory.Exists(PerformanceCounterCategoryName))
            {
                // Recreate the PerformanceCounters, if they no longer match
                PerformanceCounterCategory pcc = new PerformanceCounterCategory(PerformanceCounterCategoryName);
                var counters = pcc.GetCounters();
                // A count mismatch or a multi-instance category forces a rebuild; for example, an
                // existing category with 18 counters against 19 list entries is recreated.
                if (counters.Length != this.PerformanceCounters.Count || pcc.CategoryType != PerformanceCounterCategoryType.SingleInstance)
                    ReCreate(); // simply recreate counter 
                foreach (PerformanceCounter counter in counters)
                {
                    // Catches renamed counters that the count check alone would miss, such as the
                    // same count with one name swapped.
                    if (!this.PerformanceCounters.Any(kvp => kvp.Key == counter.CounterName))
                        ReCreate(); // simply recreate counter 
                }
            }
            else
                ReCreate();
        }
        /// <summary>
        /// Deletes any existing category and creates it again, so all current raw values in the
        /// category are lost.
        /// </summary>
        public void ReCreate()
        {
            if (!PrivaVia.Windows.Performance.PerformanceAppSettings.PerformanceCountersEnabled || CurrentTestType == TestType.None)
                return;
            if (PerformanceCounterCategory.Exists(PerformanceCounterCategoryName))
                PerformanceCounterCategory.Delete(PerformanceCounterCategoryName);
            var counterCreationDataCollection = new CounterCreationDataCollection();
            foreach (var kvp in PerformanceCounters)
            {
                // Only entries whose test-type list contains CurrentTestType become counters in
                // the new category.
                if (kvp.Value.Contains(CurrentTestType))
                {
                    var counterCreationData = new CounterCreationData();
                    counterCreationData.CounterName = kvp.Key;
                    counterCreationDataCollection.Add(counterCreationData);
                }
            }
            // Created as SingleInstance with an empty help string, which lets the write and read
            // methods open counters without an instance name.
            PerformanceCounterCategory.Create(this.PerformanceCounterCategoryName, "", PerformanceCounterCategoryType.SingleInstance, counterCreationDataCollection);
        }

        /// <summary>
        /// Returns counter name to raw value for the current test type, or an empty dictionary when
        /// counters are disabled or the type is None.
        /// </summary>
        public IDictionary<string, long> GetAllCurrentCounterValues()
        {
            Dictionary<string, long> resultSet = new Dictionary<string, long>();
            if (PrivaVia.Windows.Performance.PerformanceAppSettings.PerformanceCountersEnabled && CurrentTestType != TestType.None)
            {
                foreach (var kvp in PerformanceCounters)
                {
                    if (kvp.Value.Contains(CurrentTestType))
                    {
                        // Each counter is opened, read once and closed inside the loop, so no
                        // counter handle outlives the call.
                        var p = new PerformanceCounter();
                        p.CategoryName = this.PerformanceCounterCategoryName;
                        p.CounterName = kvp.Key;
                        resultSet.Add(kvp.Key,p.RawValue);
                        p.Close();
                    }
                }
            }
            return resultSet;
        }

        /// <summary>
        /// Adds one to the named counter after the gate check and a category check; an unknown name
        /// throws ArgumentException, while a failed gate returns silently.
        /// </summary>
        public void Increment(string perfCounter)
        {
            if (!CheckAppSettingAndCurrentTestName())
                return;
            
            CreateAllIfNotExists();
            
            if(
                PerformanceCounters.Any(kvp=>kvp.Key == perfCounter)
            )
            {
                var p = new PerformanceCounter();
                p.CategoryName = this.PerformanceCounterCategoryName;
                p.CounterName = perfCounter;
                // The parameterless constructor leaves the counter read-only, so writes need this
                // set to false.
                p.ReadOnly = false;
                p.Increment();
                p.Close();
            }
            else
                throw new ArgumentException("The requested performance counter cannot be incremented, since it is not in the list of performance counter names.");

        }

		/// <summary>
		/// Same flow as Increment, but adds an arbitrary amount, which may also be negative.
		/// </summary>
		public void IncrementBy(string perfCounter, long value) {
			if (!CheckAppSettingAndCurrentTestName())
				return;
			
			CreateAllIfNotExists();
			
			if(
				PerformanceCounters.Any(kvp=>kvp.Key == perfCounter)
			)
			{
				var p = new PerformanceCounter();
                p.CategoryName = this.PerformanceCounterCategoryName;
				p.CounterName = perfCounter;
				p.ReadOnly = false;
                // Reads the current raw value and writes back the sum; for example a raw value of
                // 10 with value 5 leaves 15.
                p.RawValue += value;
				p.Close();
			}
			else
				throw new ArgumentException("The requested performance counter cannot be incremented, since it is not in the list of performance counter names.");
		}

		/// <summary>
		/// Call to set a performance counter to a specific value.
		/// </summary>
		/// <param name="perfCounter">Name of the performance counter (Category : <see cref="CPerformanceCounters">CPerformanceCounters</see>, Counter : perfCounter).</param>
		/// <param name="value">Result value that the performance counter should have.</param>
        /// <param name="forceSet">Sets the value regardless of the checks for the performance counters being enabled (PerformanceCountersEnabled) and a current test name being set.</param>
        public void SetValue(string perfCounter, long value, bool forceSet = false)
        {
            // forceSet skips only this gate; CreateAllIfNotExists still returns early when
            // counters are disabled or CurrentTestType is None.
            if (!CheckAppSettingAndCurrentTestName() && !forceSet)
                return;

            CreateAllIfNotExists();

            if ( PerformanceCounters.Any(kvp=>kvp.Key == perfCounter) )
            {
                var p = new PerformanceCounter();
                p.CategoryName = this.PerformanceCounterCategoryName;
                p.CounterName = perfCounter;
                p.ReadOnly = false;
                // Overwrites the raw value outright rather than adding to it.
                p.RawValue = value;
                p.Close();
            }
            else
                throw new ArgumentException("The requested performance counter value cannot be set, since it is not in the list of CPerformanceCounter-names.");
        }

        /// <summary>
        /// Zeroes the counters only when counters are enabled and the category already exists; it
        /// never creates the category.
        /// </summary>
        public void ResetIfCategoryExists()
        {
            if (!PrivaVia.Windows.Performance.PerformanceAppSettings.PerformanceCountersEnabled)
                return;

            if (PerformanceCounterCategory.Exists(PerformanceCounterCategoryName))
            {
                foreach (var kvp in PerformanceCounters)
                    SetValue(kvp.Key, 0, true);
            }
        }
	}
}
