/*
 * Helpers over entity sets that allocate the next int id and look up an entity by id, either
 * throwing or returning null when no entity matches.
 */
namespace callerio.biOnyx.Mobile.Core.LocalMode.DataModel
{
    using System.Collections.Generic;
    using System.Linq;
    using callerio.biOnyx.Mobile.Core.LocalMode.DataModel.Base;

    public static class LocalModeDataModelExtensionMethods
    {
        public static int NextId<T>(this IEnumerable<T> entityCollection)
            where T : EntityModel<int>
        {
            // DefaultIfEmpty turns an empty set into a single 0, so the first id is 1. Ids {3, 7}
            // give 8, and gaps below the maximum are never reused.
            return entityCollection.Select(x => x.Id).DefaultIfEmpty().Max() + 1;
        }

        public static TEntity Find<TEntity, TId>(this ISet<TEntity> entityCollection, TId entityId)
            where TEntity : EntityModel<TId>
        {
            TEntity entity = entityCollection.TryFind(entityId);

            if (entity == null)
            {
                // A missing entity, including the case of a null set, becomes a
                // LocalModeDataModelException instead of a null return.
                throw LocalModeDataModelException.NotFound<TEntity>();
            }

            return entity;
        }

        public static TEntity TryFind<TEntity, TId>(this ISet<TEntity> entityCollection, TId entityId)
            where TEntity : EntityModel<TId>
        {
            if (entityCollection == null)
            {
                return null;
            }

            // This is a linear scan that compares ids with object.Equals, not a hash lookup on the
            // set, so the first entity with a matching id wins.
            return entityCollection.FirstOrDefault(x => Equals(x.Id, entityId));
        }
    }
}
