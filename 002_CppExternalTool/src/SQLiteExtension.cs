/*
 * Provides extension methods on SQLiteCommand that write AnnounceItem rows. Insert binds all
 * twelve columns as named parameters, and Update sets one flag column on the row with a given
 * GUID. Both assign CommandText, add parameters to the command's existing collection, run the
 * command at once and return ExecuteNonQuery's affected-row count. The command needs an open
 * connection to a database where CommonFunction.CreateDataBase has made the table, and should be
 * fresh or have its parameters cleared.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows;
using static System.Guid;

namespace CppExternalTool {
    public static class SQLiteExtension {
        #region Public Method
        // データが未存在の場合にInsert処理を行う。
        public static int Insert(this SQLiteCommand command, string guid, string cat, string title, string desc, string url,
                                         string imgUrl, string icon, string date, string forcibly, string showForce, int readFlag, int deleteFlag) {

            // Nothing checks for an existing row. A GUID already in the table breaks the primary
            // key, and ExecuteNonQuery throws instead of returning 0.
            command.CommandText = SQL_QUERY_INSERT_ANNOUNCE_ITEM;
            command.Parameters.AddRange(CreateInsertParams(guid, cat, title, desc, url, imgUrl, icon, date, forcibly, showForce, readFlag, deleteFlag));
            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// INSERT文のパラメータを作る
        /// </summary>
        private static SQLiteParameter[] CreateInsertParams(
                                            string guid, string cat, string title, string desc, string url,
                                             string imgUrl, string icon, string date, string forcibly, string showForce, int readFlag, int deleteFlag) {

            // Each name must match a placeholder in the insert statement. Binding is by name, so
            // the order of additions does not matter.
            var result = new List<SQLiteParameter>();
            result.Add(new SQLiteParameter("@guid", guid));
            result.Add(new SQLiteParameter("@cat", cat));
            result.Add(new SQLiteParameter("@title", title));
            result.Add(new SQLiteParameter("@desc", desc));
            result.Add(new SQLiteParameter("@url", url));
            result.Add(new SQLiteParameter("@imgUrl", imgUrl));
            result.Add(new SQLiteParameter("@icon", icon));
            result.Add(new SQLiteParameter("@date", date));
            result.Add(new SQLiteParameter("@forcibly", forcibly));
            result.Add(new SQLiteParameter("@showForce", showForce));
            result.Add(new SQLiteParameter("@readFlag", readFlag));
            result.Add(new SQLiteParameter("@deleteFlag", deleteFlag));

            return result.ToArray();
        }

        //--------------------------------
        // データが存在している場合にUpdate処理を行う。
        //--------------------------------
        public static int Update(this SQLiteCommand command, string guid, string itemName, int itemValue) {
            // Column names cannot be bound as parameters. The name is therefore matched against
            // the two flag constants before being joined into the SQL, and any other name returns
            // -1 without running anything. For example, the read-flag name with the value 1
            // produces "UPDATE AnnounceItem SET <name> = 1 WHERE GUID=@updateGuid". An unknown
            // GUID returns 0.
            if (itemName.Equals(Constants.IED_DB_ITEM_FLAG_READ) || itemName.Equals(Constants.IED_DB_ITEM_FLAG_DELETE)) {
                command.CommandText = "UPDATE AnnounceItem SET " + itemName + " = " + itemValue.ToString() + " WHERE GUID=@updateGuid";
                command.Parameters.Add(new SQLiteParameter("@updateGuid", guid));
                return command.ExecuteNonQuery();
            } else {
                return -1;
            }
        }
        #endregion
        /// <summary>
        /// The verbatim string's line breaks and spaces are ordinary SQL whitespace. Columns follow
        /// the table's declared order.
        /// </summary>
        private static readonly string SQL_QUERY_INSERT_ANNOUNCE_ITEM = @"INSERT INTO AnnounceItem(GUID, Category, Title, Description,
                                                                                                   ContentURL, ImageURL, IconPath,
                                                                                                   Date, Forcibly, ShowForce, ReadFlag, DeleteFlag)
                                                                             VALUES(@guid, @cat, @title,@desc, @url, @imgUrl, @icon, @date, @forcibly, @showForce, @readFlag, @deleteFlag)";
    }
}
