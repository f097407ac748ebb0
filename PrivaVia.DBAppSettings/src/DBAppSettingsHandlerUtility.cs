namespace PrivaVia.DBAppSettings;

public static class DBAppSettingsHandlerUtility
{
    /// <summary>
    /// Helper method to select the best matching setting for a given targetKey.
    /// </summary>
    /// <typeparam name="T">Type of the settings list.</typeparam>
    /// <param name="settings">List of settings retrieved from the database.</param>
    /// <param name="targetKey">The specific targetKey to look for.</param>
    /// <returns>The best matching setting for the given targetKey or null if not found.</returns>
    public static T? SelectSetting<T>(List<T> settings, string? targetKey)
        where T : class, IGotTargetKey
    {
        // Build candidate target keys from most specific to most general
        var candidates = new List<string?>(6);

        // A null key skips straight to the universal fallback, where only rows with a null
        // TargetKey match.
        if (targetKey != null)
        {
            candidates.Add(targetKey);

            // Only the first '@' matters: with "A@B@C", parts[1] is "B" and the trailing "@C" is
            // ignored.
            var parts = targetKey.Split('@');
            // A key without '@' stays a single candidate, so it never falls back to a
            // database-only match.
            if (parts.Length > 1)
            {
                // "SERVER@" - server with empty DB
                candidates.Add(parts[0] + "@");

                // "SERVER" - server only (server-level setting)
                candidates.Add(parts[0]);

                // "@DATABASE" - database without server
                candidates.Add("@" + parts[1]);

                // "DATABASE" - database only
                candidates.Add(parts[1]);
            }
        }

        // null - universal fallback
        candidates.Add(null);

        // Check each candidate in priority order
        foreach (var matchKey in candidates)
        {
            // Keys compare case-insensitively; when several rows match one candidate, list order
            // decides, so the first one read wins.
            var result = settings.FirstOrDefault(s => string.Equals(s.TargetKey, matchKey, StringComparison.OrdinalIgnoreCase));
            if (result != null)
                return result;
        }

        // Reached only when there is neither a matching key nor a row with a null TargetKey.
        return null;
    }
}
