/*
 * Maps between ButtonActionEntity and the ButtonAction DTO: a projection for queries, a copy of
 * DTO values onto an entity, and a key predicate that finds the entity for a DTO by
 * ButtonSerialNumber.
 */
using System.Linq.Expressions;
using CloudDAL.Adapter54.EntityClasses;
using CloudDTO.Admin.DtoClasses;

namespace CloudDTO.Admin.Persistence
{
    /// <summary>
    /// Projects ButtonActionEntity rows to ButtonAction and writes a ButtonAction back to its entity.
    /// </summary>
    public static partial class ButtonActionPersistence
    {
        public static IQueryable<ButtonAction> ProjectToButtonAction(this IQueryable<ButtonActionEntity> baseQuery) =>
            baseQuery.Select(p => new ButtonAction { ButtonSerialNumber = p.ButtonSerialNumber, CustomerId = p.CustomerId });

        public static void UpdateFromButtonAction(this ButtonActionEntity toUpdate, ButtonAction dto)
        {
            toUpdate.ButtonSerialNumber = dto.ButtonSerialNumber;
            toUpdate.CustomerId = dto.CustomerId;
        }

        /// <summary>
        /// The DTO is captured, so its serial number is read when the query runs, not when the
        /// predicate is built.
        /// </summary>
        public static Expression<Func<ButtonActionEntity, bool>> CreatePkPredicate(this ButtonAction dto) =>
            p => p.ButtonSerialNumber == dto.ButtonSerialNumber;
    }
}
