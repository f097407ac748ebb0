/*
 * When an assessment line is shown: never, only for receiver and return-to, or always.
 */
namespace PrivaVia.Product.F2.Common.Requisitions {
    public enum AssessmentLineVisibilityType {
        Never,
        OnlyForReceiverAndReturnTo,
        Always
    }
}
