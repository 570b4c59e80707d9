/*
 * Turns an LLBLGen entity into an audit record. GetChanges walks the entity's fields once, keeps
 * the primary key's current value as a string, and lists each changed non-key field with its
 * database value and its current value.
 */
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace Lantelin.Cloud.Lib.MsSql.Audit
{
    public class ShowDiff
    {
        public class AuditInfo
        {
            public string PrimaryKeyValue { get; set; }
            public List<Changes> Changes { get; set; } = [];
        }

        public class Changes
        {
            public string Name { get; set; }
            public object OldValue { get; set; }
            public object NewValue { get; set; }
        }

        public static AuditInfo GetChanges(IEntity2 entity)
        {
            var auditInfo = new AuditInfo();
            foreach (var field in entity.Fields)
            {
                if (field.IsPrimaryKey)
                {
                    // With a composite key, each key field overwrites the one before it, so only
                    // the last key field's value remains.
                    auditInfo.PrimaryKeyValue = field.CurrentValue?.ToString();
                }
                else if (field.IsChanged && !field.IsPrimaryKey)
                {
                    auditInfo.Changes.Add(new Changes {Name = field.Name, OldValue = field.DbValue, NewValue = field.CurrentValue});
                }
            }

            return auditInfo;
        }
    }
}
