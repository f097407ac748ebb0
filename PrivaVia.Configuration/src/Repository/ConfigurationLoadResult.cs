using System;
using PrivaVia.Configuration.Domain;

namespace PrivaVia.Configuration.Repository
{
  public class ConfigurationLoadResult
  {
    public ConfigurationLoadResult(ConfigurationCollection config)
    {
      Configuration = config;
    }

    public ConfigurationLoadResult(Exception exception, string path)
    {
      Exception = exception;
      Path = path;
    }

    public ConfigurationCollection Configuration { get; set; }

    /// <summary>
    /// The exception thrown when trying to load the file.
    /// </summary>
    public Exception Exception { get; set; }

    /// <summary>
    /// The path of the file which we failed to load.
    /// </summary>
    public string Path { get; set; }

    /// <summary>
    /// True if this file was loaded.
    /// </summary>
    public bool Success { get { return Configuration != null; } }

    /// <summary>
    /// If Success == false, this property contains the error message as text.
    /// </summary>
    public string ErrorMessage
    {
      get
      {
        // Callers must check Success first; otherwise this returns null.
        if (Success) return null;

        var exceptionToShow = this.Exception;

        // Only the innermost exception's message is shown, since loader errors are often wrapped;
        // e.g. a parse error inside a load error shows just the parse error.
        while (exceptionToShow.InnerException != null)
          exceptionToShow = exceptionToShow.InnerException;

        return string.Format
          ("Error loading file '{0}':{2}{1}",
           Path, exceptionToShow.Message, Environment.NewLine);
      }
    }
  }
}
