using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CloudDAL.Adapter54.EntityClasses
{
    /// <summary>
    /// Base of every entity class. Each property of an entity reads and writes its entity field.
    /// </summary>
    public abstract partial class CommonEntityBase : EntityBase2
    {
    }
}
