/*
 * Maps a row of ApprovalActorVersion that records a snapshot of an ApprovalActor. It holds the
 * actor's status, return progress, instruction, comment and impersonating staff id. The
 * parameterized constructor copies these values from the live actor.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.ApprovalProcess;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.Versions
{
    [Relation("ApprovalActorVersion")]
    public class ApprovalActorVersion
    {
        [Mapping(Field.PrimaryKey, ColumnName = "id", PrimaryKeyAutoIncrement=true)]
        public long Id { get; protected set; }
        public ApprovalStatus ApprovalStatus { get; protected set; }
        public ReturnProgressEnum? ReturnProgress { get; protected set; }
        /// <summary>
        /// This links the snapshot back to the actor it was taken from. The snapshot's own Id is a
        /// separate auto-increment key.
        /// </summary>
        public long OriginalActorId { get; protected set; }
        public string Instruction { get; protected set; }
        public string Comment { get; protected set; }

        public long? ImpersonatingStaffId { get; protected set; }
        /// <summary>
        /// This value is derived by the SQL lookup in Employees using ImpersonatingStaffId. The
        /// constructor does not fill it.
        /// </summary>
        [Mapping(Field.Derived, Sql = "Select Name from Employees where staffId=ImpersonatingStaffId")]
        public string ImpersonatingName { get; set; }

        public ApprovalActorVersion()
        {

        }

        public ApprovalActorVersion(ApprovalActor actor)
        {
            ApprovalStatus = actor.ApprovalStatus;
            // The snapshot's ReturnProgress is taken from the actor's LowerFwdReturnProgress.
            ReturnProgress = actor.LowerFwdReturnProgress;
            OriginalActorId = actor.Id;
            Instruction = actor.Instruction;
            Comment = actor.Comment;
            ImpersonatingStaffId = actor.ImpersonatingStaffId;
        }
    }
}
