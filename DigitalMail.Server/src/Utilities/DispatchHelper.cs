/*
 * Holds a log4net logger per closed generic type, shared with subclasses.
 */
using PrivaVia.Database;
using log4net;
using Ramone;
using Tavis.UriTemplates;

namespace DigitalMail.Server.Utilities;

public class DispatchHelper<T> where T : class
  {
    protected static readonly ILog Logger = LogManager.GetLogger(typeof(DispatchHelper<T>));
  }
