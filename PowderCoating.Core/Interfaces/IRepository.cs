/*
 * Declares the asynchronous data-access contract for entities derived from BaseEntity: lookups by
 * id or predicate, counts and existence checks, adds, updates, hard and soft deletes, and paged
 * reads. Query methods take an ignoreQueryFilters flag defaulting to false and a params array of
 * include expressions, so callers can omit both.
 */
using System.Linq.Expressions;
using PowderCoating.Core.Entities;

namespace PowderCoating.Core.Interfaces
{
    /// <summary>
    /// The BaseEntity constraint rules out types such as StripeWebhookEvent and TermsAcceptance,
    /// which don't derive from it.
    /// </summary>
    public interface IRepository<T> where T : BaseEntity
    {
        // Single record queries
        Task<T?> GetByIdAsync(int id, bool ignoreQueryFilters = false, params Expression<Func<T, object>>[] includes);

        // Multiple records queries
        Task<IEnumerable<T>> GetAllAsync(bool ignoreQueryFilters = false, params Expression<Func<T, object>>[] includes);
        Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> predicate, bool ignoreQueryFilters = false, params Expression<Func<T, object>>[] includes);
        Task<T?> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate, bool ignoreQueryFilters = false, params Expression<Func<T, object>>[] includes);
        Task<bool> AnyAsync(Expression<Func<T, bool>> predicate, bool ignoreQueryFilters = false);
        /// <summary>
        /// The predicate is optional here, defaulting to null, unlike FindAsync and AnyAsync.
        /// </summary>
        Task<int> CountAsync(Expression<Func<T, bool>>? predicate = null, bool ignoreQueryFilters = false);

        // Add operations
        Task<T> AddAsync(T entity);
        Task<IEnumerable<T>> AddRangeAsync(IEnumerable<T> entities);

        // Update operations
        Task UpdateAsync(T entity);
        Task UpdateRangeAsync(IEnumerable<T> entities);

        // Delete operations
        Task DeleteAsync(T entity);
        /// <summary>
        /// Hard and soft delete each come as an entity overload and an id overload.
        /// </summary>
        Task DeleteAsync(int id);
        Task DeleteRangeAsync(IEnumerable<T> entities);

        // Soft delete operations
        Task SoftDeleteAsync(T entity);
        Task SoftDeleteAsync(int id);

        // Pagination support
        Task<(IEnumerable<T> Items, int TotalCount)> GetPagedAsync(
            int pageNumber,
            int pageSize,
            Expression<Func<T, bool>>? filter = null,
            Func<IQueryable<T>, IOrderedQueryable<T>>? orderBy = null,
            params Expression<Func<T, object>>[] includes);
    }
}
