/*
 * Validates an object graph against data annotations and throws one ValidationException listing
 * every failure. The public Validate hands the root to the private Validate, which runs
 * Validator.TryValidateObject on a node. It then descends into the node's collection items or its
 * public properties and fields, growing a display path such as Door.Relays[2].Name. Values of the
 * listed simple types and of enums are leaves and are not validated themselves. Failures are
 * turned into "path: message" lines, which are deduplicated and sorted before being joined.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base
{
	public sealed class RecursiveEntityModelValidator
	{
		/// <summary>
		/// A property declared as int? is not listed here, but the boxed int it holds is still
		/// skipped, because the private Validate checks the runtime type.
		/// </summary>
		private static readonly HashSet<Type> SkipRecurisveValidationFor = new HashSet<Type>
        {
            typeof(bool),

            typeof(sbyte),
            typeof(byte),

            typeof(short),
            typeof(ushort),

            typeof(int),
            typeof(uint),

            typeof(long),
            typeof(ulong),

            typeof(nint),
            typeof(nuint),

            typeof(float),
            typeof(double),
            typeof(decimal),

            typeof(char),

            typeof(string),

            typeof(DateTime),
            typeof(DateTimeOffset),
            typeof(TimeSpan),

            typeof(DateTime),

            typeof(Guid),

            typeof(Uri)
        };

		public void Validate(object? value)
		{
			if (value is null)
			{
				return;
			}

			// DisplayName starts as the root's type name and is the prefix of every path.
			var validationContext = new ValidationContext(value) { DisplayName = value.GetType().Name };

			// A result naming no member is reported under the root name, so the unsupported-type
			// result for a nested node shows only the root type name. A result with member Door.Id
			// and message M becomes "Door.Id: M".
			var validationErrorLines = Validate(value, validationContext)
				.Where(x => !Equals(x, ValidationResult.Success))
				.SelectMany(x => (x.MemberNames.DefaultIfEmpty(validationContext.DisplayName)).Select(y => $"{y}: {x.ErrorMessage}"))
				.Distinct()
				.OrderBy(x => x)
				.ToList();

			if (validationErrorLines.Count > 0)
			{
				throw new ValidationException(string.Join(System.Environment.NewLine, validationErrorLines));
			}
		}

		private IEnumerable<ValidationResult> Validate(object? value, ValidationContext validationContext)
		{
			if (value is null)
			{
				yield return new ValidationResult("Value is null.");
				yield break;
			}

			var type = value.GetType();

			if (SkipRecurisveValidation(type))
			{
				yield break;
			}

			// Any other type is reported, but its validation and descent still go on below.
			if (!IsEntityModel(type) && !typeof(IEnumerable).IsAssignableFrom(type) && !typeof(IValidatableObject).IsAssignableFrom(type))
			{
				yield return new ValidationResult($"Type '{type.FullName}' is not derived from '{typeof(EntityModel<>).FullName}' or '{typeof(IEnumerable)}' and does not implement '{typeof(IValidatableObject)}'.");
			}

			var validationResults = new List<ValidationResult>();

			// With validateAllProperties every attribute is checked, not only Required. An
			// IValidatableObject's own Validate runs only when those checks pass.
			Validator.TryValidateObject(value, validationContext, validationResults, validateAllProperties: true);

			foreach (var validationResult in validationResults)
			{
				// Each member name is prefixed with the node's path, so Id under Door.Relays[0]
				// becomes Door.Relays[0].Id.
				yield return new ValidationResult(
					validationResult.ErrorMessage,
					(validationResult.MemberNames.Select(x => $"{validationContext.DisplayName}.{x}")).DefaultIfEmpty(validationContext.DisplayName)
				);
			}

			// A collection has its items validated, but not its own properties or fields.
			if (value is IEnumerable enumerable && value is not string)
			{
				foreach (var validationResult in ValidateItems(enumerable, validationContext))
				{
					yield return validationResult;
				}
			}
			else
			{
				foreach (var validationResult in ValidateMembers(type, value, validationContext))
				{
					yield return validationResult;
				}
			}
		}

		/// <summary>
		/// The index advances for null items too, which are passed over without an error, so [3] is
		/// the item's position in enumeration order.
		/// </summary>
		private IEnumerable<ValidationResult> ValidateItems(IEnumerable enumerable, ValidationContext validationContext)
		{
			var index = 0;

			foreach (var item in enumerable)
			{
				if (item is not null)
				{
					var itemRef = item;
					var itemValidationContext = new ValidationContext(item)
					{
						DisplayName = validationContext.DisplayName + $"[{index}]"
					};

					foreach (var validationResult in Validate(itemRef, itemValidationContext))
					{
						yield return validationResult;
					}
				}

				index++;
			}
		}

		private IEnumerable<ValidationResult> ValidateMembers(Type type, object? value, ValidationContext validationContext)
		{
			// Indexers are left out because GetValue would need index arguments for them.
			var publicInstancePropertiesWithoutIndexes = type
				.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(x => x.GetIndexParameters().Length == 0);

			foreach (var property in publicInstancePropertiesWithoutIndexes)
			{
				// Skipping is judged on the declared type here, and null values are passed over
				// without an error.
				if (SkipRecurisveValidation(property.PropertyType))
				{
					continue;
				}

				var propertyValue = property.GetValue(value);

				if (propertyValue is not null)
				{
					var propertyValueRef = propertyValue;
					var propertyValidationContext = new ValidationContext(propertyValue)
					{
						DisplayName = validationContext.DisplayName + $".{property.Name}"
					};

					foreach (var validationResult in Validate(propertyValueRef, propertyValidationContext))
					{
						yield return validationResult;
					}
				}
			}

			var publicInstanceFields = type.GetFields(BindingFlags.Instance | BindingFlags.Public);

			foreach (var field in publicInstanceFields)
			{
				if (SkipRecurisveValidation(field.FieldType))
				{
					continue;
				}

				var fieldValue = field.GetValue(value);

				if (fieldValue is not null)
				{
					var fieldValueRef = fieldValue;
					var fieldValidationContext = new ValidationContext(fieldValue)
					{
						DisplayName = validationContext.DisplayName + $".{field.Name}"
					};

					foreach (var validationResult in Validate(fieldValueRef, fieldValidationContext))
					{
						yield return validationResult;
					}
				}
			}
		}

		/// <summary>
		/// Only base types are checked, so a class deriving from EntityModel&lt;int&gt; at any
		/// depth matches.
		/// </summary>
		private static bool IsEntityModel(Type type)
		{
			var entityModelType = typeof(EntityModel<>);

			var currentType = type.BaseType;

			while (currentType is not null)
			{
				if (currentType.IsGenericType && currentType.GetGenericTypeDefinition() == entityModelType)
				{
					return true;
				}

				currentType = currentType.BaseType;
			}

			return false;
		}

		private static bool SkipRecurisveValidation(Type type)
		{
			// Enums are leaves whatever their underlying type.
			return type.IsEnum || SkipRecurisveValidationFor.Contains(type);
		}
	}
}
