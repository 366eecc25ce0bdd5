/*
 * Builds every read from one IQueryable. Query chooses whether the context's global query filters
 * apply and adds the requested eager loads, then each read method ends it with its own LINQ
 * operator. Write methods only change change-tracker state on the DbSet and never touch the
 * database themselves. Both DeleteAsync(int) and SoftDeleteAsync(int) look up the entity through
 * GetByIdAsync, so they see only rows that the default filters let through.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using PowderCoating.Core.Entities;
using PowderCoating.Core.Interfaces;
using PowderCoating.Infrastructure.Data;

namespace PowderCoating.Infrastructure.Repositories
{
    /// <summary>
    /// Generic repository over the shared DbContext. It only stages changes: the UnitOfWork that
    /// owns the context saves them and disposes it.
    /// </summary>
    public class Repository<T> : IRepository<T> where T : BaseEntity
    {
        /// <summary>
        /// Taken once from the context in the constructor, so every method on this instance shares
        /// that context's change tracker.
        /// </summary>
        private readonly DbSet<T> _dbSet;

        public Repository(ApplicationDbContext context)
        {
            _dbSet = context.Set<T>();
        }

        /// <summary>
        /// Each include in the array is applied in order. An empty array leaves the base query
        /// unchanged, which is what AnyAsync and CountAsync pass.
        /// </summary>
        private IQueryable<T> Query(bool ignoreQueryFilters, Expression<Func<T, object>>[] includes)
        {
            IQueryable<T> query = ignoreQueryFilters ? _dbSet.IgnoreQueryFilters() : _dbSet;
            foreach (var include in includes)
            {
                query = query.Include(include);
            }
            return query;
        }

        /// <summary>
        /// Uses FirstOrDefaultAsync on the built query instead of DbSet.FindAsync, so that query
        /// filters and includes apply. This also means it always queries the database rather than
        /// returning an entity the context is already tracking.
        /// </summary>
        public async Task<T?> GetByIdAsync(int id, bool ignoreQueryFilters = false, params Expression<Func<T, object>>[] includes)
        {
            return await Query(ignoreQueryFilters, includes).FirstOrDefaultAsync(e => e.Id == id);
        }

        public async Task<IEnumerable<T>> GetAllAsync(bool ignoreQueryFilters = false, params Expression<Func<T, object>>[] includes)
        {
            return await Query(ignoreQueryFilters, includes).ToListAsync();
        }

        public async Task<IEnumerable<T>> FindAsync(Expression<Func<T, bool>> predicate, bool ignoreQueryFilters = false, params Expression<Func<T, object>>[] includes)
        {
            return await Query(ignoreQueryFilters, includes).Where(predicate).ToListAsync();
        }

        public async Task<T?> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate, bool ignoreQueryFilters = false, params Expression<Func<T, object>>[] includes)
        {
            return await Query(ignoreQueryFilters, includes).FirstOrDefaultAsync(predicate);
        }

        public async Task<bool> AnyAsync(Expression<Func<T, bool>> predicate, bool ignoreQueryFilters = false)
        {
            return await Query(ignoreQueryFilters, []).AnyAsync(predicate);
        }

        /// <summary>
        /// A null predicate counts every row the filters allow. Otherwise only rows that match the
        /// predicate are counted.
        /// </summary>
        public async Task<int> CountAsync(Expression<Func<T, bool>>? predicate = null, bool ignoreQueryFilters = false)
        {
            var query = Query(ignoreQueryFilters, []);
            return predicate == null ? await query.CountAsync() : await query.CountAsync(predicate);
        }

        public async Task<T> AddAsync(T entity)
        {
            await _dbSet.AddAsync(entity);
            return entity;
        }

        public async Task<IEnumerable<T>> AddRangeAsync(IEnumerable<T> entities)
        {
            // The input is materialized once, so a lazy sequence is enumerated a single time and
            // the caller gets back the same instances that were added.
            var list = entities.ToList();
            await _dbSet.AddRangeAsync(list);
            return list;
        }

        public Task UpdateAsync(T entity)
        {
            // Update attaches the entity and marks it Modified, so the next save writes every
            // column, not just the ones that changed.
            _dbSet.Update(entity);
            return Task.CompletedTask;
        }

        public Task UpdateRangeAsync(IEnumerable<T> entities)
        {
            _dbSet.UpdateRange(entities);
            return Task.CompletedTask;
        }

        public Task DeleteAsync(T entity)
        {
            _dbSet.Remove(entity);
            return Task.CompletedTask;
        }

        public async Task DeleteAsync(int id)
        {
            // Goes through default query filters, so a row that those filters hide is not found
            // and the call quietly does nothing, as it does for an unknown id.
            var entity = await GetByIdAsync(id);
            if (entity != null)
            {
                _dbSet.Remove(entity);
            }
        }

        public Task DeleteRangeAsync(IEnumerable<T> entities)
        {
            _dbSet.RemoveRange(entities);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Only sets IsDeleted and marks the entity for update, so the row stays in the table. How
        /// filtered reads treat it depends on the context's filters.
        /// </summary>
        public Task SoftDeleteAsync(T entity)
        {
            entity.IsDeleted = true;
            _dbSet.Update(entity);
            return Task.CompletedTask;
        }

        public async Task SoftDeleteAsync(int id)
        {
            var entity = await GetByIdAsync(id);
            if (entity != null)
            {
                await SoftDeleteAsync(entity);
            }
        }

        /// <summary>
        /// pageNumber is 1-based. Query filters always apply here, since ignoreQueryFilters is
        /// fixed to false.
        /// </summary>
        public async Task<(IEnumerable<T> Items, int TotalCount)> GetPagedAsync(
            int pageNumber,
            int pageSize,
            Expression<Func<T, bool>>? filter = null,
            Func<IQueryable<T>, IOrderedQueryable<T>>? orderBy = null,
            params Expression<Func<T, object>>[] includes)
        {
            var query = Query(false, includes);
            if (filter != null)
            {
                query = query.Where(filter);
            }
            // The count is taken after the filter but before ordering and paging, so TotalCount is
            // the size of the whole matching set rather than of the page.
            var totalCount = await query.CountAsync();
            // With no orderBy, rows are ordered by Id, so Skip and Take get a fixed order and each
            // page returns the same rows on every call.
            var ordered = orderBy != null ? orderBy(query) : query.OrderBy(e => e.Id);
            // For example, page 3 with a size of 20 skips (3 - 1) * 20 = 40 rows and takes the
            // next 20. A page past the end returns no items but still reports the full TotalCount.
            var items = await ordered.Skip((pageNumber - 1) * pageSize).Take(pageSize).ToListAsync();
            return (items, totalCount);
        }
    }
}
