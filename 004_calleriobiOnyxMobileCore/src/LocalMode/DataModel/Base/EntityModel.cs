/*
 * Base for entities identified by an Id. Equality and hashing are delegated to
 * EntityModelComparer, so two instances match only when their runtime type and Id agree.
 * Validate() runs RecursiveEntityModelValidator over the whole object graph, and a default Id is
 * rejected.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base
{
	public abstract class EntityModel<TId> : System.IEquatable<EntityModel<TId>>, IValidatableObject
	{
		[Required]
		public TId Id { get; }

		protected EntityModel(TId id)
		{
			this.Id = id;
		}

		public virtual bool Equals(EntityModel<TId> other)
		{
			return EntityModelComparer<TId>.Instance.Equals(this, other);
		}

		public override bool Equals(object obj)
		{
			if (obj is null)
			{
				return false;
			}

			return obj is EntityModel<TId> entityObj && Equals(entityObj);
		}

		public override int GetHashCode()
		{
			return EntityModelComparer<TId>.Instance.GetHashCode(this);
		}

		public void Validate()
		{
			new RecursiveEntityModelValidator().Validate(this);
		}

		public virtual IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
		{
			// A default Id, such as 0 for int or null for string, counts as unset here.
			if (Equals(this.Id, default(TId)))
			{
				yield return new ValidationResult($"{nameof(this.Id)} must not be equal to the default value '{default(TId)}' of type {typeof(TId)}.");
			}
		}
	}
}
