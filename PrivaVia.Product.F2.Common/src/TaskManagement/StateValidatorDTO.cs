/*
 * Describes a validator by id, with a message and condition text; one constructor sets all three,
 * while the parameterless one leaves defaults for later assignment.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class StateValidatorDTO
    {
        public long Id { get; set; }

        /// <summary>
        /// Obsolete.
        /// </summary>
        public string Condition { get; set; }

        public string Message { get; set; }

        public StateValidatorDTO() {}

        public StateValidatorDTO(long id, string condition, string message)
        {
            this.Id = id;
            this.Condition = condition;
            this.Message = message;
        }
    }
}
