/*
 * Stores per-user favorite lists as rows of FavoritesLists, each holding a list id and an integer
 * Index used for ordering. FavoritesListsHandler wraps a GenericHandler for plain create, read,
 * update and delete. It uses direct SQL for the two index operations: shifting a range of indices
 * up by one and finding the next index after the highest one. Nothing here keeps indices unique or
 * free of gaps; callers choose and shift them.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.FavoritesLists;

namespace PrivaVia.Cabinet.Server.Server.FavoritesLists
{
    [Database.Generic.Relation("FavoritesLists")]
    public class FavoritesList
    {
        [Mapping(Database.Generic.Field.PrimaryKey)]
        public long Id { get; set; }
        public long UserId { get; set; }
        public string ListId { get; set; }
        public int Index { get; set; }
    }

    public class FavoritesListsHandler
    {
        private GenericHandler<FavoritesList> Handler { get; set; }

        public FavoritesListsHandler()
        {
            Handler = new GenericHandler<FavoritesList>();
        }

        public FavoritesList Create(string listId, int index, long userId)
        {
            var obj = new FavoritesList { Index = index, UserId = userId, ListId = listId };
            var id = (long)Handler.Create(obj);

            // The created row is read back by its new key, so the returned object holds the stored
            // values, including Id.
            return Get(id);
        }

        public void Remove(long id)
        {
            Handler.DeleteById(id);
        }

        public FavoritesList Get(long id)
        {
            return Handler.Get(id);
        }

        public FavoritesList Get(string listId, long userId)
        {
            return Handler.ReadSingleNullable("userId=@param1 and listId=@param2", userId, listId);
        }

        public void Update(FavoritesList obj)
        {
            Handler.Update(obj);
        }

        public List<FavoritesList> GetFavorites(long userId)
        {
            return Handler.Read("userId=@param1", userId);
        }

        public void IncrementIndex(int fromIndex, int toIndex, long userId)
        {
            // BETWEEN includes both ends, so a range of 2 to int.MaxValue turns indices 0, 1, 2
            // and 3 into 0, 1, 3 and 4; Index is bracketed because it is a reserved word in T-SQL.
            const string query =
                "update FavoritesLists set [Index] = [Index]+1 where userId=@userId and ([Index] BETWEEN @fromIndex and @toIndex)";

            var dbHandler = new DBHandler();
            var cmd = dbHandler.BuildCommand(query);
            cmd.Parameters.AddWithValue("@userId", userId);
            cmd.Parameters.AddWithValue("@fromIndex", fromIndex);
            cmd.Parameters.AddWithValue("@toIndex", toIndex);
            var rows = dbHandler.ExecuteNonQuery(cmd);
        }

        public int GetNextIndex(long userId)
        {
            var dbHandler = new DBHandler();
            const string query = "select MAX([Index]) + 1 from FavoritesLists where userId = @userId";
            var cmd = dbHandler.BuildCommand(query);
            cmd.Parameters.AddWithValue("@userId", userId);
            var val = dbHandler.ExecuteScalar(cmd);

            // MAX over no rows yields NULL, so a user without favorites starts at 0, and a user
            // with indices 0 to 4 gets 5; the cast expects an int column.
            return val == DBNull.Value ? 0 : (int)val;
        }

        public void RemoveAll(long userId)
        {
            Handler.Delete("userId=@param1", userId);
        }
    }
}
