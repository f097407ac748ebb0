namespace PrivaVia.Pdf.Common
{
    /// <summary>
    /// The setters do not update ResultType, so callers must keep it consistent with FilePath and
    /// ConverterException.
    /// </summary>
    public class PdfConversionResultObj 
    {
        /// <summary>
        /// Holds the velue for 'FilePath' Property
        /// </summary>
        string _filePath;

        /// <summary>
        /// Holds the velue for 'ConverterException' Property
        /// </summary>
        PrivaVia.ErrorHandling.PdfConverterException _error;

        #region Properties
        /// <summary>
        /// Enum defines possible pdf conversin results
        /// </summary>
        public enum ResultTypes
        {
            Success,
            Exception,
            Timeout
        }

        /// <summary>
        /// Gets or sets the <see cref="ResultTypes"/> of this <see cref="PdfConversionResultObj"/> instance.
        /// </summary>
        public ResultTypes ResultType { get; set; }

        /// <summary>
        /// Only ResultType is set, so FilePath and ConverterException stay null and RestartRequired
        /// stays false, as for a Timeout result.
        /// </summary>
        public PdfConversionResultObj(ResultTypes resultType)
        {
            ResultType = resultType;
        }

        /// <summary>
        /// The path is taken as given and the result is marked Success without any check.
        /// </summary>
        public PdfConversionResultObj(string filePath)
        {
            this.FilePath = filePath;
            this.ResultType = ResultTypes.Success;
        }

        public PdfConversionResultObj(PrivaVia.ErrorHandling.PdfConverterException error)
        {
            this.ConverterException = error;
            // RestartRequired is copied once from the error here, so assigning ConverterException
            // later leaves it unchanged. A null error throws at this line.
            this.RestartRequired = error.RestartRequired;
            this.ResultType = ResultTypes.Exception;
        }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        /// <value>
        /// The converted file path.
        /// </value>
        public string FilePath
        {
            get
            {
                return _filePath;
            }
            set
            {
                _filePath = value;
            }
        }

        /// <summary>
        /// Gets or sets the converter exception.
        /// </summary>
        /// <value>
        /// The error object containing exception.
        /// </value>
        public PrivaVia.ErrorHandling.PdfConverterException ConverterException
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [restart required].
        /// </summary>
        /// <value>
        /// <c>true</c> if [restart required]; otherwise, <c>false</c>.
        /// </value>
        public bool RestartRequired { get; set; }

        #endregion

    }
}
