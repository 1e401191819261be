/*
 * Defines the exception for local-mode data model errors: the usual constructors, plus two factory
 * helpers that build messages from a type's name and return the exception for the caller to throw.
 */
using System;

namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
   [Serializable]
   public sealed class LocalModeDataModelException : Exception
   {
      public LocalModeDataModelException()
      {
      }

      public LocalModeDataModelException(string message)
         : base(message)
      {
      }

      public LocalModeDataModelException(string message, Exception innerException)
         : base(message, innerException)
      {
      }

      /// <summary>
      /// Deserialization constructor; it is private because the class is sealed.
      /// </summary>
      private LocalModeDataModelException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
         : base(info, context)
      {
      }

      /// <summary>
      /// For example, NotFound&lt;Order&gt;() gives "Order not found."
      /// </summary>
      internal static Exception NotFound<T>()
      {
         return new LocalModeDataModelException(typeof(T).Name + " not found.");
      }

      /// <summary>
      /// Only T's name and propertyName go into the message, so InvalidDto(order, "Id") gives
      /// "Order.Id is invalid."
      /// </summary>
      internal static Exception InvalidDto<T>(T dto, string propertyName)
      {
         return new LocalModeDataModelException(typeof(T).Name + "." + propertyName + " is invalid.");
      }
   }
}
