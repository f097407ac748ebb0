using System;

using Rebus.Logging;

namespace PrivaVia.Rebus
{
    public class RebusLoggerFactory : AbstractRebusLoggerFactory
    {
        #region IRebusLoggerFactory Members

        protected override ILog GetLogger(Type type)
        {
            // The type is ignored; every logger shares this factory.
            return new RebusLogger(this);
        }

        /// <summary>
        /// This is a hack that allows to render warning and events messages. It was originally an protected method, but an overload for
        /// an object[] was needed.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="objs"></param>
        /// <returns></returns>
        public string RenderMessage(string format, object[] objs)
        {
            // Exposes the protected RenderString to RebusLogger.
            return RenderString(format, objs);
        }

        #endregion IRebusLoggerFactory Members
    }
}
