/*
 * Runs raw SQL, bulk inserts, paging queries and transactions against the DbContext owned by an
 * injected unit of work. Every method reads DbContext through UnitOfWork, so repositories sharing
 * one unit of work also share its transaction. Query helpers delegate to
 * EntityFrameworkCoreExtension or Database extension methods and shape rows into lists, DataTables
 * or anonymous-type objects. BulkInsertTable uses SqlBulkCopy on SQL Server and parameterised
 * multi-row INSERT statements on MySQL, and both paths run inside a transaction begun through
 * RunInTransaction.
 */
using ELROLIN.Core;
using ELROLIN.Core.Dependency;
using ELROLIN.EntityFrameworkCore.UnitOfWorks;
using ELROLIN.Core.Exceptions;
using ELROLIN.Core.Domain;
using ELROLIN.EntityFrameworkCore.Extensions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using System.Data;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using ELROLIN.Core.Extensions;
using System.Collections;
using System.ComponentModel.DataAnnotations.Schema;

namespace ELROLIN.EntityFrameworkCore.Repositories
{
    /// <summary>
    /// EFCore仓储
    /// </summary>
    public abstract class RepositoryBase : IRepositoryBase
    {
        /// <summary>
        /// The unit of work is stored instead of the context, so DbContext is read from
        /// UnitOfWork.EfCoreDbContext at each call; assigning a new UnitOfWork later redirects
        /// every method.
        /// </summary>
        public RepositoryBase(IEfCoreUnitOfWorkBase unitOfWork)
        {
            //初始化
            UnitOfWork = unitOfWork;
        }
        /// <summary>
        /// <para>获取 EFCore 数据上下文对象（DbContext）。</para>
        /// </summary>
        public DbContext DbContext { get { return UnitOfWork.EfCoreDbContext; } }

        /// <summary>
        /// 工作单元
        /// </summary>
        public IEfCoreUnitOfWorkBase UnitOfWork { get; set; }


        /// <summary>
        /// 执行SQL查询
        /// </summary>
        /// <typeparam name="T1"></typeparam>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<T1> SqlQuery<T1>(string sql, params object[] parameters) where T1 : class, new()
        {
            // ToList enumerates the extension's result right away, so the query runs here rather
            // than when the caller iterates.
            return EntityFrameworkCoreExtension.SqlQuery<T1>(DbContext.Database, sql, parameters).ToList();
        }

        /// <summary>
        /// 执行SQL查询
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public DataTable SqlQuery(string sql, params object[] parameters)
        {
            return EntityFrameworkCoreExtension.SqlQuery(DbContext.Database, sql, parameters);
        }

        /// <summary>
        /// 执行SQL查询
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public DataTable SqlQuery(string sql, int timeout = 0, params object[] parameters)
        {
            return EntityFrameworkCoreExtension.SqlQuery(DbContext.Database, sql, timeout, parameters);
        }



