using System;


namespace PrivaVia.Cabinet.Server.Server.DelayedTimerActions
{
    /// <summary> This class defines the weekdays used in the view date calculating. </summary>
    [Flags]
    public enum FlagsDayOfWeek
    {
        /// <summary>
        /// Zero means no day selected; as a flags value it cannot be tested with HasFlag, since any
        /// value has every bit of zero set.
        /// </summary>
        None =0,
        /// <summary> Variable representing sunday. </summary>
        Sunday = 1,
        /// <summary> Variable representing monday. </summary>
        Monday = 2,
        /// <summary> Variable representing tuesday. </summary>
        Tuesday = 4,
        /// <summary> Variable representing wednesday. </summary>
      Wednesday = 8,
        /// <summary> Variable representing thursday. </summary>
        Thursday = 16,
        /// <summary> Variable representing friday. </summary>
        Friday = 32,
        /// <summary> Variable representing saturday. </summary>
        Saturday = 64
    }
}
