/*
 * Extension method that gives a new DiversionEntity its starting values: empty calendar sync
 * identifiers, both flags off, and added and changed stamps set to "User" and the local time.
 */
using CloudDAL.Adapter54.EntityClasses;

namespace Lantelin.Cloud.Lib.MsSql.Defaults;

public static class Diversion
{
    /// <summary>
    /// Set default values for DiversionEntity
    /// </summary>
    public static void Default(this DiversionEntity entity)
    {
        // Entities loaded from the database are left untouched, so calling this on an existing
        // diversion keeps its audit stamps.
        if (entity.IsNew)
        {
            entity.CalandarSyncUniqueId = "";
            entity.CalandarSyncChangeKey = "";
            entity.KeepExtensionOpen = false;
            entity.Sensitiv = false;
            entity.AddedBy = "User";
            entity.AddedDate = DateTime.Now;
            entity.ChangeBy = "User";
            entity.ChangeDate = DateTime.Now;
        }
    }
}
