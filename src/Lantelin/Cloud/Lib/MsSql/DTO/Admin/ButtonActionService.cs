/*
 * Reads, saves and deletes button action rows through LLBLGen, mapping entities to ButtonAction
 * DTOs and wrapping every outcome in a Result. Reads are cached for 120 seconds, tagged with the
 * class name. Save and Delete purge that tag after a successful write, so later reads see fresh
 * data. Writes also publish an update message over Ably, keyed by the button serial number. Any
 * exception is logged by its message only and becomes an UnexpectedResult.
 */
using System.Collections.Generic;
using Lantelin.Cloud.Core.Results;
using CloudDAL.Adapter54.DatabaseSpecific;
using CloudDAL.Adapter54.EntityClasses;
using CloudDAL.Adapter54.HelperClasses;
using CloudDAL.Adapter54.Linq;
using CloudDTO.Admin.DtoClasses;
using CloudDTO.Admin.Persistence;
using Microsoft.Extensions.Logging;
using SD.LLBLGen.Pro.LinqSupportClasses;
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace Lantelin.Cloud.Lib.MsSql.DTO.Admin
{
	public class ButtonActionService
	{
		private readonly ILogger _logger;
		public ButtonActionService(ILoggerFactory logger)
		{
			_logger = logger.CreateLogger(GetType().FullName);
		}
		public async Task<Result<List<CloudDTO.Admin.DtoClasses.ButtonAction>>> GetAll(int? CustomerId = null)
		{
			List<CloudDTO.Admin.DtoClasses.ButtonAction> entities;
			try
			{
				using var adapter = new DataAccessAdapter();
				var metaData = new LinqMetaData(adapter);
				// A null CustomerId makes the second condition true for every row, so actions for
				// all customers are returned. A value limits the list to that customer's rows.
				entities = await metaData.ButtonAction.Where(_ => _.CustomerId == CustomerId || CustomerId == null).ProjectToButtonAction().CacheResultset(120, this.GetType().Name).ToListAsync();
			}
			catch (System.Exception e)
			{
				_logger.LogError(e.Message);
				return new UnexpectedResult<List<CloudDTO.Admin.DtoClasses.ButtonAction>>();
			}

			return new SuccessResult<List<CloudDTO.Admin.DtoClasses.ButtonAction>>(entities);
		}

		public async Task<Result<CloudDTO.Admin.DtoClasses.ButtonAction>> Get(string ButtonSerialNumber)
		{
			CloudDTO.Admin.DtoClasses.ButtonAction entity;
			try
			{
				using var adapter = new DataAccessAdapter();
				var metaData = new LinqMetaData(adapter);
				// When no row has this serial number, the result is a SuccessResult holding null
				// rather than a failure.
				entity = await metaData.ButtonAction.Where(u => u.ButtonSerialNumber == ButtonSerialNumber).ProjectToButtonAction().CacheResultset(120, this.GetType().Name).FirstOrDefaultAsync();

			}
			catch (System.Exception e)
			{
				_logger.LogError(e.Message);
				return new UnexpectedResult<CloudDTO.Admin.DtoClasses.ButtonAction>();
			}

			return new SuccessResult<CloudDTO.Admin.DtoClasses.ButtonAction>(entity);
		}


		public async Task<Result<CloudDTO.Admin.DtoClasses.ButtonAction>> Save(CloudDTO.Admin.DtoClasses.ButtonAction item)
		{
			if (item == null) return new InvalidResult<CloudDTO.Admin.DtoClasses.ButtonAction>("Nothing to save");
			try
			{
				using var adapter = new DataAccessAdapter();
				var metaData = new LinqMetaData(adapter);
				// Looks up the existing row by the DTO's primary key. When none is found, a new
				// entity is created, so Save handles both insert and update.
				var entity = metaData.ButtonAction?.FirstOrDefault(item.CreatePkPredicate());
				if (entity == null)
				{
					entity = new ButtonActionEntity();
				}
				
				entity.UpdateFromButtonAction(item);
				await adapter.SaveEntityAsync(entity).ConfigureAwait(false);
				if (!string.IsNullOrEmpty(entity.ButtonSerialNumber))
				{
					// Re-reads the stored row so the returned DTO shows saved values. With an
					// empty serial number, the caller's own item is returned instead.
					item = metaData.ButtonAction.Where(_ => _.ButtonSerialNumber == entity.ButtonSerialNumber).ProjectToButtonAction().FirstOrDefault();
				}
				
				CloudRealTime.Ably.Publish("ButtonActionEntity",item.ButtonSerialNumber, new CloudRealTimeMessage.EntityUpdateRealTimeMessage {Id = -1, FieldId="ButtonSerialNumber", Action="Add"});
			}
			catch (System.Exception e)
			{
				_logger.LogError(e.Message);
				return new UnexpectedResult<CloudDTO.Admin.DtoClasses.ButtonAction>();
			}

			// Reached only when saving and publishing both succeeded. A failed save leaves the
			// cached results in place.
			CacheController.PurgeResultsets(GetType().Name);
			return new SuccessResult<CloudDTO.Admin.DtoClasses.ButtonAction>(item);
		}
		
		public async Task<Result<CloudDTO.Admin.DtoClasses.ButtonAction>> Delete(string ButtonSerialNumber)
		{
			try
			{
				using var adapter = new DataAccessAdapter();
				// Deletes by serial number directly in the database without fetching the row
				// first. Zero matching rows still counts as success.
				await adapter.DeleteEntitiesDirectlyAsync(typeof(ButtonActionEntity),new RelationPredicateBucket(ButtonActionFields.ButtonSerialNumber.Equal(ButtonSerialNumber))).ConfigureAwait(false);
				CloudRealTime.Ably.Publish("ButtonActionEntity",ButtonSerialNumber, new CloudRealTimeMessage.EntityUpdateRealTimeMessage {Id = -1, FieldId="ButtonSerialNumber", Action="Delete"});
			}
			catch (System.Exception e)
			{
				_logger.LogError(e.Message);
				return new UnexpectedResult<CloudDTO.Admin.DtoClasses.ButtonAction>();
			}
			CacheController.PurgeResultsets(GetType().Name);
			return new SuccessCommand<CloudDTO.Admin.DtoClasses.ButtonAction>();
		}
	}
}
