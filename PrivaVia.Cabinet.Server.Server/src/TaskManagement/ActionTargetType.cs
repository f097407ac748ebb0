/*
 * Action target kinds; OBSOLETE0 and OBSOLETE3 keep their slots, so Form stays 1 and MatterTask
 * stays 4.
 */
namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public enum ActionTargetType
    {
        OBSOLETE0,
        Form,
        Case,
        OBSOLETE3,
        MatterTask,
        Dossier
    }
}
