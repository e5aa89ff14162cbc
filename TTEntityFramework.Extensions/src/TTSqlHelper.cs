using System;
using System.Data.Entity;
using System.Linq.Expressions;

namespace TTEntityFramework.Extensions
{
    /// <summary>
    /// Raw SQL on the table of entity type T, with the column names the model maps its properties to.
    /// </summary>
    public class TTSqlHelper<T> where T : class
    {
        private readonly DbContext _context;

        public TTSqlHelper(DbContext context)
        {
            _context = context;
        }

        /// <summary>The column a property is mapped to, e.g. ColumnNameOf(x => x.ActionTimeUTC).</summary>
        public string ColumnNameOf<TProp>(Expression<Func<T, TProp>> property)
        {
            Expression body = property.Body;
            if (body is UnaryExpression unary)
                body = unary.Operand;
            var member = (MemberExpression)body;
            return DbMappingHelper.GetColumnName(_context, typeof(T), member.Member.Name);
        }

        /// <summary>Runs "DELETE FROM [table] " + whereSql; values as {0}, {1}, ...</summary>
        public int Delete(string whereSql, params object[] args)
        {
            return _context.TTDelete(typeof(T), whereSql, args);
        }
    }
}
