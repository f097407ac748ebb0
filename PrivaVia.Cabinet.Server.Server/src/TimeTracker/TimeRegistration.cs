/*
 * Time entry mapped to the TimeRegistration relation: one worker's interval on a case node, with
 * an optional classification and comments. The full constructor and most setters check their input
 * before assigning. They require positive ids, a null or known classification, and a start
 * strictly before the end. LastUpdated is set only through SetLastUpdated.
 */
using System;
using CuttingEdge.Conditions;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Utility;
			
namespace PrivaVia.Cabinet.Server.Server.TimeTracker
{
	/// <summary>
	/// Represents time spent on a given case, with additional metadata (classification, comment, start/end times, etc.).
	/// </summary>
	[Relation("TimeRegistration")]
	public class TimeRegistration
	{
		/// <summary>
		/// Auto-increment primary key per the mapping attribute; no code here assigns it.
		/// </summary>
		[Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
		public long Id { get; protected set; }

		public int WorkerUserId { get; protected set; }
		public long CaseNodeId { get; protected set; }
		public int? ClassificationId { get; protected set; }
		public string Comments { get; protected set; }
		public DateTime StartTime { get; protected set; }
		public DateTime EndTime { get; protected set; }
		public DateTime LastUpdated { get; protected set; }

		#region Constructors
		/// <summary>
		/// Makes the class deserializable by the Generic handler.
		/// </summary>
		public TimeRegistration()
		{
		}

		public TimeRegistration(int workerUserId, long caseNodeId, int? classificationId, DateTime startTime, DateTime endTime, string comments = null)
		{
			// All checks run before any property is assigned. A worker id or case node id of zero
			// or below fails here.
			Condition.Requires(workerUserId, nameof(workerUserId)).IsGreaterThan(0);
			Condition.Requires(caseNodeId, nameof(caseNodeId)).IsGreaterThan(0L);
			ValidateClassification(classificationId);
			// Equal times are rejected too, e.g. 09:00 to 09:00.
			if (startTime >= endTime)
				throw new ArgumentException(string.Format("End time must be after start time (got {0} and {1}).", startTime, endTime));
			
			WorkerUserId = workerUserId;
			CaseNodeId = caseNodeId;
			ClassificationId = classificationId;
			// Only the constructor passes times through TruncateMilliseconds; SetTime and Extend
			// store the values as given.
			StartTime = startTime.TruncateMilliseconds();
			EndTime = endTime.TruncateMilliseconds();
			Comments = comments;
		}
		#endregion Constructors

		#region Public methods
		public void SetComments(string comments)
		{
			Comments = comments;
		}

		public void SetCaseNodeId(long caseNodeId)
		{
			Condition.Requires(caseNodeId, nameof(caseNodeId)).IsGreaterThan(0L);
			CaseNodeId = caseNodeId;
		}

		public void SetTime(DateTime startTime, DateTime endTime)
		{
			if (startTime >= endTime)
				throw new ArgumentException(string.Format("End time must be after start time (got {0} and {1}).", startTime, endTime));
			
			StartTime = startTime;
			EndTime = endTime;
		}

		public void SetClassification(int? classificationId)
		{
			// Validation comes before assignment, so a rejected id leaves the previous
			// classification in place.
			ValidateClassification(classificationId);
			ClassificationId = classificationId;
		}

		private void ValidateClassification(int? classificationId)
		{
			// Null means unclassified and is accepted. Any other value must exist among the
			// dynamic enum values for TimeTrackerClassificationTypeId, or a ValidationException is
			// thrown.
			if (classificationId != null && 
				!DynamicEnumHandler.Exists(EnumTypeConstants.TimeTrackerClassificationTypeId, classificationId.Value))
				throw new ValidationException($"Unable to find classification with id {classificationId.Value}");
		}

		public void SetLastUpdated(DateTime t)
		{
			LastUpdated = t;
		}

		public void Extend(DateTime endTime)
		{
			// The new end is checked only against StartTime, not against the current EndTime.
			if (StartTime >= endTime)
				throw new ArgumentException(string.Format("End time must be after start time (got {0} and {1}).", StartTime, endTime));

			EndTime = endTime;
		}
		#endregion Public methods
	}
}
