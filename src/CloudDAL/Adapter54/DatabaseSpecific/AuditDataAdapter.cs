/*
 * Writes an audit record for each single-entity insert, update and delete by hooking the adapter's
 * save and delete completion callbacks. Each record holds the time, action type, entity name, key
 * value, the caller given to the constructor and a JSON object of field values, and is saved
 * through this same adapter. Bulk direct updates and deletes are refused because they carry no
 * entity to read fields from.
 */
using System;
using System.Collections.Generic;
using Lantelin.Cloud.Lib.MsSql.Enums;
using SD.LLBLGen.Pro.ORMSupportClasses;
using CloudDAL.Adapter54;
using CloudDAL.Adapter54.EntityClasses;
using Newtonsoft.Json;

namespace CloudDAL.Adapter54.DatabaseSpecific
{
    public class AuditDataAdapter : DataAccessAdapter
    {
        /// <summary>
        /// Caller identity fixed per adapter instance and copied into every audit record it writes.
        /// </summary>
        private string _changedBy;

        public AuditDataAdapter(string ChangedBy)
            : base()
        {
            _changedBy = ChangedBy;
        }

        protected override void OnDeleteEntitiesDirectly(IActionQuery deleteQuery)
        {
            throw new NotImplementedException("Audit info cannot be implemented this way (no entity is passed).");
        }

        protected override void OnUpdateEntitiesDirectly(IActionQuery updateQuery)
        {
            throw new NotImplementedException("Audit info cannot be implemented this way (no entity is passed).");
        }

        protected override void OnSaveEntityComplete(IActionQuery saveQuery, IEntity2 entityToSave)
        {
            // Skipping audit entities stops the audit save below from re-entering this callback
            // and auditing itself endlessly.
            if (! (entityToSave is AuditInfoEntity))
                if (entityToSave.IsNew)
                    AuditInfo(entityToSave, AuditInfoActionTypeEnum.Insert);
                else
                    AuditInfo(entityToSave, AuditInfoActionTypeEnum.Update);

            base.OnSaveEntityComplete(saveQuery, entityToSave);
        }

        protected override void OnDeleteEntityComplete(IActionQuery deleteQuery, IEntity2 entityToDelete)
        {
            AuditInfo(entityToDelete, AuditInfoActionTypeEnum.Delete);

            base.OnDeleteEntityComplete(deleteQuery, entityToDelete);
        }

        private void AuditInfo(SD.LLBLGen.Pro.ORMSupportClasses.IEntity2 entity, AuditInfoActionTypeEnum auditInfoActionTypeEnum)
        {
            // Entities are excluded by name string, so a renamed entity would start being audited.
            if (entity.LLBLGenProEntityName != "CoreCdrEntity"
                && entity.LLBLGenProEntityName != "BillingCallEntity"
                && entity.LLBLGenProEntityName != "BillingDataEntity"
                && entity.LLBLGenProEntityName != "BillingOfflEntity"
                && entity.LLBLGenProEntityName != "BillingSmsEntity"
                && entity.LLBLGenProEntityName != "BillingTrafficEntity"
            )
            {
                var auditInfoEntity = new AuditInfoEntity();
                auditInfoEntity.ActionDateTime = DateTime.Now;
                auditInfoEntity.AuditActionTypeId = (int)auditInfoActionTypeEnum;
                auditInfoEntity.AffectedEntityName = entity.LLBLGenProEntityName;
                auditInfoEntity.ChangedBy = _changedBy;

                var actionDic = new Dictionary<string, object>();
                foreach (var field in entity.Fields)
                {
                    if (field.IsPrimaryKey)
                    {
                        // With a composite key the key fields' values are joined with commas.
                        auditInfoEntity.PrimaryKeyValue = (auditInfoEntity.PrimaryKeyValue == null ? "" : auditInfoEntity.PrimaryKeyValue + ",") + field.CurrentValue.ToString();
                        continue;
                    }

                    // Deletes record only the key, leaving ActionData as an empty JSON object.
                    if (AuditInfoActionTypeEnum.Delete == auditInfoActionTypeEnum) continue;

                    // Updates keep only changed fields: changing Name but not Age stores just
                    // Name.
                    if (auditInfoActionTypeEnum == AuditInfoActionTypeEnum.Update && !field.IsChanged)
                    {
                        continue;
                    }

                    if (!field.IsPrimaryKey)
                        actionDic.Add(field.Name, field.CurrentValue);
                }

                auditInfoEntity.ActionData = JsonConvert.SerializeObject(actionDic);

                // Saves without refetching and without recursing into related entities.
                SaveEntity(auditInfoEntity, false, false);
            }
        }
    }
}
