/*
 * Keeps progress records of long-running mass operations in the MassOperationsStatus table,
 * through a GenericHandler. A caller first runs StartMassOperation to create the row and get its
 * id. It then advances ItemNumber with IncrementItemNumberOnMassOperation or UpdateMassOperation,
 * and closes the row with FinishMassOperation or FailedMassOperation, both of which set EndTime.
 * Each update reads the row by id, changes fields, and writes the whole object back.
 * GetMassOperationsStatusByUser lists only finished operations, meaning those with an EndTime.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.Cabinet.Server.Server.MassOperationsStatus
{
	public class MassOperationsStatusHandler
	{
		/// <summary>
		/// A shorthand to FileLocalizer.Default.Localize
		/// </summary>
		private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		private GenericHandler<MassOperationsStatus> Handler;

		public MassOperationsStatusHandler()
			: this(null)
		{
		}

		public MassOperationsStatusHandler(DBHandler dbHandler)
		{
			this.Handler = new GenericHandler<MassOperationsStatus>(
				null, null, dbHandler);
		}

		/// <summary>
		/// Called by the client to start progress.
		/// </summary>
		public long StartMassOperation(string title, string status, int count, bool isBatchOperation, long batchSize, long totalItems, EsdhUserInfo uinf)
		{
			// title and status are used as format masks, and count becomes ItemsCount, the total
			// against which ItemNumber progresses.
			return StartMassOperation(new StartMassOperationsArgs(title, status, isBatchOperation, batchSize, totalItems), count, uinf);
		}

		public long StartMassOperation(StartMassOperationsArgs args, int itemsCount, EsdhUserInfo uinf)
		{
			// Each mask parameter is localized only if its DoLocalize flag is set, and null
			// parameter lists become empty arrays before formatting.
			var statusParameters = args.StatusParameters == null ? [] : args.StatusParameters.Select(statusParam => statusParam.DoLocalize ? _(statusParam.Value) : statusParam.Value).ToArray();
			var titleParameters = args.TitleParameters == null ? [] : args.TitleParameters.Select(titleParam => titleParam.DoLocalize ? _(titleParam.Value) : titleParam.Value).ToArray();

			// Counters start at zero. Both the acting StaffId and the LogOnUserStaffId are stored,
			// so the per-user query can find the operation under either identity.
			var mo = new MassOperationsStatus
			{
				StartTime = DateTime.Now,
				ItemNumber = 0,
				ItemsCount = itemsCount,
				Status = _(args.StatusMask, statusParameters).Truncate(250, "..."),
				Title = _(args.TitleMask, titleParameters).Truncate(250, "..."),
				StaffId = uinf.StaffId,
				LogonStaffId = uinf.LogOnUserStaffId,
				ItemsSucceeded = 0,
				IsBatchOperation = args.IsBatch,
				BatchSize = args.BatchSize,
				TotalItems = args.TotalCount,
			};

			// Create returns the new row's id, which all later calls use to find this record.
			var id = (long)this.Handler.Create(mo);

			return id;
		}

		/// <summary>
		/// The server updates the massoperations from the actual thread. 
		/// The client only monitors the status.
		/// </summary>
		public void Update(MassOperationsStatus status)
		{
			this.Handler.Update(status);
		}

		/// <summary>
		/// Modify the massoperation with meta information - used to display progress.
		/// from the server code that is performing the actions.
		/// </summary>
		public MassOperationsStatus IncrementItemNumberOnMassOperation(long id)
		{
			var mo = this.Handler.Get(id);
			// Returns the updated object, so callers can read ItemNumber and ItemsCount without a
			// second read.
			mo.ItemNumber++;
			this.Handler.Update(mo);
			return mo;
		}

		/// <summary>
		/// Modify the massoperation with meta information - used to display progress.
		/// from the server code that is performing the actions.
		/// </summary>
		public void UpdateMassOperation(long id, int currentNumber)
		{
			var mo = this.Handler.Get(id);
			mo.ItemNumber = currentNumber;
			this.Handler.Update(mo);
		}

		public void FinishMassOperation(long id, int itemsSucceeded, bool failed, string result)
		{
			var mo = this.Handler.Get(id);
			// Forces ItemNumber to ItemsCount, so the progress shows complete however far the
			// counter actually got.
			mo.ItemNumber = mo.ItemsCount;
			mo.EndTime = DateTime.Now;
			mo.Result = result.Truncate(2000, "...");
			mo.Failed = failed;
			mo.ItemsSucceeded = itemsSucceeded;
			this.Handler.Update(mo);
		}

		/// <summary>
		/// Unlike FinishMassOperation, this leaves ItemNumber where it stopped, and it writes the
		/// exception message both into Status (up to 250) and into FatalErrorText (up to 2000).
		/// </summary>
		public void FailedMassOperation(long id, int itemsSucceeded, string result, Exception e)
		{
			var mo = this.Handler.Get(id);
			mo.EndTime = DateTime.Now;
			mo.Failed = true;
			mo.Status = e.Message.Truncate(250, "...");
			mo.Result = result.Truncate(2000, "...");
			mo.ItemsSucceeded = itemsSucceeded;
			mo.FatalErrorText = e.Message.Truncate(2000, "...");
			this.Handler.Update(mo);
		}

		public MassOperationsStatus Get(long id)
		{
			return this.Handler.Get(id);
		}

		public MassOperationsStatus GetUncomittedStatus(long id)
		{
			// The readuncommitted hint reads rows written by transactions that are still open, so
			// progress can be seen before the worker commits. Returns null when no row has this
			// id.
			var dbHandler = new DBHandler();
			DataSet dataSet =
					dbHandler.SqlQuery("select * from MassOperationsStatus with (readuncommitted) where id = @param1", id);

			if (dataSet == null || dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
			{
				return null;
			}

			// The query returned at least one row; an id with no row has already returned null
			// above.
			DataRow row = dataSet.Tables[0].Rows[0];

			var status = new MassOperationsStatus();
			GenericHandler<MassOperationsStatus>.AddValuesToObject(status, row);

			return status;
		}

		[SuppressMessage("Microsoft.Security", "CA2100:Review SQL queries for security vulnerabilities", Justification = "No inputs are used.")]
		public List<MassOperationsStatus> GetMassOperationsStatusByUser(long staffId)
		{
			var parameters = new Dictionary<string, object> { { "@param1", staffId } };
			return Handler.Read("([StaffId] = @param1 or [LogonStaffId] = @param1) and EndTime is not null", parameters, 20, "id desc");
		}
	}

	public class StartMassOperationsArgs
	{
		/// <summary>
		/// By default an operation is not batched, has batch size 1, and has total count 0.
		/// TitleParameters and StatusParameters stay null until one of the Set methods is called.
		/// </summary>
		public StartMassOperationsArgs(string titleMask, string statusMask, bool isBatch = false, long batchSize = 1, long totalCount = 0)
		{
			this.TitleMask = titleMask;
			this.StatusMask = statusMask;
			this.IsBatch = isBatch;
			this.BatchSize = batchSize;
			this.TotalCount = totalCount;
		}

		public string TitleMask { get; }
		public string StatusMask { get; }
		public List<MaskParameter> TitleParameters { get; set; }
		public List<MaskParameter> StatusParameters { get; set; }
		public bool IsBatch { get; }
		public long BatchSize { get; }
		public long TotalCount { get; }
		public EsdhUserInfo UserInfo { get; }

		/// <summary>
		/// Wraps a single value into a one-item list. One doLocalize flag applies to every
		/// parameter in a call, and each call replaces the earlier list rather than adding to it.
		/// </summary>
		public void SetTitleParameters(string parameter, bool doLocalize = false)
			=> SetTitleParameters(new List<string> { parameter }, doLocalize);

		public void SetTitleParameters(List<string> parameters, bool doLocalize = false) =>
			TitleParameters = parameters.Select(p => new MaskParameter(p, doLocalize)).ToList();

		public void SetStatusParameters(string parameter, bool doLocalize = false)
			=> SetStatusParameters(new List<string> { parameter }, doLocalize);

		public void SetStatusParameters(List<string> parameters, bool doLocalize = false) =>
			StatusParameters = parameters.Select(p => new MaskParameter(p, doLocalize)).ToList();

		/// <summary>
		/// One argument for a title or status mask, together with whether StartMassOperation
		/// localizes it before formatting.
		/// </summary>
		public class MaskParameter
		{
			public MaskParameter(string value, bool doLocalize)
			{
				this.Value = value;
				this.DoLocalize = doLocalize;
			}

			public string Value { get; set; }
			public bool DoLocalize { get; set; }
		}
	}
}
