// Replacement of the maker's Talrenia.Common.EFCore module: the context contract and the set
// wrapper through which the accounting library reads and writes its records by interface type.
using System.Collections;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;

namespace Talrenia.Common.EFCore;

public interface IDbContext
{
    /// <summary>Name stamped on the audit fields of the records saved through the context.</summary>
    string UserName { get; set; }
    int SaveChanges();
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
    EntityEntry Add(object entity);
    EntityEntry Entry(object entity);
}

/// <summary>
/// A DbSet of an entity class seen as a query of one of its interfaces. Queries keep EF Core's
/// own provider, so every EF operator (async ones included) applies to them.
/// </summary>
public class GenericDbSet<T> : IQueryable<T> where T : class
{
    private readonly DbContext context;
    private readonly Type entityType;
    private readonly IQueryable<T> query;

    public GenericDbSet(DbContext context, Type entityType)
    {
        this.context = context;
        this.entityType = entityType;
        var set = (IQueryable)typeof(DbContext).GetMethod(nameof(DbContext.Set), Type.EmptyTypes)!
            .MakeGenericMethod(entityType).Invoke(context, null)!;
        query = set.Cast<T>();
    }

    public Type ElementType => query.ElementType;
    public Expression Expression => query.Expression;
    public IQueryProvider Provider => query.Provider;
    public IEnumerator<T> GetEnumerator() => query.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>A new, unattached entity.</summary>
    public T New() => (T)Activator.CreateInstance(entityType)!;

    public void Add(T entity) => context.Add(entity);
    public void AddRange(IEnumerable<T> entities) => context.AddRange(entities);
    public void Remove(T entity) => context.Remove(entity);
    public void RemoveRange(IEnumerable<T> entities) => context.RemoveRange(entities.ToList());
    public T Find(params object[] keyValues) => (T)context.Find(entityType, keyValues);
    public async ValueTask<T> FindAsync(params object[] keyValues) => (T)await context.FindAsync(entityType, keyValues);
    public IEntityType GetEntityType() => context.Model.FindEntityType(entityType);
}
