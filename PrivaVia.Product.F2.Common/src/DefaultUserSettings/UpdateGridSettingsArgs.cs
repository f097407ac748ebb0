/*
 * Carries grid settings to save and whether they apply to all users.
 */
using System;
using PrivaVia.Product.F2.Common.GridSettings;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class UpdateGridSettingsArgs
{
    public GridSettingsDTO GridSettings { get; set; }
    public bool ForAllUsers { get; set; }

    /// <summary>
    /// Serialization only.
    /// </summary>
    [Obsolete("For serialization only")]
    public UpdateGridSettingsArgs()
    {
            
    }
        
    public UpdateGridSettingsArgs(GridSettingsDTO gridSettings, bool forAllUsers)
    {
        // Throws ArgumentNullException for null grid settings; only the parameterless constructor
        // can leave them null.
        GridSettings = gridSettings ?? throw new ArgumentNullException(nameof(gridSettings));
        ForAllUsers = forAllUsers;
    }
}
