/*
 * Pairs a validator id with a StateValidationContextEnum context; either build it empty and assign
 * properties, or pass both values to the constructor.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class StateValidationDTO
    {
        public long ValidatorId { get; set; }
        public StateValidationContextEnum Context { get; set; }

        public StateValidationDTO() {}

        public StateValidationDTO(long validatorId, StateValidationContextEnum context)
        {
            this.ValidatorId = validatorId;
            this.Context = context;
        }
    }
}
