/*
 * Adds DeleteAll to an ObjectSet, which marks each given entity for deletion after copying the
 * sequence to an array; nothing is saved here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Objects;


// ReSharper disable once CheckNamespace
namespace ralvaTra.Signum.Server
{
  internal static class EntityExstensions
  {
    public static void DeleteAll<TEntity>(this ObjectSet<TEntity> objectSet, IEnumerable<TEntity> toDelete) where TEntity : class
    {
      var entities = toDelete.ToArray();
      for (int i = 0; i < entities.Length; i++)
      {
        objectSet.DeleteObject(entities[i]);
      }

    }
  }

}
