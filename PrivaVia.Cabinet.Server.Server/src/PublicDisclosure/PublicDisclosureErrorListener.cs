/*
 * Receives StringTemplate error callbacks and writes each category to the log at Warn level, with
 * a prefix naming that category. None of the methods throws.
 */
using Antlr4.StringTemplate;
using Antlr4.StringTemplate.Misc;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.PublicDisclosure
{
	public class PublicDisclosureErrorListener : ITemplateErrorListener
	{
		protected static readonly ILog Logger = LogManager.GetLogger(typeof(PublicDisclosureErrorListener));
		public void CompiletimeError(TemplateMessage msg)
		{
            Logger.Warn("StringTemplate Compiletime Error: " + msg);
		}

		public void IOError(TemplateMessage msg)
		{
            Logger.Warn("StringTemplate IO Error: " + msg);
		}

		public void InternalError(TemplateMessage msg)
		{
            Logger.Warn("StringTemplate Internal Error: " + msg);
		}

		public void RuntimeError(TemplateMessage msg)
		{
            Logger.Warn("StringTemplate Runtime Error: " + msg);
		}
	}
}
