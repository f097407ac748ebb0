namespace PrivaVia.F2.UIRules.Utility
{
    using System;

    /// <summary>
    /// Exception in the F2 evaluation framework
    /// </summary>
    public class EvaluationException : Exception
    {

        /// <summary>
        /// Gets or sets the position info on which the exception occured
        /// </summary>
        public PosInfo PosInfo { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="EvaluationException"/> class.
        /// </summary>
        /// <param name="msg">Error message</param>
        /// <param name="posInfo">Position info where the error occured</param>
        public EvaluationException(string msg, PosInfo posInfo = null) : base(msg)
        {
            // Null when no position is given, and the inner-exception constructor leaves it unset
            // too, so code reading PosInfo must allow for null unless it is assigned later through
            // the public setter.
            this.PosInfo = posInfo;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EvaluationException"/> class.
        /// </summary>
        /// <param name="msg">Error message</param>
        /// <param name="innerException">Original Exception</param>
        public EvaluationException(string msg, Exception innerException) : base(msg, innerException) 
        {
        }
    }
}
