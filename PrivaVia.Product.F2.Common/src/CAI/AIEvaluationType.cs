/*
 * Feedback on an AI answer, with values fixed at Like 0 and Dislike 1.
 */
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common.CAI
{
    public enum AIEvaluationType
    {
        Like = 0,

        Dislike = 1,
    }
}
