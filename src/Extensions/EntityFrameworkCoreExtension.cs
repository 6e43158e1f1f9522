/*
 * Runs raw SQL on the connection behind a DatabaseFacade, outside change tracking, and returns a
 * DataTable, DataSet, row count, scalar or typed objects. Each execution path goes through
 * CreateCommand, which opens the connection if needed, binds the facade's current transaction and
 * hands the parameter argument to CombineParams. Parameters become MySqlParameter when the facade
 * reports MySQL and SqlParameter otherwise. Typed results come from a DataTable that ToEnumerable
 * maps onto same-named properties, converting values with ConvertSimpleType.
 */
using ELROLIN.Core.Domain;
using ELROLIN.Core.Exceptions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace ELROLIN.EntityFrameworkCore.Extensions
{
    public static class EntityFrameworkCoreExtension
    {

        #region 不支持命名参数版

        private static void CombineParams(ref DbCommand command, DatabaseFacade facade, params object[] parameters)
        {
            if (parameters != null && parameters.Length != 0)
            {
                var obj = parameters[0];
                if (typeof(Dictionary<string, object>) == obj.GetType())
                {
                    command.Parameters.AddRange(GetParameters(obj as Dictionary<string, object>, facade).ToArray());
                    return;
                }
                var props = obj.GetType().GetProperties();
                foreach (var prop in props)
                {
                    // An ADO.NET parameter whose Value is null counts as not supplied, so null is
                    // sent as DBNull.Value to mean SQL NULL.
                    var value = prop.GetValue(obj, null) ?? DBNull.Value;
                    var parameter = GetParameter(prop, value, facade);
                    command.Parameters.Add(parameter);
                }
            }
        }
        public static List<IDataParameter> GetParameters(Dictionary<string, object> dicParam, DatabaseFacade facade)
        {
            var lstPar = new List<IDataParameter>();
            foreach (var item in dicParam)
            {
                // Off MySQL a null value throws inside CreateParameter when it reads the value's type, so
                // dictionary entries must not be null.
                var par = facade.IsMySql() ? new MySqlParameter("@" + item.Key, item.Value) : CreateParameter(item.Key, item.Value);
                lstPar.Add(par);
            }
            return lstPar;
        }
        public static IDataParameter GetParameter(this PropertyInfo property, object value, DatabaseFacade facade, Func<string>? funGetParameterName = null)
        {
            if (facade.IsMySql())
            {
                var parameter = new MySqlParameter
                {
                    ParameterName = funGetParameterName?.Invoke() ?? ("@" + property.Name),
                    Value = value
                };
                switch ((Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType).FullName)
                {
                    case "System.String":
                        parameter.MySqlDbType = MySqlDbType.String;
                        break;
                    case "System.Decimal":
                        parameter.MySqlDbType = MySqlDbType.Decimal;
                        break;
                    case "System.DateTime":
                        parameter.MySqlDbType = MySqlDbType.DateTime;
                        break;
                    case "System.Int32":
                    case "System.Enum":
                        parameter.MySqlDbType = MySqlDbType.Int32;
                        break;
                    case "System.Int64":
                        parameter.MySqlDbType = MySqlDbType.Int64;
                        break;
                    case "System.Double":
                        parameter.MySqlDbType = MySqlDbType.Double;
                        break;
                    case "System.Guid":
                        // Guids go to MySQL as character data, while the SqlParameter path uses
                        // DbType.Guid.
                        parameter.MySqlDbType = MySqlDbType.VarChar;
                        break;
                    case "System.Boolean":
                        parameter.MySqlDbType = MySqlDbType.Bit;
                        break;
                }
                return parameter;
            }
            else
            {
                return CreateParameter(property.Name, value);
            }
        }
        /// <summary>
        /// The DbType follows the value's runtime type, so value must be non-null. DBNull.Value
        /// from CombineParams has type System.DBNull, matches no case and keeps the default DbType.
        /// </summary>
        public static IDataParameter CreateParameter(string name, object value, Func<string>? funGetParameterName = null)
        {
            var parameter = new SqlParameter
            {
                ParameterName = funGetParameterName?.Invoke() ?? ("@" + name),
                Value = value
            };
            switch ((Nullable.GetUnderlyingType(value.GetType()) ?? value.GetType()).FullName)
            {
                case "System.String":
                    parameter.DbType = System.Data.DbType.String;
                    break;
                case "System.Decimal":
                    parameter.DbType = System.Data.DbType.Decimal;
                    break;
                case "System.DateTime":
                    parameter.DbType = System.Data.DbType.DateTime;
                    break;
                case "System.Int32":
                case "System.Enum":
                    parameter.DbType = System.Data.DbType.Int32;
                    break;
                case "System.Int64":
                    parameter.DbType = System.Data.DbType.Int64;
                    break;
                case "System.Double":
                    parameter.DbType = System.Data.DbType.Double;
                    break;
                case "System.Guid":
                    parameter.DbType = System.Data.DbType.Guid;
                    break;
                case "System.Boolean":
                    parameter.DbType = System.Data.DbType.Byte;
                    break;
            }
            return parameter;
        }

        /// <summary>
        /// The connection belongs to the facade's DbContext: it is opened here when needed, and
        /// these helpers dispose only commands, readers and adapters, never the connection. Every
        /// caller discards dbConn.
        /// </summary>
        private static DbCommand CreateCommand(DatabaseFacade facade, string sql, out DbConnection dbConn, int timeout = 0, params object[] parameters)
        {
            var conn = facade.GetDbConnection();
            dbConn = conn;
            if (conn.State != ConnectionState.Open)
                conn.Open();
            DbTransaction? transaction = facade.CurrentTransaction?.GetDbTransaction();

            var command = conn.CreateCommand();

            // Binding the facade's transaction keeps raw SQL in a transaction begun on the facade;
            // SqlClient rejects a command that lacks it while the connection has a pending
            // transaction.
            command.Transaction = transaction;
            command.CommandText = sql;
            // 0 means no time limit in ADO.NET.
            command.CommandTimeout = timeout;

            CombineParams(ref command, facade, parameters);
            return command;
        }
        /// <summary>
        /// 执行sql返回DataTable类型结果集
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static DataTable SqlQuery(this DatabaseFacade facade, string sql, params object[] parameters)
        {
            // The literal 0 steers the call to the timeout overload. From outside, SqlQuery(sql,
            // 5) also lands there, making 5 the timeout rather than a parameter.
            return facade.SqlQuery(sql, 0, parameters);
        }
        /// <summary>
        /// Columns are created from the reader's schema before any row is read, so an empty result
        /// still yields a typed table with zero rows. Two result columns with the same name make
        /// Columns.Add throw DuplicateNameException.
        /// </summary>
        public static DataTable SqlQuery(this DatabaseFacade facade, string sql, int timeout = 0, params object[] parameters)
        {
            DataTable dt = new DataTable();
            using (var command = CreateCommand(facade, sql, out _, timeout, parameters))
            using (var reader = command.ExecuteReader())
            {
                var columns = reader.GetColumnSchema();
                foreach (DbColumn item in columns)
                {
                    dt.Columns.Add(item.ColumnName, item.DataType);
                }

                // Values are collected in schema order so each array lines up with the columns
                // added above.
                while (reader.Read())
                {
                    List<object> list = new List<object>();
                    foreach (DbColumn item in columns)
                    {
                        list.Add(reader.GetValue(item.ColumnName));
                    }
                    dt.Rows.Add(list.ToArray());
                }
            }

            return dt;
        }
        /// <summary>
        /// 查询范性集合
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IEnumerable<T> SqlQuery<T>(this DatabaseFacade facade, string sql, params object[] parameters) where T : class, new()
        {
            // ToEnumerable fills an array eagerly, so every object is built before the table is
            // disposed.
            using (var dt = facade.SqlQuery(sql, parameters))
            {
                return dt.ToEnumerable<T>();
            }
        }
        /// <summary>
        /// The command must come from the matching provider, since it is cast to SqlCommand or
        /// MySqlCommand.
        /// </summary>
        public static DbDataAdapter CreateAdapter(this DatabaseFacade facade, DbCommand command)
        {
            if (facade.IsSqlServer())
            {
                return new SqlDataAdapter((SqlCommand)command);
            }
            else if (facade.IsMySql())
            {
                return new MySqlDataAdapter((MySqlCommand)command);
            }
            else
            {
                throw new ELROLINException("当前数据库类型不支持", EnumStateCode.ServerError);
            }
        }
        /// <summary>
        /// 执行sql返回 DataSet类型结果集
        /// </summary>
        /// <param name="facade"></param>
        /// <param name="sql"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static DataSet SqlQueryMultiple(this DatabaseFacade facade, string sql, params object[] parameters)
        {
            DataSet ds = new DataSet();
            using (var command = CreateCommand(facade, sql, out _, 0, parameters))
            using (var adapter = facade.CreateAdapter(command))
            {
                // Fill adds one table per result set, so a batch of two SELECTs gives Tables[0]
                // and Tables[1]. Because CreateCommand already opened the connection, Fill leaves
                // it open.
                adapter.Fill(ds);
            }
            return ds;
        }
        /// <summary>
        /// 执行Sql,返回受影响行数
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static int SqlExecute(this DatabaseFacade facade, string sql, params object[] parameters)
        {
            using var command = CreateCommand(facade, sql, out _, 0, parameters);
            return command.ExecuteNonQuery();
        }
        /// <param name="sql"></param>
        /// <returns></returns>
        public static object ExecuteSqlScalar(this DatabaseFacade facade, string sql, object? parameters = null)
        {
            // A non-null argument becomes parameters[0], so it must be a dictionary or an object
            // with properties, not an array of values.
            using var command = parameters == null ? CreateCommand(facade, sql, out _) : CreateCommand(facade, sql, out _, 0, parameters);
            return command.ExecuteScalar();
        }
        /// <summary>
        /// DataTable类型转换为泛型集合
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static IEnumerable<T> ToEnumerable<T>(this DataTable dt) where T : class, new()
        {
            // A property is filled only when a column with its name exists and holds a non-DBNull
            // value; otherwise it keeps what new T() gave it. Guid properties are parsed from the
            // value's text, so a Guid or a string column both work.
            PropertyInfo[] propertyInfoArray = typeof(T).GetProperties();
            T[] ts = new T[dt.Rows.Count];
            int i = 0;
            //遍历DataTable中所有的数据行
            foreach (DataRow row in dt.Rows)
            {
                T t = new T();
                foreach (var p in propertyInfoArray)
                {
                    //如果此列在DataTable中存在，存在才进行属性赋值
                    if (dt.Columns.IndexOf(p.Name) != -1)
                    {
                        //将DataTable数据赋值到类属性中
                        if (row[p.Name] != DBNull.Value)
                        {
                            p.SetValue(t, p.PropertyType == typeof(Guid) ? Guid.Parse(row[p.Name].ToString()) : ConvertSimpleType(row[p.Name], p.PropertyType));
                        }
                    }
                }
                ts[i] = t;
                i++;
            }
            return ts;
        }

        /// <summary>
        /// Steps, in order: pass through null or a value already of the target type; empty string
        /// to null, which SetValue turns into default for a value-type property; the target's
        /// converter; the source's converter; Enum.ToObject. "42" for int takes
        /// Int32Converter.ConvertFrom; int 2 for an enum matches no converter and becomes
        /// Enum.ToObject(type, 2).
        /// </summary>
        private static object ConvertSimpleType(object value, Type destinationType)
        {
            object returnValue = null;
            try
            {
                //若要转换的值为null，转换后的值也为原值，不需要转换
                if (value == null)
                    returnValue = value;
                else if (destinationType.IsInstanceOfType(value))
                    returnValue = value;
                //空字符串不转换，返回null
                else if (value is string str && str.Length == 0)
                    returnValue = null;
                else
                {
                    //获取destinationType类型的转换器（用于将值从其他类型转换为destinationType类型）
                    TypeConverter converter = TypeDescriptor.GetConverter(destinationType);
                    //通过判断接收转换器类型是否为value类型或value类型的父类，确定是否存在将value转为destinationType类型的转换器
                    var isExistConverter = converter.CanConvertFrom(value.GetType());
                    if (!isExistConverter)      //value类型到destinationType类型转换不存在
                    {
                        //获取value类型至destinationType类型的转换器（用于将值从其他类型转换为destinationType类型）
                        converter = TypeDescriptor.GetConverter(value.GetType());
                    }
                    //若从value类型到destinationType类型以及value类型或value类型的父类到destinationType类型的转换都不到存在，抛异常
                    if (!isExistConverter && !converter.CanConvertTo(destinationType))
                    {
                        //枚举类型直接进行强制类型转换可能会报错
                        if (destinationType.IsEnum)     //目标类型为枚举类型
                        {
                            returnValue = Enum.ToObject(destinationType, value);
                        }
                        else
                        {
                            throw new InvalidOperationException("无法转换成类型：" + value.ToString() + "==>" + destinationType);
                        }
                    }
                    else
                    {
                        // Null context and culture make the converters use the current culture.
                        returnValue = isExistConverter
                            ? converter.ConvertFrom(null, null, value)
                            : converter.ConvertTo(null, null, value, destinationType);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the InvalidOperationException thrown above, is
                // rewrapped here with the original as the inner exception.
                throw new InvalidOperationException("类型转换出错：" + value.ToString() + "==>" + destinationType, ex);
            }
            return returnValue;
        }
        #endregion
    }
}