        /// <summary>
        /// 执行SQL查询
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public List<T1> SqlQueryAnonymousType<T1>(string sql, T1 t, params object[] parameters) where T1 : class
        {
            // Builds objects of a constructor-initialised type such as an anonymous type. t serves
            // only as a template: its runtime type supplies the properties and the constructor,
            // and its values fill properties that have no matching column. The DataTable is
            // disposed when the method returns.
            using var dt = SqlQuery(sql, parameters);
            #region 关键代码

            // t must be non-null, because its runtime type is read here after the query has
            // already run.
            Type type = t.GetType();

            var propertyList = type.GetProperties();

            var list = new List<T1>();

            foreach (DataRow row in dt.Rows)
            {
                List<object> propertyValueList = new();
                foreach (var property in propertyList)
                {
                    object v;
                    // A column whose name matches the property supplies the value. Otherwise the
                    // template's value is reused for every row, so t can carry constants.
                    if (dt.Columns.Contains(property.Name))
                    {
                        v = row[property.Name];
                    }
                    else
                    {
                        v = property.GetValue(t);
                    }
                    // Null and DBNull both become null, so the matching constructor parameter must
                    // accept null.
                    if (Convert.IsDBNull(v) || v == null)
                    {
                        propertyValueList.Add(null);
                    }
                    else if (property.PropertyType != v.GetType())
                    {
                        // When the types differ, the value is converted to the property type, or
                        // to X for Nullable<X>. For example, a long 30 read for an int? Age
                        // property becomes ChangeType(30L, typeof(int)) = 30.
                        Type? underlyingType = Nullable.GetUnderlyingType(property.PropertyType);

                        if (underlyingType == null)
                        {
                            propertyValueList.Add(Convert.ChangeType(v, property.PropertyType));
                        }
                        else
                        {
                            propertyValueList.Add(Convert.ChangeType(v, underlyingType)); // 使用底层类型
                        }

                    }
                    else
                    {
                        propertyValueList.Add(v);
                    }
                }

                // Values are passed by position in the order GetProperties returned the
                // properties, so the constructor's parameters must line up with that order and
                // with these types.
                T1 item = (T1)Activator.CreateInstance(type, propertyValueList.ToArray());
                list.Add(item);
            }
            return list;
            #endregion
        }
        /// <summary>
        /// 执行SQL查询
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public T1 SqlFirstOrDefaultAnonymousType<T1>(string sql, T1 t, params object[] parameters) where T1 : class
        {
            // The whole query and mapping run first, and only then is the first item taken; an
            // empty result gives null.
            return SqlQueryAnonymousType<T1>(sql, t, parameters).FirstOrDefault();
        }
        /// <summary>
        /// 在事务中执行
        /// </summary>
        /// <param name="action"></param>
        public void RunInTransaction(Action action)
        {
            // An async method carries AsyncStateMachineAttribute. Passed as an Action, it would
            // return at its first await, and Commit would run before its work finished, so it is
            // rejected before any transaction begins.
            if (action.Method.IsDefined(typeof(AsyncStateMachineAttribute), false))
            {
                throw new ELROLINException("不能在同步事务中执行异步Action");
            }
            try
            {
                // Begin, action and Commit all use the same UnitOfWork, so the SaveChanges inside
                // Commit also writes entity changes the action made through other repositories on
                // that unit of work.
                UnitOfWork.Begin();
                action();
                UnitOfWork.Commit();
            }
            catch
            {
                // Any exception, including one thrown by Begin or Commit, leads to Rollback, and
                // throw; rethrows the original exception with its stack trace.
                UnitOfWork.Rollback();
                throw;
            }
        }

