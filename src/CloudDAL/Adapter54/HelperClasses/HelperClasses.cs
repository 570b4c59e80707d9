/*
 * Declares the entity collection type and static field descriptors naming the key columns of
 * ButtonActionEntity and BillingSmsEntity, each property building a new EntityField2 on every
 * read.
 */
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CloudDAL.Adapter54.HelperClasses
{
    public class EntityCollection<TEntity> : EntityCollectionBase2<TEntity> where TEntity : EntityBase2
    {
    }

    public static class ButtonActionFields
    {
        public static EntityField2 ButtonSerialNumber => new(nameof(ButtonSerialNumber), typeof(string), true);
    }

    public static class BillingSmsFields
    {
        public static EntityField2 BillingSmsId => new(nameof(BillingSmsId), typeof(int), true);
    }
}
