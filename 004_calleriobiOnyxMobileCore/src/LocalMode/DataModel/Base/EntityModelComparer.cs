/*
 * Singleton comparer behind EntityModel equality. Two entities match when both are null, or when
 * they have the same runtime type and equal Ids. The hash combines the runtime type and the Id, so
 * equal entities hash alike.
 */
using System;
using System.Collections.Generic;

namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base
{
	public sealed class EntityModelComparer<TId> : IEqualityComparer<EntityModel<TId>>
	{
		public static EntityModelComparer<TId> Instance { get; } = new EntityModelComparer<TId>();

		private EntityModelComparer() { }

		public bool Equals(EntityModel<TId>? x, EntityModel<TId>? y)
		{
			if (x is null)
			{
				return y is null;
			}
			if (y is null)
			{
				return false;
			}

			var typeX = x.GetType();
			var typeY = y.GetType();

			if (typeX != typeY)
			{
				return false;
			}

			return Equals(x.Id, y.Id);
		}

		public int GetHashCode(EntityModel<TId>? obj)
		{
			return obj is null ? 0 : HashCode.Combine(obj.GetType().GetHashCode(), obj.Id?.GetHashCode());
		}
	}
}