        /// <summary>
        /// 在事务中执行
        /// </summary>
        /// <param name="action"></param>
        public async Task RunInTransactionAsync(Func<Task> action)
        {
            try
            {
                // No async check is needed here, because the returned Task is awaited and Commit
                // waits for the action to finish.
                await UnitOfWork.BeginAsync();
                await action();
                await UnitOfWork.CommitAsync();
            }
            catch
            {
                await UnitOfWork.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// 使用原生SQL执行，并返回影响行数
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int ExecuteSqlRaw(string sql, object parameters = null)
        {
            // parameters is either a ready List<IDataParameter>, used as it is, or any object
            // whose public properties each become one parameter built by GetParameter from the
            // property and its value.
            var dataParameters = parameters as List<IDataParameter>;
            if (dataParameters == null)
            {
                dataParameters = new();
                if (parameters != null)
                {
                    foreach (var property in parameters.GetType().GetProperties())
                    {
                        var v = property.GetValue(parameters, null);
                        // On SQL Server a null property value is sent as DBNull.Value; on other
                        // providers the null goes to GetParameter unchanged.
                        if (v == null && DbContext.Database.IsSqlServer())
                        {
                            v = DBNull.Value;
                        }
                        var item = property.GetParameter(v, DbContext.Database);
                        dataParameters.Add(item);
                    }
                }
            }

            // An empty list, which results from null parameters or from an object with no
            // properties, uses the overload that takes no parameters.
            if (dataParameters.Count > 0)
            {
                return DbContext.Database.ExecuteSqlRaw(sql, dataParameters);
            }
            else
            {
                return DbContext.Database.ExecuteSqlRaw(sql);
            }

        }

        /// <summary>
        /// 执行单值查询，并返回对应类型的值
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public T ExecuteSqlScalar<T>(string sql, object parameters = null)
        {
            var res = DbContext.Database.ExecuteSqlScalar(sql, parameters);
            if (res == null || Convert.IsDBNull(res))
                return default(T);
            // Null and DBNull give default(T); any other value is converted to T, or to X for
            // Nullable<X>. For example, T = int? with a long 5 from COUNT gives ChangeType(5L,
            // typeof(int)) = 5, which is then cast to int?.
            return (T)Convert.ChangeType(res, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T));
        }

        /// <summary>
        /// 执行sql
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public int SqlExecute(string sql, params object[] parameters)
        {
            return EntityFrameworkCoreExtension.SqlExecute(DbContext.Database, sql, parameters);
        }


        private Tuple<string, List<IDataParameter>> GetInsertSql<T>(string tableName, List<T> entityList)
        {
            // Only mapped properties that the database does not generate are inserted. The column
            // list and every VALUES tuple use this same filtered list, which keeps them aligned.
            var propertyList = typeof(T).GetProperties().ToList();
            //过滤掉没有映射的属性
            propertyList.RemoveAll(x => x.GetCustomAttribute<NotMappedAttribute>() != null);
            //过滤掉自动更新的属性
            propertyList.RemoveAll(x => x.GetCustomAttribute<DatabaseGeneratedAttribute>() != null && x.GetCustomAttribute<DatabaseGeneratedAttribute>().DatabaseGeneratedOption != DatabaseGeneratedOption.None);

            //构造插入的sql模板
            StringBuilder builder = new StringBuilder($"INSERT INTO {tableName} ({string.Join(",", propertyList.Select(x => x.Name))}) VALUES");
            List<string> insertValueSqlList = new List<string>();
            List<IDataParameter> dataParameterList = new List<IDataParameter>();

            // pos is incremented before it is used, so parameter suffixes start at 1 for the first
            // entity and stay unique across rows.
            var pos = 0;
            entityList.ForEach(item =>
            {
                pos++;
                var valueList = new List<string>();
                propertyList.ForEach(property =>
                {
                    var v = property.GetValue(item);
                    // Null values become the literal NULL instead of a parameter. For example, two
                    // entities with Name and Age, where the second Age is null, give
                    // (@Name_1,@Age_1),(@Name_2,NULL) with three parameters.
                    if (v == null || Convert.IsDBNull(v))
                    {
                        valueList.Add("NULL");
                    }
                    else
                    {
                        string paramName = $"@{property.Name}_{pos}";
                        var parameter = property.GetParameter(v, DbContext.Database, () => paramName);
                        dataParameterList.Add(parameter);
                        valueList.Add(paramName);
                    }
                });
                insertValueSqlList.Add("(" + string.Join(",", valueList) + ")");
            });
            builder.AppendLine(string.Join(",", insertValueSqlList));
            return new Tuple<string, List<IDataParameter>>(builder.ToString(), dataParameterList);
        }

        /// <summary>
        /// Copies the entities into a DataTable whose columns mirror the mapped, non-generated
        /// properties, then streams the table to tableName with SqlBulkCopy.
        /// </summary>
        private void ExecuteSQLServerBulkInsertTable<T>(string tableName, IEnumerable<T> entities)
        {
            using DataTable dataTable = new DataTable(tableName);
            var propertyList = typeof(T).GetProperties();
            foreach (PropertyInfo propertyInfo in propertyList)
            {
                // Column types use the underlying X of Nullable<X>, because DataTable columns do
                // not accept nullable value types; nulls are stored as DBNull further down.
                if (propertyInfo.GetCustomAttribute<NotMappedAttribute>() == null && (propertyInfo.GetCustomAttribute<DatabaseGeneratedAttribute>()?.DatabaseGeneratedOption ?? DatabaseGeneratedOption.None) == DatabaseGeneratedOption.None)//仅处理已经映射且非数据库生成的列
                {
                    //处理数据类型
                    Type type = Nullable.GetUnderlyingType(propertyInfo.PropertyType) ?? propertyInfo.PropertyType;
                    dataTable.Columns.Add(propertyInfo.Name, type);
                }

            }
            foreach (T entity in entities)
            {
                DataRow dataRow = dataTable.NewRow();
                foreach (PropertyInfo propertyInfo in propertyList)
                {
                    // These are the same two filters the column loop applied, so every value
                    // written has a column to go into.
                    if (propertyInfo.GetCustomAttribute<NotMappedAttribute>() != null)
                    {
                        continue;
                    }//未映射的列不处理
                     //自增主键不处理
                    if (propertyInfo.GetCustomAttribute<DatabaseGeneratedAttribute>() != null &&
                        propertyInfo.GetCustomAttribute<DatabaseGeneratedAttribute>().DatabaseGeneratedOption != DatabaseGeneratedOption.None)
                    {
                        continue;
                    }
                    //处理值
                    object value = propertyInfo.GetValue(entity);
                    if (value == null)
                    {
                        value = DBNull.Value;
                    }
                    dataRow[propertyInfo.Name] = value;
                }
                dataTable.Rows.Add(dataRow);
            }

            // The cast requires a SQL Server connection, which BulkInsertTable checks before
            // calling this method. The connection is opened here if it is not already open.
            var connection = (Microsoft.Data.SqlClient.SqlConnection)DbContext.Database.GetDbConnection();
            if (connection.State != ConnectionState.Open)
            {
                connection.Open();
            }
            // When a transaction was begun through the unit of work, the bulk copy joins it, so
            // the copied rows commit or roll back together with the rest of the work.
            var transaction = DbContext.Database.CurrentTransaction?.GetDbTransaction();

            using (Microsoft.Data.SqlClient.SqlBulkCopy bulkCopy = transaction != null
                ? new Microsoft.Data.SqlClient.SqlBulkCopy(connection, Microsoft.Data.SqlClient.SqlBulkCopyOptions.Default, (Microsoft.Data.SqlClient.SqlTransaction)transaction)
                : new Microsoft.Data.SqlClient.SqlBulkCopy(connection))
            {
                //配置基础属性
                bulkCopy.DestinationTableName = dataTable.TableName;
                // The batch size equals the row count, so the whole table is sent as a single
                // batch.
                bulkCopy.BatchSize = dataTable.Rows.Count;
                //配置列映射
                foreach (PropertyInfo propertyInfo in propertyList)
                {
                    if (dataTable.Columns.Contains(propertyInfo.Name))//仅映射表中已有的列
                    {
                        bulkCopy.ColumnMappings.Add(propertyInfo.Name, propertyInfo.Name);
                    }
                }
                //执行插入
                bulkCopy.WriteToServer(dataTable);
            }
        }

        /// <summary>
        /// Any provider other than SQL Server or MySQL throws NotImplementedException before the
        /// entities are read.
        /// </summary>
        public void BulkInsertTable<T>(string tableName, IEnumerable<T> entities)
        {
            if (!DbContext.Database.IsSqlServer() && !DbContext.Database.IsMySql())
            {
                throw new NotImplementedException("仅支持SqlServer/MySQL");
            }

            if (DbContext.Database.IsSqlServer())
            {
                ExecuteSQLServerBulkInsertTable(tableName, entities);
            }
            else if (DbContext.Database.IsMySql())
            {
                //每10000条分批次插入一次
                entities.ToList().ForEachSplitRange(10000, (pageIndex, pageCount, list) =>
                {
                    // Each chunk becomes one parameterised INSERT run through ExecuteSqlRaw, which
                    // takes the List<IDataParameter> as it is. Parameter names restart at _1 for
                    // each chunk because GetInsertSql numbers every call from scratch.
                    var sqlInfo = GetInsertSql(tableName, list);
                    ExecuteSqlRaw(sqlInfo.Item1, sqlInfo.Item2);
                });
            }
        }

        /// <summary>
        /// Runs the paged SELECT and the COUNT in one round trip, plus an optional summary query,
        /// and wraps the results in a successful PagingCallResult.
        /// </summary>
        public PagingCallResult GetPaging(PagingInput input)
        {
            StringBuilder pagingSql = new StringBuilder($"SELECT {input.PagingFields} FROM {input.Tables} WHERE 1=1 ");
            // Both statements start with WHERE 1=1 so that condition fragments from GetWhere can
            // be appended directly. The count targets CountTables when it is set and falls back to
            // Tables otherwise.
            StringBuilder totalSql = new StringBuilder($"SELECT COUNT(1) FROM {input.CountTables ?? input.Tables} WHERE 1=1 ");

            var pagingWhere = input.GetWhere(EnumPagingInputWhereType.分页);

            if (!string.IsNullOrEmpty(pagingWhere))
            {
                pagingSql.Append(pagingWhere);
            }

            // Without CountTables the count reuses the paging conditions; with CountTables, the
            // separate row-count conditions apply instead.
            if (string.IsNullOrEmpty(input.CountTables))
            {
                totalSql.Append(pagingWhere);
            }
            else
            {
                totalSql.Append(input.GetWhere(EnumPagingInputWhereType.总行数));
            }

            // An empty Sort falls back to ordering by id, because OFFSET/FETCH on SQL Server
            // requires an ORDER BY.
            var sort = " " + input.Sort;
            if (string.IsNullOrWhiteSpace(input.Sort))
            {
                sort = " ORDER BY id ";
            }
            pagingSql.Append(sort);

            //是否分页
            if (input.IsPaging)
            {
                if (DbContext.Database.IsSqlServer())
                {
                    // PageIndex is zero-based here. For example, PageIndex 2 with PageSize 20
                    // gives OFFSET 40 ROWS FETCH NEXT 20 ROWS ONLY, which is rows 41 to 60.
                    pagingSql.Append($" OFFSET {input.PageIndex * input.PageSize} ROWS FETCH NEXT {input.PageSize} ROWS ONLY");
                }
                else if (DbContext.Database.IsMySql())
                {
                    // The same example on MySQL gives LIMIT 40,20. Other providers get no row
                    // limit at all.
                    pagingSql.Append($" LIMIT {input.PageIndex * input.PageSize},{input.PageSize}");
                }
            }

            // The parameters for both WHERE kinds are passed together because both statements run
            // in this one batch; Tables[0] holds the page and Tables[1] holds the count.
            var pageDataSet = DbContext.Database.SqlQueryMultiple($"{pagingSql};{totalSql}", input.GetWhereParams(EnumPagingInputWhereType.分页, EnumPagingInputWhereType.总行数));

            if (pageDataSet == null)
            {
                throw new Exception("分页未返回预期数据");
            }

            DataTable? totalDataTable = null;

            if (!string.IsNullOrEmpty(input.SummaryFields))
            {
                StringBuilder totalDataSql = new StringBuilder($"SELECT {input.SummaryFields} FROM {input.SummaryTables ?? input.Tables} WHERE 1=1");
                var totalDataWhere = input.GetWhere(EnumPagingInputWhereType.统计数据);
                if (!string.IsNullOrEmpty(totalDataWhere))
                {
                    totalDataSql.Append(totalDataWhere);
                }
                totalDataTable = DbContext.Database.SqlQuery(totalDataSql.ToString(), input.GetWhereParams(EnumPagingInputWhereType.统计数据));
            }

            int totalRow = 0;
            // A missing or empty second result set gives totalRow 0 instead of throwing.
            if (pageDataSet.Tables.Count > 1)
            {
                totalRow = pageDataSet.Tables[1].Rows.Count > 0 ? Convert.ToInt32(pageDataSet.Tables[1].Rows[0][0]) : 0;
            }

            return new PagingCallResult
            {
                Code = EnumStateCode.OK,
                Data = new PagingData()
                {
                    pageData = pageDataSet.Tables[0],
                    totalData = totalDataTable,
                    totalRow = totalRow
                },
                Message = EnumStateCode.OK.ToDescription(),
                Success = true
            };
        }
    }
}
